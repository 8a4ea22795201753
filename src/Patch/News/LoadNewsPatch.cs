/*
 * Replaces the main menu news loading with a fetch of a JSON feed over BestHTTP. The constructor
 * pulls the widget's private UI objects and flags by reflection and records the language.
 * updateNews then marks loading, hides every news slot and sends a GET request, retrying once on a
 * fallback address if the first attempt fails. When the response arrives, the first JSON item
 * fills the primary slot and the following items fill the secondary slots in order. The loading
 * indicator and in-progress flag are cleared whether reading succeeded or not, and each filled
 * slot's button opens the item's address unless demo mode is on.
 */
using System;
using System.Collections;
using System.Reflection;
using HtmlAgilityPack;
using SimpleJSON;
using SPTESL;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolleVel.Patch.News;

internal class LoadNewsPatch
{
    private MenuNewsWidget.PrimaryNewsItem primaryNewsItem;
    private MenuNewsWidget.SecondaryNewsItem[] secondaryNewsItems;
    private GameObject loadingUi;
    private GameObject unavailableUi;
    private FieldInfo loadInProgressField;
    private MenuNewsWidget menuNewsWidget;

    public LoadNewsPatch(MenuNewsWidget instance, string languageCode)
    {
        var loadingUiField = instance.GetType().GetField("_loadingUi", BindingFlags.NonPublic | BindingFlags.Instance);
        var unavailableUiField = instance.GetType().GetField("_unavailableUi", BindingFlags.NonPublic | BindingFlags.Instance);
        var primaryNewsItemField = instance.GetType().GetField("_primaryNewsItem", BindingFlags.NonPublic | BindingFlags.Instance);
        var secondaryNewsItemsField = instance.GetType().GetField("_secondaryNewsItems", BindingFlags.NonPublic | BindingFlags.Instance);
        var lastShownLanguageField = instance.GetType().GetField("_lastShownShownLanguage", BindingFlags.NonPublic | BindingFlags.Instance);
        // Records the requested language on the widget as soon as the patch is built, before any
        // news has loaded.
        lastShownLanguageField.SetValue(instance, languageCode);

        loadInProgressField = instance.GetType().GetField("_loadInProgress", BindingFlags.NonPublic | BindingFlags.Instance);
        loadingUi = (GameObject)loadingUiField.GetValue(instance);
        unavailableUi = (GameObject)unavailableUiField.GetValue(instance);
        primaryNewsItem = (MenuNewsWidget.PrimaryNewsItem)primaryNewsItemField.GetValue(instance);
        secondaryNewsItems = (MenuNewsWidget.SecondaryNewsItem[])secondaryNewsItemsField.GetValue(instance);
        menuNewsWidget = instance;

        Plugin.Logger.LogInfo($"Initializing MenuNewsWidgetMod with language: {languageCode}");
    }

    /// <summary>
    /// Yields once and ends, while the request completes later in its callback, so the widget's
    /// in-progress flag, not this enumerator, tells whether loading is still running.
    /// </summary>
    public IEnumerator updateNews()
    {
        loadInProgressField.SetValue(menuNewsWidget, true);
        loadingUi.SetActive(true);
        unavailableUi.SetActive(false);

        fetchNewsData(
            url: "https://news.example/news.json", 
            callback: (req, resp) => {
                Plugin.Logger.LogInfo($"Go a response: {resp?.IsSuccess}, code: {resp?.StatusCode}, message: {resp?.Message}");
                if (resp != null && resp.IsSuccess) {
                    try {
                        Plugin.Logger.LogInfo("Success: " + resp.DataAsText);
                        var json = JSON.Parse(resp.DataAsText);
                        Plugin.Logger.LogInfo($"SecondaryCount: {secondaryNewsItems.Length}, Data items Count: {json["items"].Count}");
                        var itemsCount = secondaryNewsItems.Length;
                        // Runs one more time than there are secondary slots: index 0 feeds the
                        // primary item, and index i from 1 feeds secondary slot i-1. With 3 slots
                        // and 2 feed items, i=0 and i=1 fill the primary and the first secondary,
                        // i=2 and i=3 are skipped, and the last two slots stay hidden.
                        for (var i = 0; i < itemsCount + 1; i++) {
                            if (i > (json["items"].Count - 1)) {
                                continue;
                            }
                            var item = json["items"][i];
                            Plugin.Logger.LogInfo($"News item: {item["title"]}");
                            // DateTime.Parse throws on an unreadable date, which lands in the
                            // catch below, and slots filled before that item stay visible.
                            var dateTime = DateTime.Parse(item["createdAt"]);

                            if (i == 0) {
                                updatePrimaryNewsItem(primaryNewsItem, item["title"], item["content"], dateTime, item["url"]);
                            }
                            else {
                                var newsItem = secondaryNewsItems[i - 1];
                                updateSecondaryNewsItem(newsItem, item["title"], dateTime, item["url"]);

                            }
                        }
                    } catch (Exception e) {
                        // Any read error shows the unavailable UI but still falls through to
                        // clearing the loading state.
                        Plugin.Logger.LogError($"Failed to read news: {e.Message}");
                        unavailableUi.SetActive(true);
                    }
                } else {
                    Plugin.Logger.LogError($"Failed to load news: {resp?.StatusCode} - {resp?.Message}");
                    unavailableUi.SetActive(true);
                }
                // Reached after both success and failure, so the loading indicator and flag are
                // cleared once the response is handled.
                loadingUi.SetActive(false);
                loadInProgressField.SetValue(menuNewsWidget, false);
            },
            fallbackUrl: "https://news.example/news.json");

        yield return null;
    }

