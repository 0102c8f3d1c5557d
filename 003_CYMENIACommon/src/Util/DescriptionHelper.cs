using System;
using System.Reflection;

namespace CYMENIA.Common.Util
{
    public static class DescriptionHelper
    {
        /// <summary>
        /// The Description attribute's text of an enum member, or its name when it has none.
        /// </summary>
        public static string GetEnumDescription(Enum value) =>
            value.GetType().GetField(value.ToString())?.GetCustomAttribute<DescriptionAttribute>()?.Description ?? value.ToString();
    }
}
