/*
 * Holds one text dictionary per report language and translates an ID by looking it up there. A
 * missing ID falls back to an English text that is read by reflection and cached. Optional
 * arguments are formatted into the result. Each dictionary is read and written only under its own
 * lock.
 */
using System;
using System.Collections.Generic;
using System.Reflection;

namespace CYMENIA.Common.Translation
{
    /// <summary>
    /// Translates TranslationIDs into the report languages. A text that the translations provider
    /// lacks falls back to the English text of the member's Translation attribute.
    /// </summary>
    public static class TranslationManager
    {
        /// <summary>
        /// Filled by Initialize. Until then every lookup misses and Translate returns the English
        /// fallback.
        /// </summary>
        private static readonly Dictionary<TranslationLangID, Dictionary<TranslationID, string>> _translations =
            new Dictionary<TranslationLangID, Dictionary<TranslationID, string>>();

        /// <summary>
        /// Filled lazily, one ID at a time, by English. It is never cleared, not even by
        /// Initialize.
        /// </summary>
        private static readonly Dictionary<TranslationID, string> _english = new Dictionary<TranslationID, string>();

        public static void Initialize(ITranslationsProvider provider)
        {
            lock (_translations)
            {
                _translations.Clear();
                foreach (TranslationLangID language in Enum.GetValues(typeof(TranslationLangID)))
                {
                    // A null provider, or one returning null for a language, leaves an empty
                    // dictionary, so every ID in that language falls back to English.
                    _translations[language] = provider?.Get(language) ?? new Dictionary<TranslationID, string>();
                }
            }
        }

        public static string Translate(TranslationID id, TranslationLangID language, params object[] p)
        {
            string text = null;
            lock (_translations)
            {
                if (_translations.TryGetValue(language, out var texts))
                {
                    texts.TryGetValue(id, out text);
                }
            }
            // An empty translation counts as missing, so a blank entry also falls back to English.
            if (string.IsNullOrEmpty(text))
            {
                text = English(id);
            }
            // Formats only when arguments are passed, so a text containing braces comes back
            // unchanged without them. For example, "{0} W" with 200 gives "200 W".
            return p != null && p.Length > 0 ? string.Format(text, p) : text;
        }

        public static string Translate(TranslatedText text, TranslationLangID language, params object[] p)
        {
            if (text == null) return string.Empty;
            // A fixed text skips the dictionaries and ignores the language.
            if (text.Text != null) return p != null && p.Length > 0 ? string.Format(text.Text, p) : text.Text;
            return Translate(text.Id, language, p);
        }

        private static string English(TranslationID id)
        {
            lock (_english)
            {
                if (!_english.TryGetValue(id, out var text))
                {
                    // A member without a Translation attribute falls back to its name. So does an
                    // undefined value: its ToString is a number, so GetField finds nothing.
                    text = typeof(TranslationID).GetField(id.ToString())?.GetCustomAttribute<TranslationAttribute>()?.Text ?? id.ToString();
                    _english[id] = text;
                }
                return text;
            }
        }
    }
}
