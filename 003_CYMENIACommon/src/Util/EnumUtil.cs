using System;

namespace CYMENIA.Common.Util
{
    public static class EnumUtil
    {
        /// <summary>
        /// The member with the given number, or defaultValue when the enum has none.
        /// </summary>
        public static T Convert<T>(this int value, T defaultValue) where T : struct, Enum
        {
            var result = (T)Enum.ToObject(typeof(T), value);
            return Enum.IsDefined(typeof(T), result) ? result : defaultValue;
        }

        /// <summary>
        /// The member with the given name (case ignored), or defaultValue.
        /// </summary>
        public static T Parse<T>(string name, T defaultValue) where T : struct, Enum =>
            Enum.TryParse(name, true, out T result) && Enum.IsDefined(typeof(T), result) ? result : defaultValue;
    }
}
