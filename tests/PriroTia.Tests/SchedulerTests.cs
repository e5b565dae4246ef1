/*
 * Checks how the plugin schedules requests: unknown codes, a timed effect clashing with one
 * already running, a timed effect running out, and every running effect stopped when the game
 * quits.
 */
using System.Linq;
using Xunit;

namespace PriroTia.Tests
{
    public class SchedulerTests
    {
        [Fact]
        public void AnUnknownCodeFailsNamingTheEffect()
        {
            using Game game = new Game();
            var response = game.Run("mystery_box");
            Assert.Equal("Failure", (string)response["status"]);
            // The name is the code title-cased, mystery_box becoming Mystery Box.
            Assert.Equal("Mystery Box isn't available in this game.", (string)response["message"]);
        }

        [Fact]
        public void AConflictingTimedEffectRetriesNamingTheRunningOne()
        {
            using Game game = new Game();
            game.Run("slow_motion");
            var response = game.Run("fast_forward");
            Assert.Equal("Retry", (string)response["status"]);
            Assert.Equal("Slow Motion is already running.", (string)response["message"]);
            Assert.Equal("Retry", (string)game.Run("slow_motion")["status"]);
        }

        [Fact]
        public void ATimedEffectEndsAfterItsDurationAndIsUndone()
        {
            using Game game = new Game();
            var started = game.Run("lights_out");
            Assert.Equal(30000L, (long)started["timeRemaining"]);

            // lights_out reports 30000 ms; 295 frames at 0.1 s is 29.5 s, so the lamps are still
            // off, and Finished must come within the next 10 frames.
            game.Frames(295);
            Assert.All(game.Shop.Lamps, lamp => Assert.False(lamp.IsOn));
            var finished = game.Next(maxFrames: 10);
            Assert.Equal("Finished", (string)finished["status"]);
            Assert.All(game.Shop.Lamps, lamp => Assert.True(lamp.IsOn));
        }

        [Fact]
        public void QuittingStopsEveryRunningEffectWithItsUndo()
        {
            // Not a using declaration, since the test disposes midway and then reads the replies
            // already sent.
            Game game = new Game();
            game.Run("lights_out");
            game.Run("slow_motion");

            game.Dispose();
            Assert.All(game.Shop.Lamps, lamp => Assert.True(lamp.IsOn));
            Assert.Equal(1f, UnityEngine.Time.timeScale);
            var first = game.Next();
            var second = game.Next();
            Assert.All(new[] { first, second }, r => Assert.Equal("The game is shutting down.", (string)r["message"]));
            // Both running effects answer with the shutdown message; the second must also be
            // Finished.
            Assert.Equal("Finished", (string)second["status"]);
        }
    }
}
