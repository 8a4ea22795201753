using HarmonyLib;
using SparkleServices;

namespace SolleVel.Patch;


// This patch is here just in case you need to debug PubSub issues.
[HarmonyPatch(typeof(PubSub), "Update")]
internal class PubSubPatch
{
    private static bool Prefix()
    {
        Plugin.Logger.LogInfoOnce("PubSub.Update: enabled!");
        return true;
    }
}
