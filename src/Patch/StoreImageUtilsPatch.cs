/*
 * Replaces StoreImageUtils.LoadStoreImageCoroutine. The prefix returns its own coroutine as the
 * result and returns false, so the original body is skipped. That coroutine treats the image URL
 * as an asset path and loads it as a png Sprite through AssetCatalog. It yields until the load is
 * done and invokes the callback only when a sprite was found. A null operation or a missing sprite
 * ends the coroutine without calling back.
 */
using System.Collections;
using AssetBundles;
using HarmonyLib;
using UnityEngine;

namespace SolleVel.Patch;

[HarmonyPatch(typeof(StoreImageUtils), "LoadStoreImageCoroutine")]
internal class StoreImageUtilsPatch
{
    public static bool Prefix(string imageUrl, System.Action<Sprite> callback, ref IEnumerator __result)
    {
        Plugin.Logger.LogInfoOnce("StoreImageUtilsPatch.LoadStoreImageCoroutine: Patch Loaded!");
        __result = LoadImage(imageUrl, callback);

        return false;
    }

    private static IEnumerator LoadImage(string image, System.Action<Sprite> callback)
    {
        Plugin.Logger.LogInfo("Loading store image: " + image);
        
        AssetBundleLoadAssetOperation operation = AssetCatalog.Instance.LoadAssetFromPathAsync(image, typeof(Sprite), "png");
        
        if (operation != null)
        {
            while (!operation.IsDone())
            {
                yield return operation;
            }
        
            var sprite = operation.GetAsset<Sprite>();
            
            if (sprite != null)
            {
                Plugin.Logger.LogInfo("Successfully loaded store image: " + image);
                callback(sprite);
                yield break;
            }
        }
    }
}
