// Stand-in for the game's own classes (SPTESL and the global ones they sit beside) that the plug-in patches or
// calls: configuration and titles, localization, credits, match flow, player panels, news, menus and popups.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using CcgRpc;
using Pixelplacement;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace CcgRpc
{
    public class HistoryPlayerDescription
    {
        public int PlayerInstanceId;
        public List<string> InventoryTypes = new();
        public List<string> InventoryValues = new();
    }
}

namespace SPTESL
{
    public enum CardRarity { Common, Rare, Epic, Legendary }
    public enum MatchMode { Ranked, Casual, AI, FriendlyMatch }
    public enum AIDifficulty { None, Novice, Adept, Expert }
    public enum PlayerControllerType { None, Remote, AI }

    public class ResourceId
    {
        public string UniqueName;
    }

    public class TitleData
    {
        public ResourceId ResourceId;
        public CardRarity Rarity;
        public string Title;
    }

    public class GameConfiguration : MonoBehaviour
    {
        public bool initialized;
        public List<TitleData> Titles = new();

        // Loads the game's configuration on a later frame; null stands for a configuration that failed to load.
        public IEnumerator LoadGameConfigurationAtRuntime(List<TitleData> titles)
        {
            yield return null;
            if (titles == null) yield break;
            Titles.AddRange(titles);
            initialized = true;
        }
    }

    public class GameManager : Singleton<GameManager>
    {
        public GameConfiguration Config => GetComponent<GameConfiguration>() ?? gameObject.AddComponent<GameConfiguration>();
    }

    public class GameNetworkManager : Singleton<GameNetworkManager>
    {
        public string MatchId { get; set; }
        public int LocalPlayerInstanceId { get; set; }

        public PlayerControllerType GetPlayerControllerType(int playerInstanceId) =>
            playerInstanceId == LocalPlayerInstanceId ? PlayerControllerType.None : PlayerControllerType.Remote;
    }

    public class SettingsManager : Singleton<SettingsManager>
    {
        public bool DemoMode { get; set; }
    }

    public static class AudioPlaybackManager
    {
        // No audio device here: the sound is not played.
        public static void PlayFxSfxAudio(string audioId, uint delayMs, GameObject source) { }
    }

    public static class LocalizationKeys
    {
        public const string Common_Dialog_Ok = "common.dialog.ok";
    }

    public class LocalizeTextMeshProUGUI : MonoBehaviour
    {
        private string _key;

        public void SetKey(string key)
        {
            _key = key;
            Refresh();
        }

        public void SetLocalizedText(string text)
        {
            _key = null;
            GetComponent<TextMeshProUGUI>().text = text;
        }

        internal void Refresh()
        {
            if (_key != null) GetComponent<TextMeshProUGUI>().text = LocalizationManager.Instance.GetText(_key);
        }
    }

    public class TooltipTrigger : MonoBehaviour
    {
        public List<string> Messages { get; private set; } = new();

        public void SetLocalizedMessages(List<string> messages) => Messages = messages;
    }

    public class Popup
    {
        public string Title { get; private set; }
        public string Text { get; private set; }
        public bool IsShown { get; private set; }

        public void Show(string title, Action onTitle, string text, Action onConfirm, string buttonText, Action onButton)
        {
            Title = title;
            Text = text;
            IsShown = true;
        }
    }

    public class WinManager : Singleton<WinManager>
    {
        public Popup Popup { get; } = new();
    }

    public class UIResourceManager : Singleton<UIResourceManager>
    {
        private Sprite[] _titleBanners;

        private void Awake()
        {
            _titleBanners = Enum.GetNames(typeof(CardRarity)).Select(rarity =>
            {
                var sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
                sprite.name = "title-banner-" + rarity.ToLowerInvariant();
                return sprite;
            }).ToArray();
        }

        public Sprite GetTitleBannerSprite(CardRarity titleRarity) => _titleBanners[(int)titleRarity];
    }

    public class CreditsWin
    {
        public enum CreditType { SectionTitle, Role, Person }

        public class LineDisplayData
        {
            public CreditType Type;
            public string Text;

            public LineDisplayData(CreditType type, string text)
            {
                Type = type;
                Text = text;
            }
        }
    }

    public static class CreditsLoader
    {
        public static void LoadCreditsForDisplay(List<CreditsWin.LineDisplayData> outCreditsDisplayData)
        {
            outCreditsDisplayData.Add(new(CreditsWin.CreditType.SectionTitle, "Sparkle Studio"));
            outCreditsDisplayData.Add(new(CreditsWin.CreditType.Role, "Game Design"));
            outCreditsDisplayData.Add(new(CreditsWin.CreditType.Person, "The Sparkle Team"));
        }
    }

    public class EndGameState : MonoBehaviour
    {
        // The end-of-match screen; its results are not rebuilt here.
        public void OnEnable() { }
    }

    public static class DeckEditorState
    {
        public static int PendingEditDeckId { get; private set; }

        public static void SetPendingEditDeckId(int deckId) => PendingEditDeckId = deckId;
    }

    public class StateMachine : MonoBehaviour
    {
        public GameObject currentState { get; private set; }

        // Activates the state child of that name and deactivates the others.
        public void ChangeState(string state, string parameter)
        {
            foreach (Transform child in transform) child.gameObject.SetActive(child.name == state);
            currentState = transform.Find(state)?.gameObject;
        }
    }

