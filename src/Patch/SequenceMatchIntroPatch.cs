using HarmonyLib;
using SPTESL;
using SolleVel.Utils;
using UnityEngine;

namespace SolleVel.Patch
{
    [HarmonyPatch(typeof(SequenceMatchIntro))]
    public class SequenceMatchIntroPatch
    {
        [HarmonyPostfix]
        [HarmonyPatch(nameof(SequenceMatchIntro.Execute))]
        public static void Postfix_Execute(MatchLogAnimationData matchLogData, BoardState boardState)
        {
            // Colors the title banners shown in the match intro.

            // Player info panels are set from matchLogData.ActionData.MatchIntroPlayers which is a list of HistoryPlayerDescription
            // Each HistoryPlayerDescription has a list of InventoryTypes and InventoryValues
            // The InventoryTypes will contain "title" with the matching value in InventoryValues containing the title name

            if (matchLogData.ActionData.MatchIntroPlayers != null)
            {
                foreach (var player in matchLogData.ActionData.MatchIntroPlayers)
                {
                    // Get the correct panel based on whether the player is the local player or the opponent
                    var infoPanel = GameNetworkManager.Instance.GetPlayerControllerType(player.PlayerInstanceId) != PlayerControllerType.None ? 
                        boardState.MatchUI.MatchIntroWin.UrInfoPanel : boardState.MatchUI.MatchIntroWin.MyInfoPanel;
                    
                    if (infoPanel.TitleBanner.gameObject.activeSelf)
                    {
                        int titleIndex = player.InventoryTypes.IndexOf("title");
                        if (titleIndex >= 0)
                        {
                            string titleName = player.InventoryValues[titleIndex];
                            Plugin.Logger.LogInfo($"Found active title banner for player {player.PlayerInstanceId}, checking for reborn keeper title...");
                            var titleData = GameManager.Instance.Config.Titles.Find(x => x.ResourceId.UniqueName == titleName);
                            
                            // Apply our custom color for the found title
                            if (titleData != null)
                            {
                                Plugin.Logger.LogInfo($"Applying custom color to Reborn Keeper title for player {player.PlayerInstanceId}");
                                BannerTitleUtility.UpdateBannerTitle(infoPanel.TitleBanner, titleData.Rarity);
                            }
                        }
                    }
                }
            }
        }
    }
}
