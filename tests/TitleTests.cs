/*
 * Tests the plug-in's title additions. These are a custom title appended to the game
 * configuration, translation files applied after a language loads, and legendary titles drawn with
 * the common banner tinted gold. The gold banner is checked in profile items, info panels and the
 * match intro. The helpers build TitleData keyed "titles." plus the unique name, and run the
 * configuration coroutine for one engine step.
 */
using System.Collections.Generic;
using System.IO;
using SPTESL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SolleVel.Tests;

public class TitleTests
{
    /// <summary>
    /// The tint expected on legendary banners: red 1, green 0.75, blue 0, fully opaque.
    /// </summary>
    private static readonly Color Gold = new(1f, 0.75f, 0f, 1f);

    private static TitleData Title(string name, CardRarity rarity) =>
        new() { ResourceId = new ResourceId { UniqueName = name }, Rarity = rarity, Title = "titles." + name };

    /// <summary>
    /// The coroutine runs on the config object itself, and the result is read from config.Titles
    /// after one step rather than from the list passed in.
    /// </summary>
    private static List<TitleData> LoadConfiguration(List<TitleData> titles)
    {
        var config = GameManager.Instance.Config;
        config.StartCoroutine(config.LoadGameConfigurationAtRuntime(titles));
        Engine.Step();
        return config.Titles;
    }

    [Fact]
    public void CustomTitlesJoinTheGameTitlesOnceConfigured()
    {
        Host.NewScene();
        var titles = LoadConfiguration(new() { Title("Novice", CardRarity.Common) });
        // RebornKeeper is appended after the supplied titles as a Legendary title keyed
        // titles.RebornKeeper.
        Assert.Equal(new[] { "Novice", "RebornKeeper" }, titles.ConvertAll(t => t.ResourceId.UniqueName));
        Assert.Equal(CardRarity.Legendary, titles[1].Rarity);
        Assert.Equal("titles.RebornKeeper", titles[1].Title);

        // A fresh scene gives the null case a clean configuration. With null input no title is
        // added and nothing throws.
        Host.NewScene();
        Assert.Empty(LoadConfiguration(null));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void TranslationFilesFixStringsAfterTheLanguageLoads()
    {
        Host.NewScene();
        var localization = LocalizationManager.Instance;
        var label = new GameObject("Label", typeof(RectTransform), typeof(TextMeshProUGUI), typeof(LocalizeTextMeshProUGUI));
        label.GetComponent<LocalizeTextMeshProUGUI>().SetKey("titles.RebornKeeper");
        // Each load must report IsLoading right after SetLanguage. Two engine steps finish it, and
        // then the label's text is read.
        string Load(string code)
        {
            localization.SetLanguage(code);
            Assert.True(localization.IsLoading());
            Engine.Step(2);
            return label.GetComponent<TextMeshProUGUI>().text;
        }

        Assert.Equal("Reborn Keeper", Load("en"));

        // A pl.json in the plug-in's translations folder overrides single keys for Polish. It is
        // deleted in finally so it cannot affect later loads or runs.
        var file = Path.Combine(Plugin.GetDataPath(), "translations", "pl.json");
        File.WriteAllText(file, "{ \"months.January\": \"Stycznia\" }");
        try
        {
            Load("pl");
            Assert.Equal("Stycznia", localization.GetText("months.January"));
        }
        finally
        {
            File.Delete(file);
        }

        // Without the file, Polish has no text for titles.RebornKeeper, so the label shows the raw
        // key and months.January reverts to "Styczeń".
        Assert.Equal("titles.RebornKeeper", Load("pl"));
        Assert.Equal("Styczeń", localization.GetText("months.January"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void LegendaryTitlesShowGoldCommonBanners()
    {
        Host.NewScene();
        // Keeper is configured as Legendary and Novice as Common; the panel and match intro below
        // look titles up by name.
        GameManager.Instance.Config.Titles.AddRange(new[] { Title("Keeper", CardRarity.Legendary), Title("Novice", CardRarity.Common) });
        var parent = new GameObject("Canvas", typeof(RectTransform)).transform;

        var legendary = PlayerProfileTitleItem.Create(parent, Title("Keeper", CardRarity.Legendary)).BackgroundImage;
        // For non-legendary titles the item's own rarity decides the look, so Novice passed as
        // Rare gets the rare banner in white. The legendary Keeper gets the common banner in Gold.
        var common = PlayerProfileTitleItem.Create(parent, Title("Novice", CardRarity.Rare)).BackgroundImage;
        Assert.Equal("title-banner-common", legendary.overrideSprite.name);
        Assert.Equal(Gold, legendary.color);
        Assert.Equal("title-banner-rare", common.overrideSprite.name);
        Assert.Equal(Color.white, common.color);

        var panel = PlayerInfoPanel.Create(parent);
        // Only the title name reaches the panel, yet the legendary banner stays hidden and the
        // common one shows in Gold, matching the Legendary entry configured above.
        panel.SetData(new MatchPlayerData { Title = "Keeper" });
        Assert.False(panel.transform.Find("TitleBanner_Legendary").gameObject.activeSelf);
        var banner = panel.transform.Find("TitleBanner_Common").GetComponent<Image>();
        Assert.True(banner.gameObject.activeSelf);
        Assert.Equal(Gold, banner.color);

        // The local player is instance 1, so MyInfoPanel is player 1's. The loop gives Keeper
        // first to the local player, then to the opponent.
        GameNetworkManager.Instance.LocalPlayerInstanceId = 1;
        foreach (var holder in new[] { 1, 2 })
        {
            Image Banner() => new GameObject("TitleBanner", typeof(RectTransform), typeof(Image)).GetComponent<Image>();
            var intro = new MatchIntroWin { MyInfoPanel = new() { TitleBanner = Banner() }, UrInfoPanel = new() { TitleBanner = Banner() } };
            var local = Player(1, holder == 1 ? "Keeper" : "Novice");
            var opponent = Player(2, holder == 2 ? "Keeper" : "Novice");
            new SequenceMatchIntro().Execute(
                new MatchLogAnimationData { ActionData = new() { MatchIntroPlayers = new() { local, opponent } } },
                new BoardState { MatchUI = new() { MatchIntroWin = intro } });
            // The Keeper holder's panel gets Gold and the common sprite. The other panel stays
            // white with no override sprite.
            var (gold, plain) = holder == 1 ? (intro.MyInfoPanel, intro.UrInfoPanel) : (intro.UrInfoPanel, intro.MyInfoPanel);
            Assert.Equal(Gold, gold.TitleBanner.color);
            Assert.Equal("title-banner-common", gold.TitleBanner.overrideSprite.name);
            Assert.Equal(Color.white, plain.TitleBanner.color);
            Assert.Null(plain.TitleBanner.overrideSprite);
        }

        var titles = PlayerProfileTitles.Open();
        // Once the window opens, the legendary rarity filter is active and listed in
        // RarityFilters.
        var filter = titles.transform.Find("Layout_Filters/Widget_Filters_Rarity/KEEP_HIDDEN_Item_Filter_Legendary").gameObject;
        Assert.True(filter.activeSelf);
        Assert.Contains(filter, titles.RarityFilters);
        Assert.Empty(Engine.Exceptions);
    }

    /// <summary>
    /// The inventory pairs the type "title" with the given name at the same index.
    /// </summary>
    private static CcgRpc.HistoryPlayerDescription Player(int id, string title) =>
        new() { PlayerInstanceId = id, InventoryTypes = { "title" }, InventoryValues = { title } };
}
