namespace CYMENIA.Common.Translation
{
    /// <summary>
    /// The report languages; the names are the column headers of the translations file.
    /// </summary>
    public enum TranslationLangID
    {
        EN,
        FR,
        DE,
        ES,
        IT,
        NL,
    }
}
