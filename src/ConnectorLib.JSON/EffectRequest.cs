using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace ConnectorLib.JSON
{
    /// <summary>
    /// One effect bought in the PriroTia app, sent to the game as a JSON line.
    /// </summary>
    public class EffectRequest
    {
        public uint id;
        public string code;
        /// <summary>The buyer's display name; absent for an anonymous purchase.</summary>
        public string viewer;
        /// <summary>What caused the request beside a purchase, such as a platform event.</summary>
        public SourceDetails sourceDetails;

        public string GetViewerDisplayName(string fallback)
        {
            return string.IsNullOrWhiteSpace(viewer) ? fallback : viewer;
        }
    }

    /// <summary>
    /// The base of every source; its type picks the class that the JSON reads back as.
    /// </summary>
    [JsonConverter(typeof(SourceDetailsConverter))]
    public class SourceDetails
    {
        public string type;
    }

    [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
    public class HypeTrainSourceDetails : SourceDetails
    {
        public const string TYPE = "HypeTrain";

        public HypeTrainSourceDetails()
        {
            type = TYPE;
        }

        public int Level { get; set; }
        public List<Contribution> TopContributions { get; set; } = new List<Contribution>();

        [JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
        public class Contribution
        {
            public string UserName { get; set; }
            public string UserLogin { get; set; }
        }
    }

    /// <summary>
    /// Reads a source as the class its type names; writing is left to the default.
    /// </summary>
    public class SourceDetailsConverter : JsonConverter<SourceDetails>
    {
        public override bool CanWrite => false;

        public override SourceDetails ReadJson(JsonReader reader, System.Type objectType, SourceDetails existingValue, bool hasExistingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
            {
                return null;
            }

            JObject json = JObject.Load(reader);
            SourceDetails details = (string)json["type"] == HypeTrainSourceDetails.TYPE ? new HypeTrainSourceDetails() : new SourceDetails();
            serializer.Populate(json.CreateReader(), details);
            return details;
        }

        public override void WriteJson(JsonWriter writer, SourceDetails value, JsonSerializer serializer)
        {
            throw new System.NotSupportedException();
        }
    }
}
