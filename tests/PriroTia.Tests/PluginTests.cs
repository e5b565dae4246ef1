/*
 * Checks the plugin's own parts: what Awake builds, the two hotkeys and where they come from, and
 * how on-screen notices are ordered and expire. The screen is read as the drawn lines joined by "
 * | ", so the exact strings matter.
 */
using System.IO;
using ReStory;
using UnityEngine;
using Xunit;

namespace PriroTia.Tests
{
    public class PluginTests
    {
        [Fact]
        public void AwakeBuildsEveryPart()
        {
            using Game game = new Game(withApp: false);

            Assert.True(game.Mod.Initialized);
            Assert.NotNull(game.Mod.Settings);
            Assert.NotNull(game.Mod.Overlay);
            Assert.NotNull(game.Mod.GameStateManager);
            Assert.NotNull(game.Mod.Client);
            Assert.NotNull(game.Mod.Scheduler);
            // The count matches the 21 effect codes exercised in EffectTests, so adding an effect
            // changes it.
            Assert.Equal(21, game.Mod.EffectLoader.Effects.Count);
        }

        [Fact]
        public void DiagnosticsHotkeyStepsThroughTheModes()
        {
            using Game game = new Game(withApp: false);
            game.Frames(1);
            Assert.Equal("PriroTia: waiting for a session - press F9 to reconnect", game.Screen);

            // F10 steps through three modes: the status line with details, nothing at all, then
            // back to the status line alone.
            game.Frames(1, KeyCode.F10);
            Assert.Equal("PriroTia: waiting for a session - press F9 to reconnect | Workshop | repairing: True | PriroTia app: not found", game.Screen);
            game.Frames(1, KeyCode.F10);
            Assert.Equal("", game.Screen);
            game.Frames(1, KeyCode.F10);
            Assert.Equal("PriroTia: waiting for a session - press F9 to reconnect", game.Screen);
        }

        [Fact]
        public void ReconnectHotkeyWithoutTheAppSaysSoOnceInItsCooldown()
        {
            using Game game = new Game(withApp: false);

            game.Frames(1, KeyCode.F9);
            Assert.Contains("PriroTia client not found - is the app running?", game.Screen);

            // Sixty frames is 6 seconds at 0.1 s each, enough for the first notice to expire; a
            // second press within the cooldown must not show it again.
            game.Frames(60);
            game.Frames(1, KeyCode.F9);
            Assert.DoesNotContain("client not found", game.Screen);
        }

        [Fact]
        public void MessagesShowInOrderAndExpire()
        {
            using Game game = new Game();

            game.Run("tip_jar");
            game.Run("tax_man");
            Assert.EndsWith("PriroTia: connected | PriroTia connected! | Tip Jar! +¥2,000 | Tax Man! -¥3,000", game.Screen);

            // Fifty frames is 5 seconds, after which the connected notice and both effect notices
            // are gone.
            game.Frames(50);
            Assert.Equal("PriroTia: connected", game.Screen);
        }

        [Fact]
        public void HotkeysComeFromTheConfigFile()
        {
            string path = Path.Combine("BepInEx", "config", PriroTiaMod.MOD_GUID + ".cfg");
            try
            {
                // The first Game writes the default config file, which the test then edits before
                // starting a second.
                new Game(withApp: false).Dispose();
                string written = File.ReadAllText(path);
                Assert.Contains("ReconnectHotkey = F9", written);
                Assert.Contains("DiagnosticsHotkey = F10", written);

                File.WriteAllText(path, written.Replace("ReconnectHotkey = F9", "ReconnectHotkey = None").Replace("DiagnosticsHotkey = F10", "DiagnosticsHotkey = F2"));
                using Game game = new Game(withApp: false);
                game.Frames(1, KeyCode.F9);
                // With the reconnect hotkey set to None, F9 does nothing and the status line drops
                // its press-F9 hint.
                Assert.Equal("PriroTia: waiting for a session", game.Screen);
                game.Frames(1, KeyCode.F2);
                Assert.Contains("PriroTia app: not found", game.Screen);
            }
            finally
            {
                // Deleting the file lets later tests start from the defaults again.
                File.Delete(path);
            }
        }
    }
}
