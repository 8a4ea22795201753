// Stand-in for BestHTTP, the game's HTTP client, over HttpClient. Send completes the request and then calls
// the callback (null when the connection fails). HTTPManager.LocalServer sends every request to that address on
// this machine, keeping path, query and the original Host header; with none set, no request leaves.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace BestHTTP
{
    public enum HTTPMethods { Get, Head, Post, Put, Delete }

    public delegate void OnRequestFinishedDelegate(HTTPRequest originalRequest, HTTPResponse response);
    public delegate void OnHeaderEnumerationDelegate(string header, List<string> values);

    public static class HTTPManager
    {
        internal static readonly HttpClient Client = new(new SocketsHttpHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(10) };

        public static bool IsCachingDisabled { get; set; }

        /// <summary>Stand-in setting: the address on this machine that every request is sent to.</summary>
        public static Uri LocalServer { get; set; }
    }

    public class HTTPResponse
    {
        public int StatusCode { get; internal set; }
        public string Message { get; internal set; }
        public string DataAsText { get; internal set; }
        public bool IsSuccess => StatusCode >= 200 && StatusCode < 300;
    }

    public class HTTPRequest
    {
        private readonly Dictionary<string, List<string>> _headers = new(StringComparer.OrdinalIgnoreCase);
        private readonly OnRequestFinishedDelegate _callback;

        public Uri Uri { get; }
        public HTTPMethods MethodType { get; }
        public bool DisableCache { get; set; }

        public HTTPRequest(Uri uri, HTTPMethods methodType, OnRequestFinishedDelegate callback)
        {
            Uri = uri;
            MethodType = methodType;
            _callback = callback;
        }

        public void AddHeader(string name, string value)
        {
            if (!_headers.TryGetValue(name, out var values)) _headers[name] = values = new List<string>();
            values.Add(value);
        }

        public void SetHeader(string name, string value) => _headers[name] = new List<string> { value };

        public void EnumerateHeaders(OnHeaderEnumerationDelegate callback, bool callBeforeSendCallback)
        {
            foreach (var header in _headers) callback(header.Key, header.Value);
        }

        /// <summary>
        /// In this stub, Send blocks until the response arrives and calls the callback before
        /// returning. BestHTTP instead queues the request and calls back later.
        /// </summary>
        public HTTPRequest Send()
        {
            if (DisableCache || HTTPManager.IsCachingDisabled) AddHeader("Cache-Control", "no-cache");
            // No network here: with no local server set, the connection fails.
            if (HTTPManager.LocalServer == null)
            {
                _callback?.Invoke(this, null);
                return this;
            }
            var target = new Uri(HTTPManager.LocalServer, Uri.PathAndQuery);
            var message = new HttpRequestMessage(new HttpMethod(MethodType.ToString().ToUpperInvariant()), target);
            message.Headers.Host = Uri.Authority;
            EnumerateHeaders((name, values) => message.Headers.TryAddWithoutValidation(name, values), false);

            HTTPResponse response = null;
            try
            {
                using var answer = HTTPManager.Client.Send(message);
                response = new HTTPResponse
                {
                    StatusCode = (int)answer.StatusCode,
                    Message = answer.ReasonPhrase,
                    DataAsText = answer.Content.ReadAsStringAsync().GetAwaiter().GetResult()
                };
            }
            catch (Exception e) when (e is HttpRequestException or TaskCanceledException) { }
            _callback?.Invoke(this, response);
            return this;
        }
    }
}
