/*
 * Checks the plugin's link to the app: the app quitting, the app starting after the plugin, and
 * the game-state messages pushed over the loopback socket, each driven by playing frames on a
 * Game.
 */
using Xunit;

namespace PriroTia.Tests
{
    public class ConnectionTests
    {
        [Fact]
        public void AQuitAppReadsAsDisconnectedAndStopsTheEffects()
        {
            using Game game = new Game();
            game.Run("lights_out");

            game.QuitApp();
            // The client's receive thread notices the closed connection in its own time.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => !game.Mod.ClientConnected, 5000));
            // One frame lets the plugin react: the disconnected status line appears and the
            // lights_out undo turns every lamp back on.
            game.Frames(1);
            Assert.StartsWith("PriroTia: disconnected - press F9 to reconnect", game.Screen);
            Assert.Contains("PriroTia disconnected.", game.Screen);
            Assert.All(game.Shop.Lamps, lamp => Assert.True(lamp.IsOn));
        }

        [Fact]
        public void AnAppStartedAfterTheGameIsConnected()
        {
            using Game game = new Game(withApp: false);
            game.Frames(1);
            Assert.False(game.Mod.ClientConnected);

            game.StartApp();
            // Accept plays frames until the plugin connects, so the plugin must retry after
            // finding no listener.
            game.Accept();
            Assert.Equal("success", ((string)game.Run("tip_jar")["status"]).ToLowerInvariant());
        }

        [Fact]
        public void TheGameStateIsSentWhenItChanges()
        {
            using Game game = new Game();
            Assert.Equal("Ready", (string)game.Next("state")["state"]);

            // Each flag is reset before the next is set, so each state name is tested alone.
            game.Shop.State.IsLoading = true;
            Assert.Equal("Loading", (string)game.Next("state")["state"]);
            game.Shop.State.IsLoading = false;
            game.Shop.State.TogglePause();
            Assert.Equal("Paused", (string)game.Next("state")["state"]);
            game.Shop.State.TogglePause();
            game.Shop.State.IsInGameLoop = false;
            Assert.Equal("NotInGameLoop", (string)game.Next("state")["state"]);
        }

        [Fact]
        public void AnUnchangedStateIsSentAgainOnlyByTheHeartbeat()
        {
            using Game game = new Game();
            game.Next("state");
            game.Next("state");

            int frames = 0;
            Newtonsoft.Json.Linq.JObject message;
            do
            {
                game.Frames(1);
                frames++;
            }
            while (!game.TryReceive(out message));

            Assert.Equal("Ready", (string)message["state"]);
            // At 0.1 s per frame, 49 to 51 frames means the unchanged state repeats about every 5
            // seconds.
            Assert.InRange(frames, 49, 51);
        }
    }
}
