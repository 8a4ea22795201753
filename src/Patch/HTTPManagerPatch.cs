using BestHTTP;
using HarmonyLib;
using SolleVel;

namespace SolleVel.Patch;
// This patch makes HTTPManager.IsCachingDisabled always report false for all HTTP requests.
[HarmonyPatch(typeof(HTTPManager), nameof(HTTPManager.IsCachingDisabled), MethodType.Getter)]
public class HTTPManagerPatch
{
    private static bool Prefix(ref bool __result)
    {
       SolleVel.Plugin.Logger.LogInfoOnce("HTTPManager.IsCachingDisabled set to false");
       __result = false;
       return false;
    }
}
