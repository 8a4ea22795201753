/*
 * After each PlayerProfileTitleItem UI refresh, reads the item's private title data by reflection
 * and, for legendary titles only, passes the item's background image and rarity to
 * BannerTitleUtility.UpdateBannerTitle to recolor it.
 */
using HarmonyLib;
using SPTESL;
using System.Reflection;
using SolleVel.Utils;

namespace SolleVel.Patch
{
    [HarmonyPatch(typeof(PlayerProfileTitleItem))]
    public class PlayerProfileTitleItemPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(PlayerProfileTitleItem.UpdateUi))]
        public static void Postfix_UpdateUi(PlayerProfileTitleItem __instance)
        {
            // Get the private _titleData field using reflection
            var titleDataField = typeof(PlayerProfileTitleItem).GetField("_titleData", BindingFlags.NonPublic | BindingFlags.Instance);
            var titleData = (TitleData)titleDataField.GetValue(__instance);
            
            // Only apply custom color for legendary titles
            if (titleData.Rarity == CardRarity.Legendary)
            {
                Plugin.Logger.LogInfo($"Applying custom color to legendary title: {titleData.Title}");
                // As a Harmony postfix this runs after the original UpdateUi, so this recolor is
                // applied over whatever the game set.
                BannerTitleUtility.UpdateBannerTitle(__instance.BackgroundImage, titleData.Rarity);
            }
        }
    }
}
