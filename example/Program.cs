using System;
using System.IO;
using BepInEx.Bootstrap;
using TMPro;

// BepInEx loads the plug-in; then the game opens its splash screen.
Chainloader.LoadPlugin(Path.Combine(AppContext.BaseDirectory, "SolleVel.dll"));

var splash = SplashWin.Open();
var label = splash.transform.Find("RebornPluginVersionContainer/RebornPluginVersion").GetComponent<TextMeshProUGUI>();
Console.WriteLine($"Splash screen label: {label.text}");
