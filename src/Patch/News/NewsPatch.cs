/*
 * Replaces MenuNewsWidget.LoadNews: the language is forced to "en", the returned enumerator
 * becomes LoadNewsPatch.updateNews, and returning false skips the original method.
 */
using HarmonyLib;
using SPTESL;

namespace SolleVel.Patch.News;

[HarmonyPatch(typeof(MenuNewsWidget), "LoadNews")]
internal class NewsPatch
{
    static bool Prefix(MenuNewsWidget __instance, ref string languageCode, ref System.Collections.IEnumerator __result)
    {
        Plugin.Logger.LogInfoOnce("MenuNewsWidget.LoadNews: Patch Loaded!");
        languageCode = "en";
        var patched = new LoadNewsPatch(__instance, languageCode);
        __result = patched.updateNews();

        return false;
    }
}
