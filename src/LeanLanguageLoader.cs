/*
 * Picks the game's language at startup and loads its translation table into Lean Localization.
 * Awake first takes a default from the system language when no language is stored. It then lists
 * the .csv files under StreamingAssets/Languages and, for a stored language other than English
 * that has a file, builds a runtime CSV language object under the first LeanLocalization instance
 * and makes it current. A missing folder, a missing file or an exception writes English back to
 * the settings. SetupFromAssets runs the same steps on serialized TextAssets instead of files.
 */
namespace Pawnbarian
{
    using Lean.Localization;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using UnityEngine;

    public class LeanLanguageLoader : MonoBehaviour
    {
        [SerializeField]
        private Game game;

        [SerializeField]
        private List<TextAsset> localizationAssets;

        /// <summary>
        /// Keyed by TextAsset name and filled only by SetupFromAssets, so an asset's name must
        /// equal the language string stored in settings.
        /// </summary>
        private Dictionary<string, TextAsset> assetByLanguage = new Dictionary<string, TextAsset>();
        private string languagesDirectory = "Languages";
        private string languagesDirectoryPath;
        /// <summary>
        /// Maps each file name without extension to its full path, so a file named Dansk.csv is
        /// offered as the language "Dansk".
        /// </summary>
        private Dictionary<string, string> pathByLanguage = new Dictionary<string, string>();
        /// <summary>
        /// Stays null when Awake finds no Languages folder, so Languages returns null in that case.
        /// </summary>
        private List<string> availableLanguages;
        /// <summary>
        /// Values are display names that double as stored settings and CSV file names, so a default
        /// is usable only if a file with that exact name exists. System languages not listed here,
        /// English among them, leave the setting untouched.
        /// </summary>
        private Dictionary<SystemLanguage, string> languageBySystem = new Dictionary<SystemLanguage, string>()
        {
            { SystemLanguage.Spanish, "Castellano" },
            { SystemLanguage.Danish, "Dansk" },
            { SystemLanguage.French, "Français" },
            { SystemLanguage.Italian, "Italiano" },
            { SystemLanguage.Hungarian, "Magyar" },
            { SystemLanguage.Polish, "Polski" },
            { SystemLanguage.Portuguese, "Português brasileiro" },
            { SystemLanguage.Russian, "Pусский" },
            { SystemLanguage.SerboCroatian, "Srpski (latinica)" },
            { SystemLanguage.Swedish, "Svenska" },
            { SystemLanguage.Korean, "한국어" },
            { SystemLanguage.Japanese, "日本語" },
            { SystemLanguage.Chinese, "简体中文" },
            { SystemLanguage.ChineseSimplified, "简体中文" },
            { SystemLanguage.ChineseTraditional, "繁體中文" },
        };
        /// <summary>
        /// English has no translation file; it is the built-in fallback, and both language lists
        /// put it first.
        /// </summary>
        private const string english = "English";

        public List<string> Languages { get { return availableLanguages; } }

