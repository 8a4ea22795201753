/*
 * Before PlayerProfileTitles.Awake runs, finds the legendary rarity filter toggle by its child
 * path and activates it. If the path finds nothing, nothing changes.
 */
using HarmonyLib;
using SPTESL;
using UnityEngine;

namespace SolleVel.Patch.Player;

[HarmonyPatch(typeof(PlayerProfileTitles))]
public class PlayerProfileTitlesPatch
{
	[HarmonyPrefix]
	[HarmonyPatch("Awake")]
	public static void Prefix_Awake(PlayerProfileTitles __instance)
	{
		Transform legendaryToggle = __instance.transform
			.Find("Layout_Filters/Widget_Filters_Rarity/KEEP_HIDDEN_Item_Filter_Legendary");

		if (legendaryToggle != null)
			legendaryToggle.gameObject.SetActive(true);
	}                                 
}
