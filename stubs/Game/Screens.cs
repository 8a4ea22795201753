// Stand-in for the game's screens that the plug-in patches, in the global namespace as in the game. Each is
// built with the children its patches look up by path, as the game's prefab has them, and opened under the
// game's canvas: built inactive, its serialized fields set, then activated so that Awake runs.
using System;
using System.Collections.Generic;
using System.Linq;
using SparkleServices;
using SparkleServices.Chat;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

internal static class Prefab
{
    internal static Transform Canvas
    {
        get
        {
            var canvas = Object.FindObjectOfType<Canvas>() ?? new GameObject("Canvas", typeof(RectTransform), typeof(Canvas)).GetComponent<Canvas>();
            return canvas.transform;
        }
    }

    internal static GameObject Node(Transform parent, string name, params Type[] components)
    {
        var go = new GameObject(name, new[] { typeof(RectTransform) }.Concat(components).ToArray());
        go.transform.SetParent(parent, false);
        return go;
    }

    internal static T Add<T>(Transform parent, string name) where T : Component => Node(parent, name, typeof(T)).GetComponent<T>();

    internal static GameObject Inactive(Transform parent, string name)
    {
        var go = Node(parent, name);
        go.SetActive(false);
        return go;
    }
}

public class SplashWin : MonoBehaviour
{
    private TextMeshProUGUI _tipsLbl;

    private void Awake()
    {
        _tipsLbl.text = "Tip: build your deck around one strong idea.";
    }

    public static SplashWin Open()
    {
        var root = Prefab.Inactive(Prefab.Canvas, "SplashWin");
        var win = root.AddComponent<SplashWin>();
        win._tipsLbl = Prefab.Add<TextMeshProUGUI>(root.transform, "TipsLbl");
        root.SetActive(true);
        return win;
    }
}

public static class UniClipboard
{
    private static string _text = "";

    public static void SetText(string text) => _text = text;
    public static string GetText() => _text;
}
