namespace CYMENIA.Common.Data
{
    /// <summary>
    /// The athlete's sex.
    /// </summary>
    public enum AthleteSex : byte
    {
        /// <summary>
        /// Male is 0, which makes it the default of an unset AthleteSex field.
        /// </summary>
        Male = 0,
        Female = 1,
    }
}
