/*
 * Chooses the active translation by assigning one of the languages configured in GameConfig to
 * AppState.Translate. The language array is read from GameConfig on first need by SetLanguage,
 * GetDefaultLanguage or IsLanguageIdExists. ToggleLanguage cycles through that array and stores
 * the choice in PlayerPrefs under "Language".
 */
using System;
using Assets.Scripts.Entities;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Scripts.Helpers
{
    public class LanguageManager
    {
        private static LanguageManager _instance;
        /// <summary>
        /// Filled lazily; ToggleLanguage reads it without loading it, so one of the other public
        /// methods must have run first.
        /// </summary>
        private Languages[] _allLanguages;

        public static LanguageManager Instance => _instance ?? (_instance = new LanguageManager());

        /// <summary>
        /// Returns the new language name as an enum
        /// </summary>
        public Languages ToggleLanguage()
        {
            var currentLanguageIndex = 0;

            // If the current id is not in the array, the index stays 0 and the toggle moves to the
            // second language.
            for (int i = 0, length = _allLanguages.Length; i < length; i++)
            {
                if (_allLanguages[i].LanguageId != AppState.Translate.LanguageId) continue;
                currentLanguageIndex = i;
                break;
            }

            currentLanguageIndex++;

            // Wraps to the first entry; for example, with three languages and the current one at
            // index 2, the index becomes 3 and resets to 0.
            if (currentLanguageIndex >= _allLanguages.Length)
                currentLanguageIndex = 0;

            var newLanguage = _allLanguages[currentLanguageIndex];
            SetLanguage(newLanguage.LanguageId);
            PlayerPrefs.SetString("Language", newLanguage.LanguageId);

            return newLanguage;
        }

        public bool SetLanguage(string languageId)
        {
            // Returns true at once when the id is already active, without consulting the array.
            if (AppState.Translate != null && AppState.Translate.LanguageId == languageId)
                return true;

            if (_allLanguages == null)
                _allLanguages = GameConfig.Instance.Languages;

            var length = _allLanguages?.Length ?? 0;

            for (var i = 0; i < length; i++)
            {
                if (_allLanguages != null)
                {
                    if (_allLanguages[i].LanguageId != languageId) continue;
                    AppState.Translate = _allLanguages[i];
                    return true;
                }
            }

            // An unknown id leaves AppState.Translate unchanged; unlike ToggleLanguage, this
            // method does not write PlayerPrefs.
            return false;
        }

        public string GetDefaultLanguage()
        {
            if (_allLanguages == null)
                _allLanguages = GameConfig.Instance.Languages;

            // Maps the device language to an id only when that id is configured; in every other
            // case it returns "en" without checking that "en" is configured.
            if (Application.systemLanguage == SystemLanguage.Turkish  && IsLanguageIdExists("tr"))
                return "tr";
            if (Application.systemLanguage == SystemLanguage.English && IsLanguageIdExists("en"))
                return "en";
            if (Application.systemLanguage == SystemLanguage.Spanish && IsLanguageIdExists("es"))
                return "es";
            if (Application.systemLanguage == SystemLanguage.French && IsLanguageIdExists("fr"))
                return "fr";
            if (Application.systemLanguage == SystemLanguage.Russian && IsLanguageIdExists("ru"))
                return "ru";
            if (Application.systemLanguage == SystemLanguage.German && IsLanguageIdExists("de"))
                return "de";

            return "en";
        }

        private bool IsLanguageIdExists(string languageId)
        {
            if (_allLanguages == null)
                _allLanguages = GameConfig.Instance.Languages;

            foreach (var item in _allLanguages)
                if (item.LanguageId == languageId)
                    return true;

            return false;
        }
    }
}
