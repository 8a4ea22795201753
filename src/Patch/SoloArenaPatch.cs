/*
 * Before SoloArena.SoloArenaEndSequence runs, pushes a "rewards" notification with an empty JSON
 * object through PubSub, then lets the method run.
 */
using HarmonyLib;
using SparkleServices;

namespace SolleVel.Patch;

[HarmonyPatch(typeof(SoloArena))]
public class SoloArenaPatch
{
	[HarmonyPrefix]
	[HarmonyPatch("SoloArenaEndSequence")]
	public static bool SoloArenaEndSequence_Prefix()
	{
		Plugin.Logger.LogInfoOnce("[SoloArenaEndSequence]: Forcing rewards refresh");
		PubSub.CreatePushNotification("rewards", "{}");
		return true;
	}
}
