namespace CYMENIA.Common.Translation
{
    /// <summary>
    /// A text that is either a TranslationID, translated when it is shown, or a fixed text.
    /// </summary>
    public class TranslatedText
    {
        public TranslatedText(TranslationID id)
        {
            Id = id;
        }

        private TranslatedText(string text)
        {
            Text = text;
        }

        public TranslationID Id { get; }

        /// <summary>
        /// The fixed text; null for a translated one.
        /// </summary>
        public string Text { get; }

        public static TranslatedText UnTranslatedText(string text) => new TranslatedText(text);

        public static implicit operator TranslatedText(string text) => UnTranslatedText(text);

        public static explicit operator string(TranslatedText text) => text?.ToString();

        public string ToString(TranslationLangID language) => Text ?? TranslationManager.Translate(Id, language);

        public override string ToString() => ToString(TranslationLangID.EN);
    }
}
