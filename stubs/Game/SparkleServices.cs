// Stand-in for the game's services client (SparkleServices): the start-up config fetch, the endpoints, the
// inventory and stats fetches, which call their OnResponse hooks with the server's answer, and PubSub.
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using BestHTTP;
using Pixelplacement;
using SparkleServices.HTTPUtils;
using UnityEngine;

namespace SparkleServices
{
    public enum ResultCode { Success, Error }

    public class ServicesResponse
    {
        public ResultCode resultCode;
    }

    public class AuthData
    {
        public string token;
    }

    public class Endpoints
    {
        public enum EndpointType { API, CarHerder }

        private readonly Dictionary<EndpointType, string> _urls;

        public Endpoints(Dictionary<EndpointType, string> urls) { _urls = urls; }

        public string Get(EndpointType type) => _urls[type];
    }

    public abstract class BaseServicesFetch<T> where T : ServicesResponse, new()
    {
        internal static readonly JsonSerializerOptions Options = new() { IncludeFields = true, Converters = { new JsonStringEnumConverter() } };

        public ResultCode GetResponseStatus(T response) => response.resultCode;

        // Asks the API endpoint for a path and hands the answer (or an error response) on.
        protected void Fetch(string path, Action<T> onResponse)
        {
            var url = ServicesManager.Instance.Endpoints.Get(Endpoints.EndpointType.API) + path;
            var request = new HTTPRequest(new Uri(url), HTTPMethods.Get, (req, resp) =>
                onResponse(resp is { IsSuccess: true } ? JsonSerializer.Deserialize<T>(resp.DataAsText, Options) : new T { resultCode = ResultCode.Error }));
            request.AddHeader("Authorization", "Bearer " + ServicesManager.Instance.AuthData.token);
            request.Send();
        }
    }

    public static class FetchConfig
    {
        // Fetches the config (the local address first when asked, the other on failure) and hands its endpoints on.
        public static void StartProcess(string localConfigUrl, string configUrl, bool attemptLocalConnect, Action<Endpoints> callback)
        {
            void Request(string url, Action onFailure) =>
                new HTTPRequest(new Uri(url), HTTPMethods.Get, (req, resp) =>
                {
                    if (resp is not { IsSuccess: true })
                    {
                        onFailure();
                        return;
                    }
                    var urls = JsonSerializer.Deserialize<Dictionary<string, string>>(resp.DataAsText);
                    callback(new Endpoints(new Dictionary<Endpoints.EndpointType, string>
                    {
                        [Endpoints.EndpointType.API] = urls["API"],
                        [Endpoints.EndpointType.CarHerder] = urls["CarHerder"]
                    }));
                }).Send();

            void Remote() => Request(configUrl, () => Debug.Log("FetchConfig: no config could be fetched"));

            if (attemptLocalConnect) Request(localConfigUrl, Remote);
            else Remote();
        }
    }

    public class ServicesManager : Singleton<ServicesManager>
    {
        public Inventory Inventory { get; } = new();
        public Stats Stats { get; } = new();
        public Endpoints Endpoints { get; private set; }
        public AuthData AuthData { get; } = new();

        public bool IsReady() => Endpoints != null;

        // The game's start-up: the config is fetched first, and its endpoints are kept.
        private void Start()
        {
            FetchConfig.StartProcess("http://localhost:8080/config.json", "https://config.sparkle.example/config.json", false, endpoints => Endpoints = endpoints);
        }
    }

    public class Inventory : BaseServicesFetch<InventoryListResponse>
    {
        public class Deck
        {
            public long id;
            public string DisplayName;
        }

        // The stand-in's deck code: a word of 24 or more base64 characters.
        private static readonly Regex deckCode = new("^[A-Za-z0-9+/]{24,}={0,2}$");

        private long _nextDeckId = 1000;

        public List<Deck> Decks { get; private set; } = new();

        public void FetchInventory() => Fetch("/fetchInventory", OnResponse);

        public void OnResponse(InventoryListResponse response)
        {
            if (GetResponseStatus(response) == ResultCode.Success) Decks = response.decks;
        }

        public void CreateDeck(string displayName, Action<bool, long> callback)
        {
            var deck = new Deck { id = _nextDeckId++, DisplayName = displayName };
            Decks.Add(deck);
            callback?.Invoke(true, deck.id);
        }

        public void SaveDeck(Deck deck, Action<bool> callback) => callback?.Invoke(Decks.Contains(deck));

        public void DeleteDeck(Deck deck, Action<bool> callback) => callback?.Invoke(Decks.Remove(deck));

        public bool CheckForDeckInString(string value) => value != null && deckCode.IsMatch(value);
    }

    public class Stats : BaseServicesFetch<Stats.FetchStatsResponse>
    {
        public class FetchStatsResponse : ServicesResponse
        {
            public List<MatchEntry> matchHistory = new();
        }

        public class MatchEntry
        {
            public string matchMode;
            public string aiDifficulty;
            public string result;
        }

        public List<MatchEntry> MatchHistory { get; private set; } = new();

        public void FetchStats(Action completed) => Fetch("/fetchStats", response => OnResponse(response, completed));

        public void OnResponse(FetchStatsResponse response, Action completed)
        {
            if (GetResponseStatus(response) == ResultCode.Success) MatchHistory = response.matchHistory;
            completed?.Invoke();
        }
    }

    /// <summary>Push notifications: the game's PubSub keeps what is pushed and hands it on in Update.</summary>
    public class PubSub : Singleton<PubSub>
    {
        private readonly List<KeyValuePair<string, string>> _pending = new();

        public List<KeyValuePair<string, string>> Delivered { get; } = new();

        public static void CreatePushNotification(string type, string json) => Instance._pending.Add(new(type, json));

        private void Update()
        {
            Delivered.AddRange(_pending);
            _pending.Clear();
        }
    }

    public class Friends : MonoBehaviour
    {
        private void Update() { }
    }

    public class SoloArena : MonoBehaviour
    {
        public void SoloArenaEndSequence() => gameObject.SetActive(false);
    }
}

namespace SparkleServices.HTTPUtils
{
    public class InventoryListResponse : ServicesResponse
    {
        public List<Inventory.Deck> decks = new();
    }
}

namespace SparkleServices.Rewards
{
    public class MatchRewardsNotice
    {
        public string matchId;
        public bool receivedRewards;
    }
}
