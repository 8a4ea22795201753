/*
 * After SplashWin.Awake runs, this patch adds a version label under the splash tips text. The
 * label has three parts: a 420x60 centred container offset 220 below the tips label's anchored
 * position, a full-size background using a generated gradient sprite, and a clone of the tips
 * label that shows the plugin version. The static field keeps the label from the most recent call,
 * and each call overwrites it.
 */
using HarmonyLib;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace SolleVel.Patch;

[HarmonyPatch(typeof(SplashWin), "Awake")]
public class SplashWinPatch
{
	static TextMeshProUGUI customLabel;

	public static void Postfix(SplashWin __instance)
	{
		FieldInfo tipsLblField = typeof(SplashWin).GetField("_tipsLbl", BindingFlags.NonPublic | BindingFlags.Instance);
		TextMeshProUGUI tips = (TextMeshProUGUI)tipsLblField.GetValue(__instance);

		GameObject labelContainer = new GameObject("RebornPluginVersionContainer");
		labelContainer.transform.SetParent(__instance.transform, false);

		RectTransform containerRect = labelContainer.AddComponent<RectTransform>();
		Vector2 originalPos = tips.GetComponent<RectTransform>().anchoredPosition;
		containerRect.anchoredPosition = new Vector2(originalPos.x, originalPos.y - 220);
		containerRect.sizeDelta = new Vector2(420, 60);
		containerRect.anchorMin = new Vector2(0.5f, 0.5f);
		containerRect.anchorMax = new Vector2(0.5f, 0.5f);
		containerRect.pivot = new Vector2(0.5f, 0.5f);

		GameObject backgroundGO = new GameObject("Background");
		backgroundGO.transform.SetParent(labelContainer.transform, false);

		RectTransform bgRect = backgroundGO.AddComponent<RectTransform>();
		bgRect.anchorMin = Vector2.zero;
		bgRect.anchorMax = Vector2.one;
		// Anchors spanning 0 to 1 with a zero sizeDelta make the background fill the whole
		// container.
		bgRect.sizeDelta = Vector2.zero;
		bgRect.anchoredPosition = Vector2.zero;

		Image bgImage = backgroundGO.AddComponent<Image>();
		bgImage.sprite = CreateGradientSprite();
		bgImage.type = Image.Type.Sliced;
		bgImage.color = new Color(1f, 1f, 1f, 1f);

		// Cloning the tips label keeps its font and styling. It is added to the container after
		// the background, so it is drawn on top of it.
		GameObject rebornLabel = Object.Instantiate(tips.gameObject, labelContainer.transform);
		rebornLabel.name = "RebornPluginVersion";

		customLabel = rebornLabel.GetComponent<TextMeshProUGUI>();
		customLabel.fontSizeMax = 30;
		customLabel.text = "Reborn " + Plugin.GetVersionString();

		Plugin.Logger.LogInfo("ObbeRex Plugin version label added to SplashWin.");
	}

	static Sprite CreateGradientSprite()
	{
		int width = 420;
		int height = 1;
		Texture2D tex = new Texture2D(width, height);

		for (int x = 0; x < width; x++)
		{
			// t runs from 0 at the leftmost pixel to 1 at the rightmost. Dividing by width - 1
			// makes pixel 419 land exactly on 1.
			float t = (float)x / (width - 1);

			float alpha;
			// Alpha rises and falls symmetrically around the centre. For example, t = 0.2 gives
			// 0.6, and both t = 0.34 and t = 0.66 give about 1.02. Values across roughly the
			// middle third exceed 1.
			if (t < 0.5f)
				alpha = t * 3f;
			else
				alpha = (1 - t) * 3f;

			Color pixelColor = new Color(0f, 0f, 0f, alpha);
			tex.SetPixel(x, 0, pixelColor);
		}

		// Apply uploads the SetPixel changes. Without it, the sprite would show the texture's
		// initial contents.
		tex.Apply();

		// The sprite covers the full 420x1 strip with a centred pivot, and the Image stretches it
		// over the background rectangle.
		return Sprite.Create(tex, new Rect(0, 0, width, height), new Vector2(0.5f, 0.5f), 100.0f);
	}
}
