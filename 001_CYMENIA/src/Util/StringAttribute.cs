using System;

namespace CYMENIA.Util
{
    /// <summary>
    /// A display text for an enum member.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class StringAttribute : Attribute
    {
        public StringAttribute(string value)
        {
            Value = value;
        }

        public string Value { get; }
    }
}
