// Stand-in for I2 Localization (namespace I2.Loc): the current language and translation look-up over a term table that can be filled.
using System;
using System.Collections.Generic;

namespace I2.Loc
{
    public static class LocalizationManager
    {
        private static string currentLanguage = "English";
        private static readonly Dictionary<string, Dictionary<string, string>> terms = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>Raised after the current language changes.</summary>
        public static event Action OnLocalizeEvent;

        public static string CurrentLanguage
        {
            get => currentLanguage;
            set
            {
                if (string.IsNullOrEmpty(value) || value == currentLanguage) return;
                currentLanguage = value;
                OnLocalizeEvent?.Invoke();
            }
        }

        /// <summary>Adds or replaces a term's text for one language.</summary>
        public static void SetTranslation(string term, string language, string text)
        {
            if (!terms.TryGetValue(term, out var byLanguage)) terms[term] = byLanguage = new Dictionary<string, string>();
            byLanguage[language] = text;
        }

        public static bool TryGetTranslation(string term, out string translation, string overrideLanguage = null)
        {
            translation = null;
            return term != null && terms.TryGetValue(term, out var byLanguage) &&
                   byLanguage.TryGetValue(overrideLanguage ?? currentLanguage, out translation);
        }

        /// <summary>The term's text in the current language, or null when the term has none.</summary>
        public static string GetTranslation(string term, string overrideLanguage = null)
        {
            return TryGetTranslation(term, out string translation, overrideLanguage) ? translation : null;
        }
    }
}
