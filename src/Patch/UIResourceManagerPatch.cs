/*
 * Before UIResourceManager.GetTitleBannerSprite runs, changes a Legendary rarity argument to
 * Common, so legendary titles get the common banner sprite.
 */
using HarmonyLib;
using SPTESL;

namespace SolleVel.Patch;

[HarmonyPatch(typeof(UIResourceManager))]
public class UIResourceManagerPatch
{
	[HarmonyPrefix]
	[HarmonyPatch("GetTitleBannerSprite")]
	public static void Prefix_GetTitleBannerSprite(ref CardRarity titleRarity)
	{
		if (titleRarity == CardRarity.Legendary)
		{
			Plugin.Logger.LogInfo("Redirecting legendary title banner to common banner");
			titleRarity = CardRarity.Common;
		}
	}
}
