/*
 * Wraps FullSerializer behind one shared serializer. Load reads a JSON file from the plugin's data
 * folder, Parse deserializes a string and Dump serializes an object to compact JSON. Each call
 * asserts the FullSerializer result, so any deserialize or serialize failure or warning becomes an
 * exception instead of a silent default.
 */
using FullSerializer;

namespace SolleVel.Utils;

public static class Json
{
    private static readonly fsSerializer _serializer = new();

    public static T Load<T>(string filename)
    {
        // filename is relative to the plugin's data folder.
        var jsonPath = System.IO.Path.Combine(Plugin.GetDataPath(), filename);

        if (!System.IO.File.Exists(jsonPath))
            throw new System.IO.FileNotFoundException($"File {jsonPath} does not exist.");

        using var sr = new System.IO.StreamReader(jsonPath);
        var fileContents = sr.ReadToEnd();

        var data = fsJsonParser.Parse(fileContents);
        T deserialized = default;
        // AssertSuccessWithoutWarnings throws on a failure and also on a mere warning.
        _serializer.TryDeserialize(data, ref deserialized).AssertSuccessWithoutWarnings();

        sr.Close();
        return deserialized;
    }

    public static string Dump(object obj)
    {
        _serializer.TrySerialize(obj, out var data).AssertSuccessWithoutWarnings();
        return fsJsonPrinter.CompressedJson(data);
    }

    public static T Parse<T>(string input)
    {
        var data = fsJsonParser.Parse(input);
        T deserialized = default;
        _serializer.TryDeserialize(data, ref deserialized).AssertSuccessWithoutWarnings();
        return deserialized;
    }
}
