/*
 * Reads a translations CSV into one TranslationID-to-text map per language. Create reads the
 * header to find the ID column and the columns whose header names a language. It then stores each
 * later row's non-empty texts under that row's parsed ID. Get hands out copies of these maps, and
 * ParseLine splits every line for both steps.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CYMENIA.Common.Translation
{
    /// <summary>
    /// Translations read from a CSV file laid out as TranslationTableBuilder writes it: a header
    /// row "-,ID,EN,..." with one column per language, then one row per TranslationID (its value,
    /// its name, and its text in each language). Rows whose ID is no TranslationID are skipped.
    /// </summary>
    public class TranslationsCSVProvider : ITranslationsProvider
    {
        private readonly Dictionary<TranslationLangID, Dictionary<TranslationID, string>> _texts =
            new Dictionary<TranslationLangID, Dictionary<TranslationID, string>>();

        public static TranslationsCSVProvider Create(Stream stream)
        {
            var provider = new TranslationsCSVProvider();
            // A null stream gives a provider with no languages, so Get returns an empty map for
            // every language.
            if (stream == null) return provider;

            using (var reader = new StreamReader(stream, Encoding.UTF8))
            {
                // An empty file gives the header [""], so idColumn is -1 and the row loop below
                // never runs.
                var header = ParseLine(reader.ReadLine() ?? string.Empty);
                int idColumn = header.IndexOf("ID");
                var languages = new Dictionary<int, TranslationLangID>();
                for (int i = 0; i < header.Count; i++)
                {
                    if (Enum.TryParse(header[i], out TranslationLangID language))
                    {
                        languages[i] = language;
                        provider._texts[language] = new Dictionary<TranslationID, string>();
                    }
                }

                string line;
                while (idColumn >= 0 && (line = reader.ReadLine()) != null)
                {
                    var fields = ParseLine(line);
                    // Rows too short to reach the ID column are skipped. A repeated ID lets the
                    // later row overwrite the earlier texts.
                    if (fields.Count <= idColumn || !Enum.TryParse(fields[idColumn], out TranslationID id)) continue;
                    foreach (var language in languages)
                    {
                        // An empty or missing field leaves that language without an entry for the
                        // ID, rather than storing "".
                        if (language.Key < fields.Count && fields[language.Key].Length > 0)
                        {
                            provider._texts[language.Value][id] = fields[language.Key];
                        }
                    }
                }
            }
            return provider;
        }

        public Dictionary<TranslationID, string> Get(TranslationLangID language)
        {
            // The map is copied, so callers cannot change the provider's tables.
            return _texts.TryGetValue(language, out var texts) ? new Dictionary<TranslationID, string>(texts) : new Dictionary<TranslationID, string>();
        }

        /// <summary>
        /// Splits one CSV line; fields may be quoted, with "" for a quote inside.
        /// </summary>
        private static List<string> ParseLine(string line)
        {
            var fields = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    // Inside quotes, "" becomes one quote and commas are kept. For example, "a
                    // ""b""",c splits into a "b" and c.
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { fields.Add(field.ToString()); field.Clear(); }
                else field.Append(c);
            }
            // The last field is added after the loop, so a trailing comma yields a final empty
            // field.
            fields.Add(field.ToString());
            return fields;
        }
    }
}
