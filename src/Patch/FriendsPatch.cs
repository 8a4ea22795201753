/*
 * Logs once that the Friends.Update prefix loaded, then returns true so the method still runs.
 */
using HarmonyLib;
using SparkleServices;

namespace SolleVel.Patch;

[HarmonyPatch(typeof(Friends), "Update")]
internal class FriendsPatch
{
	static bool Prefix()
	{
		Plugin.Logger.LogInfoOnce("Friends.Update: Patch Loaded!");
		return true; // original
	}
}
