using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using SPTESL;
using SolleVel.Utils;

namespace SolleVel.Patch;

[HarmonyPatch(typeof(GameConfiguration), "LoadGameConfigurationAtRuntime")]
public class GameConfigurationPatch
{
	public static void Postfix(GameConfiguration __instance, ref IEnumerator __result)
	{
		// Replaces the returned coroutine with a wrapper, so custom titles are added only after
		// loading finishes.
		__result = WrapCoroutine(__instance, __result);
	}

	private static IEnumerator WrapCoroutine(GameConfiguration instance, IEnumerator original)
	{
		// Execute the original coroutine first (use MoveNext, not Current)
		while (original.MoveNext())
		{
			yield return original.Current;
		}

		// Only proceed if initialization was successful
		if (!instance.initialized)
			yield break;

		// Load your custom titles
		var titles = Json.Load<List<TitleData>>("titles.json");
		
		// Titles are appended each time this coroutine completes successfully.
		instance.Titles.AddRange(titles);
		
		Plugin.Logger.LogInfo("Added custom titles to game configuration");
	}
}
