/*
 * Loads card image sprites by name through a coroutine, caching each result and merging requests
 * made at the same time. The first request for a name starts the asset load; requests that arrive
 * while it is running only add their callback to the pending list. When the load ends, every
 * waiting callback gets the sprite, or null on failure. Only successful results are cached, so a
 * failed name is retried on its next request.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;

namespace SolleVel.Utils;

public class ImageUtilities
{
    /// <summary>
    /// Holds the callbacks waiting on a load that is running, keyed by image name; an entry exists
    /// only while that load is in flight.
    /// </summary>
    private static readonly Dictionary<string, List<Action<Sprite>>> PendingLoads = new();
    private static readonly Dictionary<string, Sprite> SpriteCache = new();

    /// <summary>
    /// Returns an IEnumerator, so the caller must run it, for example with StartCoroutine; cached
    /// results call back at once, before the first yield.
    /// </summary>
    public static IEnumerator LoadSprite(string imageName, Action<Sprite> callback)
    {
        if (SpriteCache.TryGetValue(imageName, out var cachedSprite))
        {
            callback(cachedSprite);
            yield break;
        }

        if (PendingLoads.TryGetValue(imageName, out var pending))
        {
            pending.Add(callback);
            // A later caller's coroutine ends here; its callback fires from the first caller's
            // coroutine when the load finishes.
            yield break;
        }

        pending = new()
        {
            callback
        };
        
        PendingLoads.Add(imageName, pending);

        var operation = LoadingUtilities.LoadCardImageAsync<Sprite>(imageName);
        yield return operation;

        Sprite sprite = null;

        if (operation != null)
        {
            sprite = operation.GetAsset<Sprite>();
            if (sprite != null)
            {
                SpriteCache[imageName] = sprite;
            }
            else
            {
                Plugin.Logger.LogError($"Loaded sprite is null: {imageName}");
            }
        }
        else
        {
            Plugin.Logger.LogError($"Error loading: {imageName}");
        }

        // Callbacks run in the order they were registered and all receive the same sprite, which
        // is null when the load failed.
        foreach (var cb in pending)
        {
            cb(sprite);
        }

        // Removed only after every callback has run, so a request made from inside a callback
        // joins this list rather than starting a new load.
        PendingLoads.Remove(imageName);
    }
}
