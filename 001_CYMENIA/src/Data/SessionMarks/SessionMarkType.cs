namespace CYMENIA.Data.SessionMarks
{
    /// <summary>
    /// Text is the zero value, so an unset mark type means Text.
    /// </summary>
    public enum SessionMarkType
    {
        Text,
        Number,
        Lactate,
        RPE,
        SPO2
    }
}
