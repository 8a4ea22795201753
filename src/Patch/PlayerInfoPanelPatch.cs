using HarmonyLib;
using SPTESL;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;
using SolleVel.Utils;

namespace SolleVel.Patch
{
    [HarmonyPatch(typeof(PlayerInfoPanel))]
    public class PlayerInfoPanelPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(PlayerInfoPanel.UpdateUi))]
        public static void Postfix_UpdateUi(PlayerInfoPanel __instance)
        {
            // Get the title banners from the PlayerInfoPanel
            var titleBanners = (Image[])typeof(PlayerInfoPanel).GetField("_titleBanners", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(__instance);

            var matchPlayerDataField = typeof(PlayerInfoPanel).GetField("_matchPlayerData", BindingFlags.Instance | BindingFlags.NonPublic);
            var matchPlayerData = (MatchPlayerData)matchPlayerDataField.GetValue(__instance);

            // Get the title data from the game to check rarity
            var titleData = GameManager.Instance.Config.Titles.Find(x => x.ResourceId.UniqueName == matchPlayerData.Title);
            
            // Only apply our custom color for legendary titles
            if (titleData != null && titleData.Rarity == CardRarity.Legendary)
            {
                Plugin.Logger.LogInfo($"Updating small title banner for legendary title: {titleData.ResourceId.UniqueName}");
                // Hide the banner indexed by the title's rarity
                titleBanners[(int)titleData.Rarity].gameObject.SetActive(false);
                // Show the gold (0) banner and recolor it instead.
                var banner = titleBanners[0];
                banner.gameObject.SetActive(true);

                BannerTitleUtility.UpdateBannerColor(banner, titleData.Rarity);
            }
        }
    }
}
