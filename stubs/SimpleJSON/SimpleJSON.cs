// Stand-in for SimpleJSON, the game's bundled JSON reader, over System.Text.Json.
using System.Globalization;
using System.Text.Json.Nodes;

namespace SimpleJSON
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON) => new(JsonNode.Parse(aJSON));
    }

    public class JSONNode
    {
        private readonly JsonNode _node;

        internal JSONNode(JsonNode node) { _node = node; }

        // A missing key or index answers a null node, as SimpleJSON does.
        public JSONNode this[string aKey] => new(_node is JsonObject o && o.TryGetPropertyValue(aKey, out var v) ? v : null);
        public JSONNode this[int aIndex] => new(_node is JsonArray a && aIndex >= 0 && aIndex < a.Count ? a[aIndex] : null);

        public int Count => _node switch { JsonArray a => a.Count, JsonObject o => o.Count, _ => 0 };
        public bool IsNull => _node == null;

        /// <summary>
        /// A JSON null value reads as an empty string here, whereas SimpleJSON's own null node
        /// gives the text null.
        /// </summary>
        public string Value => _node switch
        {
            null => "",
            JsonValue v when v.TryGetValue(out string s) => s,
            JsonValue v => v.ToJsonString(),
            _ => ""
        };

        public int AsInt => double.TryParse(Value, NumberStyles.Float, CultureInfo.InvariantCulture, out var d) ? (int)d : 0;

        public static implicit operator string(JSONNode d) => d?.Value;

        public override string ToString() => _node?.ToJsonString() ?? "null";
    }
}
