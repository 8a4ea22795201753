namespace SolleVel;

// What BepInEx's build props would generate from the project.
public static class PluginInfo
{
    /// <summary>
    /// This GUID is also the Harmony instance id in Plugin.Awake.
    /// </summary>
    public const string PLUGIN_GUID = "SolleVel";
    public const string PLUGIN_NAME = "SolleVel";
    public const string PLUGIN_VERSION = "1.0.0";
}
