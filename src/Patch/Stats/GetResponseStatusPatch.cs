/*
 * Harmony patch class whose TargetMethod resolves GetResponseStatus on BaseServicesFetch closed
 * over FetchStatsResponse, so only that constructed type is targeted.
 */
using HarmonyLib;
using SparkleServices;

namespace SolleVel.Patch.Stats;

[HarmonyPatch]
public class GetResponseStatusPatch
{
	static System.Reflection.MethodBase TargetMethod()
	{
		// Point to the concrete generic type
		var genericType = typeof(BaseServicesFetch<>)
			.MakeGenericType(typeof(SparkleServices.Stats.FetchStatsResponse));

		return AccessTools.Method(genericType, "GetResponseStatus");
	}
}
