/*
 * Returns the translated strings for one language, keyed by TranslationID.
 */
using System.Collections.Generic;

namespace CYMENIA.Common.Translation {
    public interface ITranslationsProvider {
        Dictionary<TranslationID, string> Get(TranslationLangID language);
    }
}
