// Stand-in for the game's asset bundles: the asset paths the plug-in asks for, each a blank placeholder sprite,
// loaded through an operation that completes on the next frame, as the game's AssetBundleManager does.
using System;
using System.Collections;
using System.Collections.Generic;
using AssetBundles;
using UnityEngine;
using Object = UnityEngine.Object;

namespace AssetBundles
{
    public class AssetBundleLoadAssetOperation : IEnumerator
    {
        private readonly Object _asset;
        private bool _done;

        internal AssetBundleLoadAssetOperation(Object asset) { _asset = asset; }

        public bool IsDone() => _done;
        public T GetAsset<T>() where T : Object => _done ? _asset as T : null;

        public object Current => null;

        public bool MoveNext()
        {
            var waiting = !_done;
            _done = true;
            return waiting;
        }

        public void Reset() { }
    }

    internal static class GameAssets
    {
        private static readonly string[] paths =
        {
            "AppBase/UI/Sprites/Core/UtilityAssets/close-x-icon",
            "AppBase/UI/Sprites/Core/UtilityAssets/input-frame",
            "AppBase/UI/Sprites/Core/Buttons/static-circle-btn",
            "AppBase/UI/Sprites/Store/store-bundle-starter",
            "AppBase/UI/Sprites/Store/store-bundle-legendary"
        };

        private static readonly Dictionary<string, Sprite> loaded = new();

        internal static AssetBundleLoadAssetOperation Load(string path)
        {
            if (Array.IndexOf(paths, path) < 0) return null;
            if (!loaded.TryGetValue(path, out var sprite))
            {
                sprite = Sprite.Create(new Texture2D(1, 1), new Rect(0, 0, 1, 1), new Vector2(0.5f, 0.5f), 100f);
                sprite.name = path;
                loaded[path] = sprite;
            }
            return new AssetBundleLoadAssetOperation(sprite);
        }
    }
}

public class AssetCatalog : Pixelplacement.Singleton<AssetCatalog>
{
    public AssetBundleLoadAssetOperation LoadAssetFromPathAsync(string assetPath, Type assetType, string extension) => GameAssets.Load(assetPath);
}

public static class LoadingUtilities
{
    public static AssetBundleLoadAssetOperation LoadCardImageAsync<T>(string assetPath) where T : Object => GameAssets.Load(assetPath);
}

public static class StoreImageUtils
{
    // The game downloads store images from its web store, which is not rebuilt here: the original loads nothing.
    public static IEnumerator LoadStoreImageCoroutine(string imageUrl, Action<Sprite> callback)
    {
        yield break;
    }
}
