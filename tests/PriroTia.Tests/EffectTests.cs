/*
 * Sends each effect code as the app would and checks both the reply and the shop afterwards. Every
 * test opens a fresh Game, sends one request through Run and asserts the status; the Retry cases
 * then check the message given when the effect has nothing left to act on. The money figures
 * follow from a wallet that starts at 10000.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Restory.Data.Elements.Condition;
using UnityEngine;
using Xunit;

namespace PriroTia.Tests
{
    /// <summary>Each effect code as the app sends it: a request in, its response out, the shop changed.</summary>
    public class EffectTests
    {
        /// <summary>
        /// Status is compared exactly, case included, and the message only when one is given.
        /// </summary>
        private static void AssertStatus(string status, JObject response, string message = null)
        {
            Assert.Equal(status, (string)response["status"]);
            if (message != null)
            {
                Assert.Equal(message, (string)response["message"]);
            }
        }

        [Fact]
        public void TipJarPaysIntoTheWallet()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("tip_jar"));
            // From the starting 10000, 12000 means the tip jar added 2000.
            Assert.Equal(12000, game.Shop.Wallet.MoneyAvailable);
        }

        [Fact]
        public void OverpaidLeavesCashAtTheWindow()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("overpaid"));
            Assert.Equal(5000, game.Shop.Cash.CashAtWindow);
        }

        [Fact]
        public void TaxManTakesAQuarterAndRetriesOnASmallTill()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("tax_man"));
            // A quarter of 10000 is 2500, leaving 7500.
            Assert.Equal(7500, game.Shop.Wallet.MoneyAvailable);

            // Removing 7101 of the 7500 leaves 399, too little to tax, so the second request
            // retries and the wallet keeps all 399.
            game.Shop.Wallet.TryToRemove(7101, false);
            AssertStatus("Retry", game.Run("tax_man"), "There's barely anything in the till to take.");
            Assert.Equal(399, game.Shop.Wallet.MoneyAvailable);
        }

        [Fact]
        public void FrozenClockStopsTheClock()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("frozen_clock"));
            Assert.True(game.Shop.Clock.IsBlocked);
        }

        [Fact]
        public void SlowMotionSlowsTimeAndIdleFramesLeaveTheGamesSpeed()
        {
            using Game game = new Game();
            // Frames played with no effect running must leave a time scale the game set itself;
            // only slow_motion changes it, to 0.25.
            game.Frames(1);
            Time.timeScale = 2f;
            game.Frames(2);
            Assert.Equal(2f, Time.timeScale);
            AssertStatus("Success", game.Run("slow_motion"));
            Assert.Equal(0.25f, Time.timeScale);
        }

        [Fact]
        public void FastForwardSpeedsTimeUp()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("fast_forward"));
            Assert.Equal(3f, Time.timeScale);
        }

        [Fact]
        public void LightsOutDarkensTheLampsAndRetriesWhenAlreadyDark()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("lights_out"));
            Assert.All(game.Shop.Lamps, lamp => Assert.False(lamp.IsOn));
            // Disposing ends the first plugin and frees the loopback port before the second Game's
            // listener binds it.
            game.Dispose();

            using Game dark = new Game();
            // Assert.All is used here only to switch every lamp off before the request.
            Assert.All(dark.Shop.Lamps, lamp => lamp.IsOn = false);
            AssertStatus("Retry", dark.Run("lights_out"), "The lights are already off.");
        }

        [Fact]
        public void BathMalfunctionStopsTheBathAndRetriesWhenIdle()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("bath_malfunction"));
            Assert.False(game.Shop.BathTimer.IsCountdown);
            // Stopping the bath also empties it, so the second request finds it idle and retries.
            Assert.Empty(game.Shop.Bath.ElementsInside);

            AssertStatus("Retry", game.Run("bath_malfunction"), "The ultrasonic cleaner is empty right now.");
        }

        [Fact]
        public void DullToolsWearConsumablesToAQuarter()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("dull_tools"));
            Assert.Equal(5f, game.Shop.Tools.GetToolCurrentUsesLeft(game.Shop.FullTool));
            Assert.Equal(2f, game.Shop.Tools.GetToolCurrentUsesLeft(game.Shop.HalfTool));
        }

        [Fact]
        public void SharpenToolsRefillsAndRetriesWhenAllAreFull()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("sharpen_tools"));
            // The half-used tool is refilled to 16; with every tool then full, the second request
            // retries.
            Assert.Equal(16f, game.Shop.Tools.GetToolCurrentUsesLeft(game.Shop.HalfTool));

            AssertStatus("Retry", game.Run("sharpen_tools"), "Your tools are already in good shape.");
        }

        [Fact]
        public void FullCleanCleansTheDirtyPartAndRetriesWhenNothingIsLeft()
        {
            using Game game = new Game();
            // Only the one dirty part is cleaned, so the second request finds nothing left and
            // retries.
            AssertStatus("Success", game.Run("full_clean"), null);
            Assert.IsType<PerfectElementCondition>(game.Shop.DirtyPart.ConditionHandler.ElementData.Condition);

            AssertStatus("Retry", game.Run("full_clean"), "Nothing on the bench needs cleaning.");
        }

        [Fact]
        public void MakeDirtyDirtiesEveryCleanPart()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("make_dirty"));
            Assert.IsType<DirtyElementCondition>(game.Shop.PerfectPart.ConditionHandler.ElementData.Condition);
            Assert.IsType<DirtyElementCondition>(game.Shop.DamagedPart.ConditionHandler.ElementData.Condition);
            // The dirty part is already dirty, so only the perfect and damaged parts change; the
            // notice, the last entry drawn, counts 2.
            Assert.Equal("Filthy! 2 parts got dirty.", game.Screen.Split(" | ").Last());
        }

        [Fact]
        public void FixPartsRepairsTheDamagedPart()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("fix_parts"));
            Assert.IsType<PerfectElementCondition>(game.Shop.DamagedPart.ConditionHandler.ElementData.Condition);
            Assert.Equal(66, game.Shop.Device.Quality);
        }

        [Fact]
        public void BreakPartsDamagesTheIntactParts()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("break_parts"));
            // Intact here means not already damaged: the dirty part is broken as well as the
            // perfect one.
            Assert.IsType<DamagedElementCondition>(game.Shop.DirtyPart.ConditionHandler.ElementData.Condition);
            Assert.IsType<DamagedElementCondition>(game.Shop.PerfectPart.ConditionHandler.ElementData.Condition);
        }

        [Fact]
        public void RotationLockSeizesTheWheel()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("rotation_lock"));
            Assert.True(game.Shop.Rotation.Blocked);
        }

        [Fact]
        public void ReviewsArePostedUnderTheViewersName()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("one_star_review"));
            AssertStatus("Success", game.Run("five_star_review"));
            Assert.Equal(new[] { 1, 5 }, game.Shop.Ratings.Reviews.Select(r => r.Stars));
            // Run always sends viewer alice, and each review is filed under that name as its
            // author's NameLocalizationKey.
            Assert.All(game.Shop.Ratings.Reviews, r => Assert.Equal("alice", r.Author.NameLocalizationKey));
        }

        [Fact]
        public void RadioSilenceMutesTheRadioWhileItRuns()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("radio_silence"));
            Assert.False(game.Shop.Radio.IsPlaying);

            // Even after the radio object receives OnActivated and a frame passes, it must stay
            // silent while the effect runs.
            game.Shop.Radio.gameObject.SendMessage("OnActivated");
            game.Frames(1);
            Assert.False(game.Shop.Radio.IsPlaying);
        }

        [Fact]
        public void JammedShuttersBlockTheWindow()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("jammed_shutters"));
            Assert.True(game.Shop.Shutters.IsBlocked);
            Assert.Contains("you're stuck open!", game.Screen);
        }

        [Fact]
        public void HypeTrainPaysOutByLevelWithReviewsFromItsContributors()
        {
            using Game game = new Game();
            // Appended to the request: a level-3 hype train whose two top contributors have a
            // display name and only a login respectively.
            string details = ",\"sourceDetails\":{\"type\":\"HypeTrain\",\"level\":3,\"topContributions\":[{\"userName\":\"Carol\",\"userLogin\":\"carol\"},{\"userLogin\":\"dave\"}]}";
            AssertStatus("Success", game.Run("event-hype-train", details));
            // Reviews use the display name when there is one and fall back to the login, giving
            // Carol then dave.
            Assert.Equal(new[] { "Carol", "dave" }, game.Shop.Ratings.Reviews.Select(r => r.Author.NameLocalizationKey));
            // Besides paying 18000 to the window at level 3, the hype train refills the tools and
            // freezes the clock.
            Assert.Equal(18000, game.Shop.Cash.CashAtWindow);
            Assert.Equal(16f, game.Shop.Tools.GetToolCurrentUsesLeft(game.Shop.HalfTool));
            Assert.True(game.Shop.Clock.IsBlocked);
        }

        [Fact]
        public void OverdueOrderMakesTheOrderDue()
        {
            using Game game = new Game();
            AssertStatus("Success", game.Run("overdue_order"));
            // The order is left with 1 day, so the second request finds no order with time to take
            // and retries.
            Assert.Equal(1, game.Shop.Order.NumberDaysToComplete);
            AssertStatus("Retry", game.Run("overdue_order"), "There are no orders with time left on them.");
        }
    }
}
