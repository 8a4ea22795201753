using HarmonyLib;
using SPTESL;

namespace SolleVel.Patch
{
    [HarmonyPatch(typeof(PlayerProfileTitles))]
    public class PlayerProfileTitlesPatch
    {
        [HarmonyPrefix]
        [HarmonyPatch(nameof(PlayerProfileTitles.Awake))]
        public static void Prefix_Awake(PlayerProfileTitles __instance)
        {
            // Show the legendary filter toggle button
            // This method runs before Awake so the toggle button is enabled before Awake uses it
            var legendaryFilter = __instance.transform.Find("Layout_Filters/Widget_Filters_Rarity/KEEP_HIDDEN_Item_Filter_Legendary");
            if (legendaryFilter != null)
            {
                legendaryFilter.gameObject.SetActive(true);
            }
        }
    }
}
