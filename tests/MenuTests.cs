/*
 * Covers menu-side behaviour: credit ordering, reward notices at match end, store image loading,
 * and moving the friends button while a match is sought. Each test starts from Host.NewScene and
 * drives game objects directly. It steps the engine only where coroutines or queued deliveries
 * must run.
 */
using System.Collections.Generic;
using System.Linq;
using SparkleServices;
using SPTESL;
using UnityEngine;
using Xunit;

namespace SolleVel.Tests;

public class MenuTests
{
    [Fact]
    public void ObbeRexTeamHeadsTheCredits()
    {
        Host.NewScene();
        var lines = new List<CreditsWin.LineDisplayData>();

        // The plug-in's own section comes first. It is a section title at index 0, a role at index
        // 1 and a person at index 9, and the next section starts at index 10.
        CreditsLoader.LoadCreditsForDisplay(lines);

        Assert.Equal((CreditsWin.CreditType.SectionTitle, "ObbeRex Team"), (lines[0].Type, lines[0].Text));
        Assert.Equal((CreditsWin.CreditType.Role, "Project Lead"), (lines[1].Type, lines[1].Text));
        Assert.Equal((CreditsWin.CreditType.Person, "Quendry_Falk"), (lines[9].Type, lines[9].Text));
        Assert.Equal("Sparkle Studio", lines[10].Text);
    }

    [Fact]
    public void MatchEndAndSoloArenaEndPushRewardsRefresh()
    {
        Host.NewScene();
        GameNetworkManager.Instance.MatchId = "m-42";

        // Together, adding EndGameState and running the solo arena end sequence yield two
        // deliveries after one step: matchrewards first, then rewards.
        new GameObject("EndGameState").AddComponent<EndGameState>();
        new GameObject("SoloArena").AddComponent<SoloArena>().SoloArenaEndSequence();
        Engine.Step();

        var delivered = PubSub.Instance.Delivered;
        Assert.Equal(new[] { "matchrewards", "rewards" }, delivered.Select(n => n.Key));
        // The match-rewards payload carries the match id set above with receivedRewards true, and
        // the plain rewards payload is an empty JSON object.
        var notice = JsonUtility.FromJson<SparkleServices.Rewards.MatchRewardsNotice>(delivered[0].Value);
        Assert.Equal(("m-42", true), (notice.matchId, notice.receivedRewards));
        Assert.Equal("{}", delivered[1].Value);
    }

    [Fact]
    public void StoreImagesLoadFromTheAssetCatalog()
    {
        Host.NewScene();
        var runner = new GameObject("Store").AddComponent<MonoBehaviour>();
        var loaded = new List<Sprite>();

        // Both loads are coroutines, so nothing arrives before stepping. After two steps only the
        // catalog path yields a sprite, named after that path, and the unknown URL adds nothing.
        runner.StartCoroutine(StoreImageUtils.LoadStoreImageCoroutine("AppBase/UI/Sprites/Store/store-bundle-starter", loaded.Add));
        runner.StartCoroutine(StoreImageUtils.LoadStoreImageCoroutine("https://store.example/unknown.png", loaded.Add));
        Assert.Empty(loaded);
        Engine.Step(2);

        Assert.Equal("AppBase/UI/Sprites/Store/store-bundle-starter", Assert.Single(loaded).name);
    }

    [Fact]
    public void FriendsButtonMovesIntoSeekingOverlayAndBack()
    {
        Host.NewScene();
        var seeking = MatchSeekingWin.Open();
        var menu = seeking.transform.parent;
        var buttons = menu.Find("MainMenuOverlay_Desktop/Layout_BottomLeftBtns");
        var friendsButton = (RectTransform)buttons.Find("Core_Btn_Friends");

        // Show moves the friends button into the seeking window's Overlay with zeroed anchors and
        // position, and leaves a FriendsBtnPlaceholder in its old slot. It also places
        // FriendsWinDesktop just after the seeking window among their siblings.
        seeking.Show();

        Assert.Equal(seeking.transform.Find("Overlay"), friendsButton.parent);
        Assert.Equal((Vector2.zero, Vector2.zero, Vector2.zero), (friendsButton.anchorMin, friendsButton.anchorMax, friendsButton.anchoredPosition));
        Assert.Equal("FriendsBtnPlaceholder", buttons.GetChild(0).name);
        Assert.Equal(seeking.transform.GetSiblingIndex() + 1, menu.Find("FriendsWinDesktop").GetSiblingIndex());

        // Cancelling puts the button back in the first slot and removes the placeholder.
        seeking.HandleOnCancelSearch();

        Assert.Equal(new[] { "Core_Btn_Friends", "Core_Btn_Settings" }, buttons.Cast<Transform>().Select(t => t.name));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void SeekingWithoutFriendsButtonLogsAndMovesNothing()
    {
        Host.NewScene();
        var seeking = MatchSeekingWin.Open();
        var menu = seeking.transform.parent;
        // DestroyImmediate is used because Object.Destroy only takes effect at the end of the
        // frame, and Find would still see the button during Show.
        Object.DestroyImmediate(menu.Find("MainMenuOverlay_Desktop/Layout_BottomLeftBtns/Core_Btn_Friends").gameObject);
        var friendsWindowIndex = menu.Find("FriendsWinDesktop").GetSiblingIndex();

        var log = Host.Capture(seeking.Show);

        Assert.Contains("[Error: SolleVel] Could not find MainMenuOverlay_Desktop/Layout_BottomLeftBtns/Core_Btn_Friends", log);
        Assert.Equal(friendsWindowIndex, menu.Find("FriendsWinDesktop").GetSiblingIndex());
        Assert.Empty(seeking.transform.Find("Overlay").Cast<Transform>());
    }
}
