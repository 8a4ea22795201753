/*
 * Replaces the BestHTTP HTTPManager.IsCachingDisabled getter: the prefix returns false as the
 * value, skips the original getter and logs once.
 */
using BepInEx.Logging;
using HarmonyLib;

namespace SolleVel.Patch.Http;

[HarmonyPatch(typeof(BestHTTP.HTTPManager))]
[HarmonyPatch("IsCachingDisabled", MethodType.Getter)]
public class HTTPManagerPatch
{
    static bool Prefix(ref bool __result)
    {
        Plugin.Logger.LogInfoOnce("HTTPManager.IsCachingDisabled set to false");
        __result = false;
        return false;
    }
}
