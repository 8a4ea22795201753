/*
 * Exercises the plug-in's HTTP handling from request to screen. Each test resets the scene and
 * serves files through Host.Serve, which points HTTPManager at a local server that records each
 * request's host, path and headers. Engine.Step then runs the pending work. The tests check which
 * addresses were asked for and what reached the services or the news widget.
 */
using System.Linq;
using BestHTTP;
using SimpleJSON;
using SparkleServices;
using SPTESL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SolleVel.Tests;

public class HttpTests
{
    /// <summary>
    /// Parts are found by path under the widget's transform. A wrong path makes Find return null,
    /// so the test fails with a NullReferenceException rather than an assertion.
    /// </summary>
    private static string Text(MenuNewsWidget root, string path) => root.transform.Find(path).GetComponent<TextMeshProUGUI>().text;

    private static bool Shown(MenuNewsWidget root, string path) => root.transform.Find(path).gameObject.activeSelf;

    private static void Click(MenuNewsWidget root, string path) => root.transform.Find(path).GetComponent<Button>().onClick.Invoke();

    [Fact]
    public void ConfigFetchAsksLocalhost3000FirstAndHandsOnTheConfigsEndpoints()
    {
        Host.NewScene();
        using var server = Host.Serve(("config.json", """{"API":"https://api.example","CarHerder":"https://herder.example"}"""));

        // ServicesManager.Instance is touched before the step, so the config requests seen by the
        // server are issued within that single Engine.Step.
        var services = ServicesManager.Instance;
        Engine.Step();

        var first = server.Requests.First();
        Assert.Equal(("localhost:3000", "/config.json"), (first.Host, first.Path));
        Assert.Equal("https://api.example", services.Endpoints.Get(Endpoints.EndpointType.API));
        Assert.Equal("https://herder.example", services.Endpoints.Get(Endpoints.EndpointType.CarHerder));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void ConfigFetchAsksGameConfigAddressWhenLocalFails()
    {
        Host.NewScene();
        using var server = Host.Serve();

        var services = ServicesManager.Instance;
        Engine.Step();

        // With no files served, the localhost:3000 request fails and the same /config.json is
        // asked of game-config.example. That fails too, so the services never report ready.
        Assert.Equal(new[] { "localhost:3000", "game-config.example" }, server.Requests.Select(r => r.Host));
        Assert.All(server.Requests, r => Assert.Equal("/config.json", r.Path));
        Assert.False(services.IsReady());
    }

    [Fact]
    public void NewsWidgetFillsItemsFromTheNewsJsonAndOpensAnItemsAddress()
    {
        Host.NewScene();
        Application.OpenedURLs.Clear();
        // The items are not in date order (March, December, January). The checks below show the
        // widget keeps list order: the first item becomes the primary one and the next two fill
        // SecondaryNewsItem0 and SecondaryNewsItem1.
        using var server = Host.Serve(("news.json", """
            {"items":[
              {"title":"Season 2","content":"Decks &amp; more &lt;3","createdAt":"2024-03-05T12:00:00","url":"https://news.example/season-2"},
              {"title":"Patch 1.1","content":"Fixes","createdAt":"2024-12-24T12:00:00","url":"https://news.example/patch-1-1"},
              {"title":"Welcome","content":"Hello","createdAt":"2024-01-31T12:00:00","url":"https://news.example/welcome"}]}
            """));
        LocalizationManager.Instance.SetLanguage("en");
        Engine.Step();

        var widget = MenuNewsWidget.Open();
        Engine.Step();

        var request = server.Requests.First();
        Assert.Equal(("news.example", "/news.json"), (request.Host, request.Path));
        Assert.Equal("Season 2", Text(widget, "PrimaryNewsItem/Title"));
        // The HTML entities &amp; and &lt; in the content are decoded to & and < before display.
        Assert.Equal("Decks & more <3", Text(widget, "PrimaryNewsItem/Description"));
        // createdAt 2024-03-05 gives Month "March" in English and Day "5", with no leading zero.
        Assert.Equal("March", Text(widget, "PrimaryNewsItem/Month"));
        Assert.Equal("5", Text(widget, "PrimaryNewsItem/Day"));
        Assert.Equal(("Patch 1.1", "December", "24"), (Text(widget, "SecondaryNewsItem0/Title"), Text(widget, "SecondaryNewsItem0/Month"), Text(widget, "SecondaryNewsItem0/Day")));
        Assert.Equal(("Welcome", "January", "31"), (Text(widget, "SecondaryNewsItem1/Title"), Text(widget, "SecondaryNewsItem1/Month"), Text(widget, "SecondaryNewsItem1/Day")));
        Assert.True(Shown(widget, "PrimaryNewsItem") && Shown(widget, "SecondaryNewsItem0") && Shown(widget, "SecondaryNewsItem1"));
        Assert.False(Shown(widget, "LoadingUi") || Shown(widget, "UnavailableUi"));

        Click(widget, "PrimaryNewsItem");
        Click(widget, "SecondaryNewsItem1");
        Assert.Equal(new[] { "https://news.example/season-2", "https://news.example/welcome" }, Application.OpenedURLs);

        // With DemoMode on, clicking an item opens nothing, so the list keeps only the two URLs
        // opened above.
        SettingsManager.Instance.DemoMode = true;
        Click(widget, "SecondaryNewsItem0");
        Assert.Equal(2, Application.OpenedURLs.Count);
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void NewsWidgetShowsUnavailableWithoutNews()
    {
        Host.NewScene();
        using var server = Host.Serve();

        var widget = MenuNewsWidget.Open();
        Engine.Step();

        // Two requests for /news.json reach the server before the widget shows UnavailableUi.
        // Neither the loading view nor any item stays visible.
        Assert.Equal(2, server.Requests.Count(r => r.Path == "/news.json"));
        Assert.True(Shown(widget, "UnavailableUi"));
        Assert.False(Shown(widget, "LoadingUi") || Shown(widget, "PrimaryNewsItem") || Shown(widget, "SecondaryNewsItem0"));
        Assert.Empty(Engine.Exceptions);
    }

    [Fact]
    public void RequestCarriesVersionAndTokenWithCachingNotDisabled()
    {
        Host.NewScene();
        using var server = Host.Serve(("data.json", """{"answer":42}"""));
        ServicesManager.Instance.AuthData.token = "secret";
        JSONNode answer = null;

        // Caching is turned off only around the call and restored in finally, so the global flag
        // does not carry into later tests.
        HTTPManager.IsCachingDisabled = true;
        try
        {
            SolleVel.Utils.HTTPRequest.Get("https://api.example/data.json", json => answer = json);
        }
        finally
        {
            HTTPManager.IsCachingDisabled = false;
        }

        // No Engine.Step runs, yet exactly one request was recorded and the callback already holds
        // the parsed JSON when Get returns.
        var request = Assert.Single(server.Requests);
        Assert.Equal(("api.example", "/data.json"), (request.Host, request.Path));
        // The version header is the plug-in version with "-alpha" appended, and the AuthData token
        // goes out as "Bearer secret". No Cache-Control header is added, even with caching
        // disabled.
        Assert.Equal($"{PluginInfo.PLUGIN_VERSION}-alpha", request.Headers["X-SolleVel-Version"]);
        Assert.Equal("Bearer secret", request.Headers["Authorization"]);
        Assert.False(request.Headers.ContainsKey("Cache-Control"));
        Assert.Equal(42, answer["answer"].AsInt);
    }
}
