/*
 * After PlayerProfileTitleItem.UpdateUi runs, this patch reads the item's private title data by
 * reflection. Only for legendary titles, it passes the item's background image and the rarity to
 * BannerTitleUtility.UpdateBannerTitle.
 */
using HarmonyLib;
using SPTESL;
using System.Reflection;
using SolleVel.Utils;

namespace SolleVel.Patch.Player;

[HarmonyPatch(typeof(PlayerProfileTitleItem))]
public class PlayerProfileTitleItemPatch
{
	[HarmonyPostfix]
	[HarmonyPatch("UpdateUi")]
	public static void Postfix_UpdateUi(PlayerProfileTitleItem __instance)
	{
		FieldInfo titleDataField = typeof(PlayerProfileTitleItem)
			.GetField("_titleData", BindingFlags.Instance | BindingFlags.NonPublic);

		TitleData titleData = (TitleData)titleDataField.GetValue(__instance);
		
		if (titleData.Rarity == CardRarity.Legendary)
		{
			Plugin.Logger.LogInfo($"Applying custom color to legendary title: {titleData.Title}");
			
			BannerTitleUtility.UpdateBannerTitle(__instance.BackgroundImage, titleData.Rarity);
		}
	}
}
