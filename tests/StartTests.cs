/*
 * Checks that the plug-in loads without exceptions and patches every type it targets, and that the
 * splash screen shows its version label on a faded background.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace SolleVel.Tests;

public class StartTests
{
    [Fact]
    public void PluginLoadsAndAppliesEveryPatchClass()
    {
        Host.NewScene();

        Assert.Contains($"[Info: {PluginInfo.PLUGIN_NAME}] Plugin {PluginInfo.PLUGIN_GUID} is loaded!", Host.LoadOutput);
        Assert.DoesNotContain("Exception", Host.LoadOutput);

        // Assert.Subset(superset, subset) requires every type named in a HarmonyPatch attribute to
        // have at least one patched method. Attributes without a declaring type are skipped, and
        // NotEmpty stops the check passing on an empty set.
        var patchedTypes = Harmony.GetAllPatchedMethods().Select(m => m.DeclaringType).ToHashSet();
        var targets = typeof(Plugin).Assembly.GetTypes()
            .SelectMany(t => t.GetCustomAttributes<HarmonyPatch>())
            .Select(a => a.info.declaringType)
            .Where(t => t != null)
            .ToHashSet();
        Assert.NotEmpty(targets);
        Assert.Subset(patchedTypes, targets);
    }

    [Fact]
    public void SplashScreenShowsVersionLabelOnGradient()
    {
        Host.NewScene();

        var splash = SplashWin.Open();

        var container = splash.transform.Find("RebornPluginVersionContainer");
        var label = container.Find("RebornPluginVersion").GetComponent<TextMeshProUGUI>();
        Assert.Equal($"Reborn {PluginInfo.PLUGIN_VERSION}-alpha", label.text);
        var background = container.Find("Background").GetComponent<Image>().sprite.texture;
        Assert.Equal(420, background.width);
        // The background is 420 pixels wide and more opaque at column 209, near its middle, than
        // at column 10 near its left edge.
        Assert.True(background.GetPixel(209, 0).a > background.GetPixel(10, 0).a);
        Assert.Empty(Engine.Exceptions);
    }
}
