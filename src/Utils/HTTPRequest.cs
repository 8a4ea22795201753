/*
 * Sends an authenticated HTTP GET through BestHTTP and hands the parsed SimpleJSON result to a
 * callback once the response arrives.
 */
using System;
using BestHTTP;

namespace SolleVel.Utils;

using Pixelplacement;
using SimpleJSON;
using SparkleServices;

public class HTTPRequest
{
    public static void Get(string url, Action<JSONNode> callback)
    {
        var request = new BestHTTP.HTTPRequest(new Uri(url), HTTPMethods.Get, (req, resp) =>
        {
            // On a null or failed response the error is only logged, and the callback is never
            // invoked.
            if (resp == null || !resp.IsSuccess)
            {
                Plugin.Logger.LogError($"Error fetching data from {url}");
                return;
            }

            var json = JSON.Parse(resp.DataAsText);
            callback?.Invoke(json);
        });

        request.AddHeader("Accept", "application/json");
        request.DisableCache = false;
        // The bearer token is read when the request is built, so the current login must already be
        // in ServicesManager.AuthData.
        request.AddHeader("Authorization", "Bearer " + Singleton<ServicesManager>.Instance.AuthData.token);
        request.Send();
    }
}
