/*
 * Patches in translation overrides whenever the game's language changes. After SetLanguage, a
 * coroutine on the localization manager waits for loading to finish and pulls the manager's
 * private key-to-text dictionary by reflection. It then merges in entries from a JSON file named
 * after the language code, found in the translations folder under the plugin data path, and asks
 * the manager to update its objects. TranslationProvider is a separate, lazily cached source of a
 * translation dictionary.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using HarmonyLib;
using SolleVel.Patch.Match;
using SolleVel.Utils;

namespace SolleVel.Patch.Localization
{

    [HarmonyPatch(typeof(LocalizationManager))]
    class LocalizationManagerPatch {
        [HarmonyPostfix]
        [HarmonyPatch("SetLanguage")]
        private static void Postfix_SetLanguage(LocalizationManager __instance) {
            // The work is deferred to a coroutine so it can wait across frames while the manager
            // reports loading.
            __instance.StartCoroutine(WaitForLocalizationCoroutine(__instance));
        }

        private static System.Collections.IEnumerator WaitForLocalizationCoroutine(LocalizationManager lm) {
            // Checks once per frame until IsLoading turns false, so the merge below happens only
            // after loading has finished.
            while (lm.IsLoading()) {
                yield return null;
            }
            
            var field = typeof(LocalizationManager).GetField("_localizedData", BindingFlags.NonPublic | BindingFlags.Instance);
            var localizedData = (Dictionary<string, string>)field.GetValue(lm);
        
        
            ApplyTranslationFixes(localizedData, lm.CurrentLanguageCode);
        
            // Runs only after the merge, so any refresh it performs sees the changed entries.
            lm.UpdateObjects();
        }
        
        private static void ApplyTranslationFixes(Dictionary<string, string> localizedData, string languageCode) {
            Plugin.Logger.LogInfo($"Applying {languageCode} translation fixes...");
        
            var translations = TranslationLoader.Load(languageCode);
        
            // Apply translations - replace existing or add new ones
            foreach (var translation in translations) {
                // Existing keys are overwritten through the indexer, and new keys go through Add,
                // which would throw on a duplicate, hence the check. With a file holding
                // {"a":"x","b":"y"} and only "a" present, "a" is replaced and "b" is added.
                if (localizedData.ContainsKey(translation.Key)) {
                    localizedData[translation.Key] = translation.Value;
                    Plugin.Logger.LogInfo($"Fixed translation for: {translation.Key}");
                }
                else {
                    // Add new keys so they don't appear as missing
                    localizedData.Add(translation.Key, translation.Value);
                    Plugin.Logger.LogWarning($"Added new translation for: {translation.Key}");
                }
            }
        }
    }
    

    public static class TranslationLoader {
        public static IDictionary<string, string> Load(string language) {
            var path = Plugin.GetDataPath();
            var translationsDir = Path.Combine(path, "translations");
            var translationPath = Path.Combine(translationsDir, language + ".json");
            try {
                return Json.Load<Dictionary<string, string>>(translationPath);
            }
            catch(FileNotFoundException) {
                Plugin.Logger.LogWarning($"Translation patch not found: {translationPath}");
                return new Dictionary<string, string>();
            }
        }
    }

    abstract class TranslationProvider
    {
        private Dictionary<string, string> _translations = null;
        protected abstract Dictionary<string, string> GetTranslations();

        public Dictionary<string, string> Translations
        {
            get
            {
                // GetTranslations runs on the first read and its result is reused. If it returns
                // null, it is called again on the next read.
                if (_translations == null)
                {
                    _translations = GetTranslations();
                }
                return _translations;
            }
        }
    };
}
