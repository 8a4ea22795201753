// Stand-in for FullSerializer, the game's bundled serializer, over System.Text.Json (public fields, enums by name).
using System;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace FullSerializer
{
    public sealed class fsData
    {
        internal readonly JsonNode Node;

        internal fsData(JsonNode node) { Node = node; }
    }

    public struct fsResult
    {
        private string _error;

        internal static fsResult Fail(string error) => new() { _error = error };

        public bool Failed => _error != null;

        public fsResult AssertSuccessWithoutWarnings()
        {
            if (Failed) throw new Exception(_error);
            return this;
        }
    }

    public static class fsJsonParser
    {
        public static fsData Parse(string input) => new(JsonNode.Parse(input));
    }

    public static class fsJsonPrinter
    {
        public static string CompressedJson(fsData data) => data.Node?.ToJsonString() ?? "null";
    }

    public class fsSerializer
    {
        private static readonly JsonSerializerOptions options = new() { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

        public fsResult TryDeserialize<T>(fsData data, ref T instance)
        {
            try
            {
                instance = data.Node.Deserialize<T>(options);
                return default;
            }
            catch (JsonException e)
            {
                return fsResult.Fail(e.Message);
            }
        }

        public fsResult TrySerialize<T>(T instance, out fsData data)
        {
            // In this stub any serialization failure throws from System.Text.Json, whereas
            // FullSerializer reports it in the returned fsResult.
            data = new fsData(JsonSerializer.SerializeToNode(instance, instance?.GetType() ?? typeof(T), options));
            return default;
        }
    }
}