    public class MenuOnboardingProgress : Singleton<MenuOnboardingProgress>
    {
        private StateMachine _stateMachine;

        public StateMachine MenuStateMachine
        {
            get
            {
                if (_stateMachine == null)
                {
                    _stateMachine = Prefab.Node(transform, "MenuStateMachine", typeof(StateMachine)).GetComponent<StateMachine>();
                    foreach (var state in new[] { "MainMenuState", "DeckEditorState" }) Prefab.Node(_stateMachine.transform, state);
                    _stateMachine.ChangeState("MainMenuState", "");
                }
                return _stateMachine;
            }
        }
    }

    public class MatchPlayerData
    {
        public string Title;
    }

    public class PlayerInfoPanel : MonoBehaviour
    {
        private Image[] _titleBanners;
        private MatchPlayerData _matchPlayerData;

        public void SetData(MatchPlayerData data)
        {
            _matchPlayerData = data;
            UpdateUi();
        }

        // Shows the banner of the title's rarity.
        public void UpdateUi()
        {
            var title = GameManager.Instance.Config.Titles.Find(t => t.ResourceId.UniqueName == _matchPlayerData.Title);
            for (var i = 0; i < _titleBanners.Length; i++) _titleBanners[i].gameObject.SetActive(title != null && (int)title.Rarity == i);
        }

        public static PlayerInfoPanel Create(Transform parent)
        {
            var root = Prefab.Inactive(parent, "PlayerInfoPanel");
            var panel = root.AddComponent<PlayerInfoPanel>();
            panel._titleBanners = Enum.GetNames(typeof(CardRarity)).Select(r => Prefab.Add<Image>(root.transform, "TitleBanner_" + r)).ToArray();
            root.SetActive(true);
            return panel;
        }
    }

    public class PlayerProfileTitleItem : MonoBehaviour
    {
        private TitleData _titleData;

        public Image BackgroundImage { get; private set; }

        public void UpdateUi()
        {
            BackgroundImage.overrideSprite = UIResourceManager.Instance.GetTitleBannerSprite(_titleData.Rarity);
        }

        public static PlayerProfileTitleItem Create(Transform parent, TitleData title)
        {
            var item = Prefab.Add<PlayerProfileTitleItem>(parent, "PlayerProfileTitleItem");
            item.BackgroundImage = Prefab.Add<Image>(item.transform, "Background");
            item._titleData = title;
            item.UpdateUi();
            return item;
        }
    }

    public class PlayerProfileTitles : MonoBehaviour
    {
        private readonly List<GameObject> _rarityFilters = new();

        // Keeps the rarity filters that are shown.
        public void Awake()
        {
            foreach (Transform filter in transform.Find("Layout_Filters/Widget_Filters_Rarity"))
                if (filter.gameObject.activeSelf) _rarityFilters.Add(filter.gameObject);
        }

        public IReadOnlyList<GameObject> RarityFilters => _rarityFilters;

        public static PlayerProfileTitles Open()
        {
            var root = Prefab.Inactive(Prefab.Canvas, "PlayerProfileTitles");
            var filters = Prefab.Node(Prefab.Node(root.transform, "Layout_Filters").transform, "Widget_Filters_Rarity").transform;
            foreach (var rarity in new[] { "Common", "Rare", "Epic" }) Prefab.Add<Toggle>(filters, "Item_Filter_" + rarity);
            Prefab.Add<Toggle>(filters, "KEEP_HIDDEN_Item_Filter_Legendary").gameObject.SetActive(false);
            var titles = root.AddComponent<PlayerProfileTitles>();
            root.SetActive(true);
            return titles;
        }
    }

    public class MatchIntroInfoPanel
    {
        public Image TitleBanner;
    }

    public class MatchIntroWin
    {
        public MatchIntroInfoPanel MyInfoPanel;
        public MatchIntroInfoPanel UrInfoPanel;
    }

    public class MatchUI
    {
        public MatchIntroWin MatchIntroWin;
    }

    public class BoardState
    {
        public MatchUI MatchUI;
    }

    public class MatchIntroActionData
    {
        public List<HistoryPlayerDescription> MatchIntroPlayers;
    }

    public class MatchLogAnimationData
    {
        public MatchIntroActionData ActionData;
    }

    public class SequenceMatchIntro
    {
        // Shows each player's title banner on its panel when the player has a title.
        public void Execute(MatchLogAnimationData matchLogData, BoardState boardState)
        {
            var intro = boardState.MatchUI.MatchIntroWin;
            foreach (var player in matchLogData.ActionData.MatchIntroPlayers ?? new())
            {
                var panel = GameNetworkManager.Instance.GetPlayerControllerType(player.PlayerInstanceId) == PlayerControllerType.None ? intro.MyInfoPanel : intro.UrInfoPanel;
                panel.TitleBanner.gameObject.SetActive(player.InventoryTypes.Contains("title"));
            }
        }
    }

    public class CardHangersController
    {
        public class HangerDisplayData { }
    }

    public class CardHangers : MonoBehaviour
    {
        public enum DisplayMode { Default }

        public void UpdatePositionAndShow(RectTransform target, CanvasScaler canvasScaler, Camera camera, float offset) => gameObject.SetActive(true);
    }

    public class CardHangerItem : MonoBehaviour
    {
        public void Show(CardHangersController.HangerDisplayData displayData, CardHangers.DisplayMode displayMode) => gameObject.SetActive(true);
    }
}
