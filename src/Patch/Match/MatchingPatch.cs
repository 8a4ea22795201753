/*
 * Holds two match-screen patches. While the match-seeking window is shown, the main menu's friends
 * button is moved into the window's Overlay at its bottom-left corner, and a same-sized empty
 * placeholder is left in the button's old parent. The friends window is moved past the seeking
 * window among its siblings, and cancelling the search or disabling the window moves both back.
 * The placeholder and the saved sibling index are shared through static fields between Show and
 * the restore calls. The other patch runs after the match intro and recolours each shown player
 * title banner by the rarity of the title found in the game config.
 */
using HarmonyLib;
using SPTESL;
using SolleVel.Patch.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using CcgRpc;

namespace SolleVel.Patch.Match
{
    public class MatchingPatch
    {
    }

    [HarmonyPatch(typeof(MatchSeekingWin))]
    public class MatchSeekingWinPatch
    {
        /// <summary>
        /// Sibling index the friends window had before Show moved it, or -1 until Show gets that
        /// far.
        /// </summary>
        private static int _friendsWinDesktopIndex = -1;
        /// <summary>
        /// Empty object holding the button's slot in its original parent while the button is away,
        /// set back to null by a restore.
        /// </summary>
        private static GameObject _placeholder;

        [HarmonyPostfix]
        [HarmonyPatch("Show")]
        public static void Postfix_Show(MatchSeekingWin __instance)
        {
            var overlay = __instance.transform.Find("Overlay");
            var friendsBtn = __instance.transform.parent.Find("MainMenuOverlay_Desktop/Layout_BottomLeftBtns/Core_Btn_Friends");
            var friendsWinDesktop = __instance.transform.parent.Find("FriendsWinDesktop");

            // Any missing object aborts before anything is moved, so there is nothing to restore
            // afterwards.
            if (overlay == null)
            {
                Plugin.Logger.LogError("Could not find Overlay transform in MatchSeekingWin, cannot move friends button!");
                return;
            }

            if (friendsWinDesktop == null)
            {
                Plugin.Logger.LogError("Could not find FriendsWinDesktop, cannot move friends button!");
                return;
            }

            if (friendsBtn == null)
            {
                Plugin.Logger.LogError("Could not find MainMenuOverlay_Desktop/Layout_BottomLeftBtns/Core_Btn_Friends, cannot move friends button!");
                return;
            }
            
            _placeholder = new GameObject("FriendsBtnPlaceholder", typeof(RectTransform));
            _placeholder.transform.SetParent(friendsBtn.transform.parent, false);
            // The restore later puts the button back as first sibling of this same parent and then
            // destroys this placeholder.
            _placeholder.transform.SetAsFirstSibling();

            var btnRt = friendsBtn.GetComponent<RectTransform>();
            var phRt = _placeholder.GetComponent<RectTransform>();

            phRt.anchorMin        = Vector2.zero;
            phRt.anchorMax        = Vector2.zero;
            phRt.anchoredPosition = Vector2.zero;
            // Copies the button's size so the old parent keeps a slot of the same dimensions.
            phRt.sizeDelta        = btnRt.sizeDelta;
            phRt.pivot            = Vector2.zero;

            friendsBtn.SetParent(overlay, false);

            // Zero anchors, pivot and position pin the button's bottom-left corner to the
            // Overlay's bottom-left corner.
            btnRt.anchorMin        = Vector2.zero;
            btnRt.anchorMax        = Vector2.zero;
            btnRt.anchoredPosition = Vector2.zero; 
            btnRt.pivot            = Vector2.zero;

            _friendsWinDesktopIndex = friendsWinDesktop.GetSiblingIndex();
            // Moved to an index past the seeking window's, so it is drawn after, and therefore
            // over, the window. The previous index is saved first for the restore.
            friendsWinDesktop.SetSiblingIndex(__instance.transform.GetSiblingIndex() + 1);
        }

        /// <summary>
        /// Cancel and OnDisable both restore, but the restore only acts while the button is still
        /// under Overlay, so whichever runs second does nothing.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPatch("HandleOnCancelSearch")]
        public static void Prefix_HandleOnCancelSearch(MatchSeekingWin __instance)
            => RestoreFriendsButton(__instance);
        
        [HarmonyPostfix]
        [HarmonyPatch("OnDisable")]
        public static void OnDisable_Postfix(MatchSeekingWin __instance)
            => RestoreFriendsButton(__instance);

        private static void RestoreFriendsButton(MatchSeekingWin __instance)
        {
            var friendsBtnSrc = __instance.transform.Find("Overlay/Core_Btn_Friends");
            var friendsWinDesktop = __instance.transform.parent.Find("FriendsWinDesktop");

            // Finding the button under Overlay shows that a move is in effect. Otherwise nothing
            // is touched.
            if (friendsBtnSrc != null)
            {
                // The button goes back to the placeholder's parent as its first child, and the
                // placeholder is destroyed immediately so it leaves the hierarchy at once rather
                // than at the end of the frame.
                friendsBtnSrc.SetParent(_placeholder.transform.parent, false);
                friendsBtnSrc.SetAsFirstSibling();
                GameObject.DestroyImmediate(_placeholder);
                _placeholder = null;
                // Returns the friends window to the index saved in Show.
                friendsWinDesktop.SetSiblingIndex(_friendsWinDesktopIndex);
            }
        }
    }


    [HarmonyPatch(typeof(SequenceMatchIntro))]
    public class SequenceMatchIntroPatch
    {

        [HarmonyPostfix]
        [HarmonyPatch("Execute")]
        public static void Postfix_Execute(MatchLogAnimationData matchLogData, BoardState boardState)
        {
            // Skips the whole update when the intro carries no player list.
            if (matchLogData.ActionData.MatchIntroPlayers != null)
            {
                foreach (var playerDescription in matchLogData.ActionData.MatchIntroPlayers)
                {
                    PlayerControllerType pcType = GameNetworkManager.Instance.GetPlayerControllerType(playerDescription.PlayerInstanceId);
                    // A player whose controller type is None uses MyInfoPanel, and any other type
                    // uses UrInfoPanel.
                    var infoPanel = pcType == PlayerControllerType.None ? boardState.MatchUI.MatchIntroWin.MyInfoPanel : boardState.MatchUI.MatchIntroWin.UrInfoPanel;

                    if (infoPanel.TitleBanner.gameObject.activeSelf)
                    {
                        // InventoryTypes and InventoryValues are read as parallel lists: the value
                        // at the index of "title" is that player's title name.
                        var titleIndex = playerDescription.InventoryTypes.IndexOf("title");

                        if (titleIndex >= 0)
                        {
                            var title = playerDescription.InventoryValues[titleIndex];
                            Plugin.Logger.LogInfo($"Found active title banner for player {playerDescription.PlayerInstanceId}, checking for reborn keeper title...");

                            // The title is matched against the config by ResourceId.UniqueName,
                            // and any title found there, whatever its name, gets the banner update
                            // for its rarity.
                            var titleData = GameManager.Instance.Config.Titles.Find(x => x.ResourceId.UniqueName == title);
                            if (titleData != null)
                            {
                                Plugin.Logger.LogInfo($"Applying custom color to Reborn Keeper title for player {playerDescription.PlayerInstanceId}");
                                Utils.BannerTitleUtility.UpdateBannerTitle(infoPanel.TitleBanner, titleData.Rarity);
                            }
                        }
                    }
                }
            }
        }
    }
}
