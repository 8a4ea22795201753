/*
 * Harmony prefix on FetchConfig.StartProcess that overwrites the local and remote config URL
 * arguments and turns on the local-connect attempt before the method runs.
 */
using HarmonyLib;
using SparkleServices;

namespace SolleVel.Patch;

[HarmonyPatch(typeof(FetchConfig), "StartProcess")]
internal class FetchConfigPatch
{
	static void Prefix(
		ref string localConfigUrl,
		ref string configUrl,
		ref bool attemptLocalConnect,
		System.Action<Endpoints> callback)
	{
		Plugin.Logger.LogInfoOnce("FetchConfig.StartProcess: Patch Loaded!");
	    
		localConfigUrl = "http://localhost:3000/config.json";
		configUrl = "https://game-config.example/config.json";
		attemptLocalConnect = true;
	}
}
