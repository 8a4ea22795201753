/*
 * Extends each match-history row after MatchEntry.UpdateUi runs. It uses the match's position in
 * ServicesManager's MatchHistory as the index into StatsPatch.MatchEntryData, so both lists must
 * share order and length for each row to get its own data. With that data it adds a played-at
 * label, shifts the win/loss text right, restyles both deck icons and fills their tooltips with
 * names and win/loss stats. Player decks that still have an id also become buttons that open the
 * deck editor.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using HarmonyLib;
using SparkleServices;
using SPTESL;
using SolleVel.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolleVel.Patch.Stats
{
	/// <summary>
	/// Extra per-match data from the extended-data request. deckId -1 means no editable deck,
	/// whether it came from the server or from StatsPatch.RemoveDeckFromMatchEntryData. A null
	/// stats object is shown as deleted in the tooltip.
	/// </summary>
	public class MatchEntryExtended
	{
		public DateTime playedAt;
		public int deckId;
		public string deckName;
		public Inventory.DeckStats deckStats;
		public string opponentDeckName;
		public Inventory.DeckStats opponentDeckStats;
	}

	[HarmonyPatch(typeof(global::MatchEntry), "UpdateUi")]
	public class MatchEntryPatch
	{
		/// <summary>
		/// Width of the played-at label. With an extra 100, it is also how far the win/loss text is
		/// pushed right.
		/// </summary>
		private const float PlayedAtWidth = 250f;
		private const float PlayedAtStartOffset = 15f;
		
		/// <summary>
		/// Maps the match's aiDifficulty string to a localization key. Any value other than these
		/// three keys or None makes the indexer below throw KeyNotFoundException.
		/// </summary>
		private static readonly Dictionary<string, string> AiDifficultyLocalizationKeys = new Dictionary<string, string>
		{
			{ "Novice", "enum.hydra.enums.AIDifficulties.Easy" },
			{ "Adept", "enum.hydra.enums.AIDifficulties.Medium" },
			{ "Expert", "enum.hydra.enums.AIDifficulties.Hard" }
		};

		public static void Postfix(global::MatchEntry __instance, SparkleServices.Stats.MatchEntry match)
		{
			FieldInfo winLossTextField = typeof(global::MatchEntry).GetField(
				"_winLossText", BindingFlags.NonPublic | BindingFlags.Instance
			);
			
			LocalizeTextMeshProUGUI winLossText = (LocalizeTextMeshProUGUI)winLossTextField.GetValue(__instance);
			int index = ServicesManager.Instance.Stats.MatchHistory.IndexOf(match);
			
			// Catches the history and the extra data being out of step, for example while
			// StatsPatch's request has not returned and MatchEntryData still holds an older or
			// empty list.
			if (index < 0 || index >= StatsPatch.MatchEntryData.Count)
			{
				Plugin.Logger.LogError($"MatchEntryPatch: Invalid entry index {index} for MatchEntryData count {StatsPatch.MatchEntryData.Count}.");
				return;
			}
			
			MatchEntryExtended matchEntryData = StatsPatch.MatchEntryData[index];

			// The clone must be taken before the win/loss text moves, so that it starts from the
			// original offsets and not the shifted ones.
			CreatePlayedAtText(winLossText, matchEntryData);
			UpdateWinLossText(winLossText);

			UpdateDeckInfo(__instance, matchEntryData, match);
			UpdateOpponentDeckInfo(__instance, matchEntryData, match);
		}
		
		private static void CreatePlayedAtText(LocalizeTextMeshProUGUI winLossText, MatchEntryExtended matchEntryData)
		{
			var playedAtObject = UnityEngine.Object.Instantiate(
				winLossText.gameObject, winLossText.transform.parent
			);
			
			var playedAtLabel = playedAtObject.GetComponent<LocalizeTextMeshProUGUI>();
			var textMesh = playedAtLabel.GetComponent<TextMeshProUGUI>();
			
			var rect = playedAtLabel.GetComponent<RectTransform>();
			Vector2 left = rect.offsetMin;
			Vector2 right = rect.offsetMax;
			// The right edge moves by 265 and the left edge by 15, so the label starts 15 to the
			// right of the win/loss text and is 250 wider.
			right.x += PlayedAtWidth + PlayedAtStartOffset;
			left.x += PlayedAtStartOffset;
			rect.offsetMin = left;
			rect.offsetMax = right;
			
			textMesh.alignment =  TextAlignmentOptions.MidlineLeft;
			playedAtLabel.SetLocalizedText(FormatPlayedAt(matchEntryData.playedAt));
		}
		
		private static void UpdateWinLossText(LocalizeTextMeshProUGUI winLossText)
		{
			var rect = winLossText.GetComponent<RectTransform>();
			Vector2 left = rect.offsetMin;
			Vector2 right = rect.offsetMax;
			// Both edges move by 350, so the win/loss text slides right with its width unchanged
			// and clears the played-at label.
			right.x += PlayedAtWidth + 100;
			left.x += PlayedAtWidth + 100;
			rect.offsetMin = left;
			rect.offsetMax = right;
		}
		
		private static string FormatPlayedAt(DateTime playedAt)
		{
			// Polish uses a fixed day-month-year, 24-hour pattern. Other cultures use their own
			// short date and time pattern "g". new CultureInfo throws CultureNotFoundException for
			// an unknown culture name.
			if (LocalizationManager.Instance.CurrentCultureName == "pl-PL")
			{
				return playedAt.ToString("dd-MM-yyyy HH:mm");
			}
			else
			{
				var culture = new CultureInfo(LocalizationManager.Instance.CurrentCultureName);
				return playedAt.ToString("g", culture);
			}
		}
		
		
		private static void UpdateDeckInfo(global::MatchEntry __instance, MatchEntryExtended matchEntryExtData, SparkleServices.Stats.MatchEntry matchEntryData)
		{
			// Rows with neither a deck id nor a deck name are left as the game drew them.
			if (matchEntryExtData.deckId == -1 && string.IsNullOrEmpty(matchEntryExtData.deckName))
				return;
			
			FieldInfo userDeckImagesField = typeof(global::MatchEntry)
				.GetField("_userDeckImages", BindingFlags.NonPublic | BindingFlags.Instance);
			
			var userDeckImages = (List<Image>)userDeckImagesField.GetValue(__instance);
			
			// Icons are restyled in every mode. AI and friendly matches stop here, so they get no
			// tooltip text and no edit button on the player side.
			UpdateDeckImages(userDeckImages, __instance);
				
			if (matchEntryData.matchMode == MatchMode.AI.ToString() || matchEntryData.matchMode == MatchMode.FriendlyMatch.ToString())
				return;
			
			Image userDeckImage = userDeckImages[0];
			// The tooltip trigger and the click target sit on the first icon's grandparent.
			var parent = userDeckImage.transform.parent.parent;
			
			TooltipTrigger tooltip = parent.GetComponent<TooltipTrigger>();

			if (matchEntryExtData.deckId != -1)
			{
				var buttonRef = parent.gameObject.GetComponent<Button>();
				// An existing Button is reused, so a repeated UpdateUi does not add a second
				// listener. The listener reads deckId when clicked, not when it is added.
				if (buttonRef == null)
				{
					buttonRef = parent.gameObject.AddComponent<Button>();
					// Transition None keeps the added button from tinting the icon on hover or
					// press.
					buttonRef.transition = Selectable.Transition.None;

					buttonRef.onClick.AddListener(() =>
					{
						var menuStateMachine = Pixelplacement.Singleton<MenuOnboardingProgress>.Instance.MenuStateMachine;
						GameObject currentMainMenuState = menuStateMachine.currentState;
						
						if (currentMainMenuState == null)
						{
							Plugin.Logger.LogError("No main menu current state...");
							return;
						}
						
						// The id is handed to DeckEditorState before the state machine switches to
						// that state by name.
						DeckEditorState.SetPendingEditDeckId(matchEntryExtData.deckId);
						menuStateMachine.ChangeState(nameof(DeckEditorState), "");
					});
				}
			}
			
			if (tooltip == null)
			{
				Plugin.Logger.LogError("UpdateDeckInfo: TooltipTrigger not found in parents of userDeckImage.");
				return;
			}
			
			// deckName may be a localization key or a literal name. If no text is found for it, it
			// is shown as given.
			if (!LocalizationManager.Instance.TryGetText(matchEntryExtData.deckName, out string localized))
			{
				localized = matchEntryExtData.deckName;
			}
			
			string tooltipText = "<b>" + localized + "</b>";

			if (matchEntryExtData.deckStats != null)
			{
				tooltipText +=
					$"\n<size=16>{matchEntryExtData.deckStats.wins}/{matchEntryExtData.deckStats.losses} ({matchEntryExtData.deckStats.GetWinRate()}%)</size>";
			}
			else
			{
				// A null deckStats shows a red deleted marker in place of the wins/losses line.
				tooltipText += "\n<color=red><deleted></color>";
			}

			tooltip.SetLocalizedMessages(new () {tooltipText});
		}

		private static void UpdateOpponentDeckInfo(global::MatchEntry __instance, MatchEntryExtended matchEntryExtData, SparkleServices.Stats.MatchEntry matchEntryData)
		{
			// Without an opponent deck name there is nothing to show, so the opponent icons are
			// not restyled.
			if (string.IsNullOrEmpty(matchEntryExtData.opponentDeckName))
				return;
			
			FieldInfo opponentDeckImagesField = typeof(global::MatchEntry)
				.GetField("_opponentDeckImages", BindingFlags.NonPublic | BindingFlags.Instance);
			
			var opponentDeckImages = (List<Image>)opponentDeckImagesField.GetValue(__instance);
			
			UpdateDeckImages(opponentDeckImages, __instance);
			
			// Unlike the player side, AI matches continue here, so their tooltip can show the
			// difficulty.
			if (matchEntryData.matchMode == MatchMode.FriendlyMatch.ToString())
				return;
			
			Image opponentDeckImage = opponentDeckImages[0];
			var parent = opponentDeckImage.transform.parent.parent;
			
			TooltipTrigger tooltip = parent.GetComponent<TooltipTrigger>();
			
			if (tooltip == null)
			{
				Plugin.Logger.LogError("UpdateOpponentDeckInfo: TooltipTrigger not found in parents of opponentDeckImage.");
				return;
			}

			// For AI opponents, the tooltip shows only the localized difficulty and no deck stats.
			if (matchEntryData.aiDifficulty != nameof(AIDifficulty.None))
			{
				var localizedTitle = LocalizationManager.Instance.GetText(AiDifficultyLocalizationKeys[matchEntryData.aiDifficulty]);
				
				tooltip.SetLocalizedMessages(new () {localizedTitle});
				return;
			}
			
			if (!LocalizationManager.Instance.TryGetText(matchEntryExtData.opponentDeckName, out string localized))
			{
				localized = matchEntryExtData.opponentDeckName;
			}
			
			string tooltipText = "<b>" + localized + "</b>";

			if (matchEntryExtData.opponentDeckStats != null)
			{
				tooltipText +=
					$"\n<size=16>{matchEntryExtData.opponentDeckStats.wins}/{matchEntryExtData.opponentDeckStats.losses} ({matchEntryExtData.opponentDeckStats.GetWinRate()}%)</size>";
			}
			else
			{
				tooltipText += "\n<color=red><deleted></color>";
			}

			tooltip.SetLocalizedMessages(new () {tooltipText});
		}
		
		private static void UpdateDeckImages(List<Image> deckImages, global::MatchEntry __instance)
		{
			// Each icon gets a backdrop Image on its parent. The parent is enlarged with
			// IncreaseSize(4) and the icon is reduced with DecreaseSize(4.5), so the backdrop
			// frames it.
			foreach (Image image in deckImages)
			{
				Image staticCircleBtnImage = image.transform.parent.gameObject.AddComponent<Image>();
				staticCircleBtnImage.preserveAspect = true;

				var buttonRect = staticCircleBtnImage.GetComponent<RectTransform>();
				buttonRect.IncreaseSize(4f);

				var rect = image.GetComponent<RectTransform>();
				rect.DecreaseSize(4.5f);
				
				// The backdrop sprite loads asynchronously on the row's coroutine and is assigned
				// in the callback, so it stays blank until loading finishes.
				__instance.StartCoroutine(ImageUtilities.LoadSprite(
					"AppBase/UI/Sprites/Core/Buttons/static-circle-btn",
					sprite => { staticCircleBtnImage.sprite = sprite; }
				));
			}
		}
	}
}
