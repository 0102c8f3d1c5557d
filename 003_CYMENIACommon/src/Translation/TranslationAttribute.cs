using System;

namespace CYMENIA.Common.Translation
{
    /// <summary>
    /// The fixed English text of a TranslationID member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class TranslationAttribute : Attribute
    {
        public TranslationAttribute(string text)
        {
            Text = text;
        }

        public string Text { get; }
    }
}
