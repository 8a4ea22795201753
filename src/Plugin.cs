/*
 * Serves as the BepInEx entry point: on Awake it wraps the BepInEx log source in the shared Logger
 * and applies every Harmony patch class in the assembly. Static helpers give the version string
 * and folder paths; the data and images folders are resolved relative to the folder that holds the
 * plugin assembly.
 */
using BepInEx;
using BepInEx.Bootstrap;
using HarmonyLib;
using SolleVel.Utils;

namespace SolleVel;

[BepInPlugin(PluginInfo.PLUGIN_GUID, PluginInfo.PLUGIN_NAME, PluginInfo.PLUGIN_VERSION)]
public class Plugin : BaseUnityPlugin
{
    /// <summary>
    /// Shared by all patches and utilities; it is null until Awake runs.
    /// </summary>
    internal static new Logger Logger;
    
    public const string Stability = "alpha";
    public const string SteamIdOverride = "";

    public static string GetVersionString()
    {
        var version = PluginInfo.PLUGIN_VERSION;
        // Gives PLUGIN_VERSION with "-alpha" appended.
        version += $"-{Stability}";
        return version;
    }

    public static string GetBuildVersion() => PluginInfo.PLUGIN_VERSION;

    public static string GetPath()
    {
        // Resolves to the folder of the loaded plugin DLL, not the game's working directory.
        return System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
    }

    public static string GetDataPath()
    {
        var path = GetPath();
        return System.IO.Path.Combine(path, "data");
    }

    public static string GetImagesPath()
    {
        var path = GetDataPath();
        // Resolves to <plugin folder>/data/images.
        return System.IO.Path.Combine(path, "images");
    }

    private void Awake()
    {
        // Assigned before PatchAll, so Plugin.Logger is already set when any patched method first
        // calls it.
        Logger = new Logger(base.Logger);
        
        var harmony = new Harmony(PluginInfo.PLUGIN_GUID);
        // PatchAll applies every [HarmonyPatch] class found in this assembly.
        harmony.PatchAll();

        Logger.LogInfo($"Plugin {PluginInfo.PLUGIN_GUID} is loaded!");
    }

    private void Update()
    {
    }
}