    /// <summary>
    /// Hides the primary and all secondary slots before each request, so slots the response does
    /// not fill stay hidden.
    /// </summary>
    private void fetchNewsData(string url, BestHTTP.OnRequestFinishedDelegate callback, string fallbackUrl = null)
    {
        primaryNewsItem.Root.SetActive(false);
        for (var i = 0; i < secondaryNewsItems.Length; i++)
        {
            secondaryNewsItems[i].Root.SetActive(false);
        }

        Plugin.Logger.LogInfo($"Fetching news from: {url}");
        var request = new BestHTTP.HTTPRequest(new Uri(url), BestHTTP.HTTPMethods.Get, 
            (req, resp) =>
            {
                // On a failed or missing response with a non-empty fallback, the request is
                // repeated against the fallback with no fallback of its own. At most one retry
                // happens, and the caller's callback then receives the retry's result.
                if ((resp == null || !resp.IsSuccess) && !string.IsNullOrEmpty(fallbackUrl))
                {
                    Plugin.Logger.LogError($"Error fetching news from {url}");
                    Plugin.Logger.LogInfo($"Attempting to fetch from fallback URL: {fallbackUrl}");
                    fetchNewsData(fallbackUrl, callback);
                }
                else
                {
                    callback(req, resp);
                }
            }
        );

        request.AddHeader("Accept", "application/json");
        request.Send();
    }

    private void updatePrimaryNewsItem(MenuNewsWidget.PrimaryNewsItem item, string title, string description, DateTime dateTime, string url)
    {
        Plugin.Logger.LogInfo($"Primary news item: {title}");

        item.TitleText.text = title;
        // Only the description passes through HTML entity decoding, turning for example &amp; into
        // &, while titles are shown as received.
        item.DescriptionText.text = HtmlEntity.DeEntitize(description);
        // The month name is localized through a key from GetMonthLocKey, while the day is shown as
        // a plain number.
        item.MonthText.text = LocalizationManager.Instance.GetText(GetMonthLocKey(dateTime.Month));
        item.DayText.text = dateTime.Day.ToString();
        
        item.Root.SetActive(true);

        addUrlListener(item.Button, url);
        
        Plugin.Logger.LogInfo($"Primary news item: success");
    }

    private void updateSecondaryNewsItem(MenuNewsWidget.SecondaryNewsItem item, string title, DateTime dateTime, string url)
    {
        Plugin.Logger.LogInfo($"Secondary news item: {title}");

        item.TitleText.text = title;
        item.MonthText.text = LocalizationManager.Instance.GetText(GetMonthLocKey(dateTime.Month));
        item.DayText.text = dateTime.Day.ToString();

        item.Root.SetActive(true);
        addUrlListener(item.Button, url);

        Plugin.Logger.LogInfo($"Secondary news item: success");
    }

    private void addUrlListener(Button button, string url)
    {
        // Clearing first keeps a reload from stacking several URL handlers on the same button.
        button.onClick.RemoveAllListeners();
        button.onClick.AddListener(() =>
        {
            // In demo mode the click does nothing. Otherwise a UI sound plays and the item's URL
            // is opened.
            if (!SettingsManager.Instance.DemoMode)
            {
                AudioPlaybackManager.PlayFxSfxAudio("ui_button_1", 0u, null);
                Application.OpenURL(url);
            }
        });
    }

    /// <summary>
    /// Maps 1 to 12 to month localization keys. DateTime.Month is always in that range, so the
    /// empty-string default is not reached from the callers here.
    /// </summary>
    string GetMonthLocKey(int monthNumber) {
        return monthNumber switch {
            1 => "months.January",
            2 => "months.February",
            3 => "months.March",
            4 => "months.April",
            5 => "months.May",
            6 => "months.June",
            7 => "months.July",
            8 => "months.August",
            9 => "months.September",
            10 => "months.October",
            11 => "months.November",
            12 => "months.December",
            _ => string.Empty
        };
    }
}
