using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace ConnectorLib.JSON
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EffectStatus
    {
        Success,
        Failure,
        Retry,
        Finished
    }

    /// <summary>
    /// The game's answer to an EffectRequest, matched to it by id.
    /// </summary>
    public class EffectResponse
    {
        public uint id;
        public EffectStatus status;
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string message;
        /// <summary>Milliseconds a timed effect will run, set when it starts.</summary>
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public long? timeRemaining;

        public EffectResponse(uint id, EffectStatus status, string message = null)
        {
            this.id = id;
            this.status = status;
            this.message = message;
        }

        public static EffectResponse Retry(uint id, string message) => new EffectResponse(id, EffectStatus.Retry, message);
        public static EffectResponse Failure(uint id, string message) => new EffectResponse(id, EffectStatus.Failure, message);
        public static EffectResponse Finished(uint id, string message = null) => new EffectResponse(id, EffectStatus.Finished, message);
    }

    [JsonConverter(typeof(StringEnumConverter))]
    public enum GameState
    {
        Ready,
        Loading,
        Paused,
        NotInGameLoop
    }

    /// <summary>
    /// Tells the app whether the game can take effects now; its type sets it apart from a response.
    /// </summary>
    public class GameStateMessage
    {
        public string type = "gameState";
        public GameState state;

        public GameStateMessage(GameState state)
        {
            this.state = state;
        }
    }
}
