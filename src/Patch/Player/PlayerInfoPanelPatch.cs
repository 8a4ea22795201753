/*
 * After PlayerInfoPanel.UpdateUi runs, this patch reads the panel's private banner images and
 * match data by reflection. It finds the player's title in the loaded configuration. For a
 * legendary title, it hides the banner at that rarity's index and shows a recolored banner 0
 * instead.
 */
using HarmonyLib;
using SPTESL;
using System.Reflection;
using SolleVel.Utils;
using UnityEngine;
using UnityEngine.UI;

namespace SolleVel.Patch.Player
{
	[HarmonyPatch(typeof(PlayerInfoPanel))]
	public class PlayerInfoPanelPatch
	{
		[HarmonyPostfix]
		[HarmonyPatch("UpdateUi")]
		public static void Postfix_UpdateUi(PlayerInfoPanel __instance)
		{
			FieldInfo titleBannersField = typeof(PlayerInfoPanel).GetField("_titleBanners", BindingFlags.NonPublic | BindingFlags.Instance);
			Image[] titleBanners = (Image[])titleBannersField.GetValue(__instance);
			
			FieldInfo matchPlayerDataField = typeof(PlayerInfoPanel).GetField("_matchPlayerData", BindingFlags.NonPublic | BindingFlags.Instance);
			MatchPlayerData matchPlayerData = (MatchPlayerData)matchPlayerDataField.GetValue(__instance);

			// List.Find returns null when no title has this unique name, and the check below
			// handles that case.
			TitleData titleData = GameManager.Instance.Config.Titles.Find(x => x.ResourceId.UniqueName == matchPlayerData.Title);

			if (titleData != null && titleData.Rarity == CardRarity.Legendary)
			{
				Plugin.Logger.LogInfo("Updating small title banner for legendary title: " + titleData.ResourceId.UniqueName);

				// The banner array is indexed by the rarity's integer value, so it needs an entry
				// at the Legendary index.
				titleBanners[(int)titleData.Rarity].gameObject.SetActive(false);
				
				// Slot 0 is reused as the visible banner, and BannerTitleUtility colors it for the
				// rarity.
				var customBanner = titleBanners[0];
				customBanner.gameObject.SetActive(true);
				
				BannerTitleUtility.UpdateBannerColor(customBanner, titleData.Rarity);
			}
		}
	}
}