        private void Awake()
        {
            // Runs only when nothing is stored, so an earlier player choice wins. The assignment
            // writes the key, so IsLanguageSet is true on later launches.
            if (!game.Settings.IsLanguageSet && languageBySystem.ContainsKey(Application.systemLanguage))
            {
                game.Settings.Language = languageBySystem[Application.systemLanguage];
            }

            string methodName = $"[{nameof(LeanLanguageLoader)}.{nameof(Awake)}]";

            // Setup directory path
            languagesDirectoryPath = Path.Combine(Application.streamingAssetsPath, languagesDirectory);
            // Without the folder the language is forced to English and no language list is built.
            if (!Directory.Exists(languagesDirectoryPath))
            {
                Debug.LogError($"{methodName} Languages folder not detected, aborting");
                game.Settings.Language = english;
                return;
            }

            // Map available paths
            foreach (var path in Directory.GetFiles(languagesDirectoryPath).Where(path => path.EndsWith(".csv")))
            {
                var language = Path.GetFileNameWithoutExtension(path);
                pathByLanguage[language] = path;
            }

            // Get available languages
            availableLanguages = GetFileLanguages().ToList();

            var currentLanguage = game.Settings.Language;
            // English uses the built-in texts, so nothing is loaded.
            if (currentLanguage == english)
            {
                return;
            }

            // A stored language with no matching file, such as one whose file was removed, is
            // reset to English.
            if (!Languages.Contains(currentLanguage))
            {
                Debug.LogError($"{methodName} Trying to load language {currentLanguage} but translation file not detected");
                game.Settings.Language = english;
                return;
            }

            try
            {
                // First throws when no LeanLocalization instance exists, and ReadAllText can throw
                // on an unreadable file. Both cases land in the catch below.
                var leanLocalization = LeanLocalization.Instances.First();
                var csv = File.ReadAllText(pathByLanguage[currentLanguage]);

                var newLanguageGameObject = new GameObject(currentLanguage);

                // Add Lean Language script.
                var langRuntime = newLanguageGameObject.AddComponent<LeanLanguageRuntimeCSV>();

                // Add it to Lean Translations folder.
                langRuntime.gameObject.transform.SetParent(leanLocalization.transform);

                // Set the language name.
                langRuntime.Language = currentLanguage;

                // Override the translations.
                langRuntime.LoadFromText(csv);

                // Set the current language
                LeanLocalization.SetCurrentLanguageAll(currentLanguage);

                // Toggle spaces after colon
                Strings.ToggleSpacesForLanguage(currentLanguage);

                Debug.Log($"{methodName} Language {currentLanguage} loaded successfuly!");
            }
            catch (Exception e)
            {
                Debug.LogError($"{methodName} Trying to load language {currentLanguage} but encountered exception. Resetting to English\n{e}");
                game.Settings.Language = english;
            }
        }

        /// <summary>
        /// Same flow as Awake, but reads text from the serialized localizationAssets. It does not
        /// check the stored setting against the system language.
        /// </summary>
        private void SetupFromAssets()
        {
            string methodName = $"[{nameof(LeanLanguageLoader)}.{nameof(SetupFromAssets)}]";

            // Map assets
            foreach (var asset in localizationAssets)
            {
                assetByLanguage[asset.name] = asset;
            }

            // Get available languages
            availableLanguages = GetAssetLanguages().ToList();

            var currentLanguage = game.Settings.Language;
            if (currentLanguage == english)
            {
                return;
            }

            if (!availableLanguages.Contains(currentLanguage))
            {
                Debug.LogError($"{methodName} Trying to load language {currentLanguage} but asset not detected");
                game.Settings.Language = english;
                return;
            }

            try
            {
                var leanLocalization = LeanLocalization.Instances.First();
                var csv = assetByLanguage[currentLanguage].text;

                var newLanguageGameObject = new GameObject(currentLanguage);

                // Add Lean Language script.
                var langRuntime = newLanguageGameObject.AddComponent<LeanLanguageRuntimeCSV>();

                // Add it to Lean Translations folder.
                langRuntime.gameObject.transform.SetParent(leanLocalization.transform);

                // Set the language name.
                langRuntime.Language = currentLanguage;

                // Override the translations.
                langRuntime.LoadFromText(csv);

                // Set the current language
                LeanLocalization.SetCurrentLanguageAll(currentLanguage);

                // Toggle spaces after colon
                Strings.ToggleSpacesForLanguage(currentLanguage);

                Debug.Log($"{methodName} Language {currentLanguage} loaded successfuly!");
            }
            catch (Exception e)
            {
                Debug.LogError($"{methodName} Trying to load language {currentLanguage} but encountered exception. Resetting to English\n{e}");
                game.Settings.Language = english;
            }
        }

        private IEnumerable<string> GetFileLanguages()
        {
            yield return english;

            foreach (var language in pathByLanguage.Keys)
            {
                yield return language;
            }
        }

        private IEnumerable<string> GetAssetLanguages()
        {
            yield return english;

            // Asset languages are sorted by name after English, so the list order does not depend
            // on inspector order.
            foreach (var language in localizationAssets.Select(asset => asset.name).OrderBy(name => name))
            {
                yield return language;
            }
        }
    }
}
