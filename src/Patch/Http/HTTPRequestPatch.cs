/*
 * Before HTTPRequest enumerates headers through its two-argument overload, sets an
 * X-SolleVel-Version header to Plugin.GetVersionString() and logs once.
 */
using BepInEx.Logging;
using BestHTTP;
using HarmonyLib;

namespace SolleVel.Patch.Http;

[HarmonyPatch(typeof(HTTPRequest))]
public class HTTPRequestPatch
{
    [HarmonyPrefix]
    [HarmonyPatch("EnumerateHeaders", new[] { typeof(OnHeaderEnumerationDelegate), typeof(bool) })]
    public static void EnumerateHeaders_Prefix(HTTPRequest __instance)
    {
        Plugin.Logger.LogInfoOnce("HTTPRequest.EnumerateHeaders called");
        __instance.SetHeader("X-SolleVel-Version",Plugin.GetVersionString());
    }
}
