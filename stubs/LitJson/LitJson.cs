// Stand-in for LitJson, the game's bundled JSON mapper, over System.Text.Json (public fields).
using System.Text.Json;

namespace LitJson
{
    public static class JsonMapper
    {
        private static readonly JsonSerializerOptions options = new() { IncludeFields = true };

        public static T ToObject<T>(string json) => JsonSerializer.Deserialize<T>(json, options);
    }
}
