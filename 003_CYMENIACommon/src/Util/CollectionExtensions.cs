using System;
using System.Collections.Generic;
using System.Linq;

namespace CYMENIA.Common.Util
{
    public static class CollectionExtensions
    {
        /// <summary>
        /// Two null sequences are equal; one null sequence equals no other.
        /// </summary>
        public static bool SafeSequenceEqual<T>(this IEnumerable<T> first, IEnumerable<T> second)
        {
            if (first == null || second == null) return first == null && second == null;
            return first.SequenceEqual(second);
        }

        /// <summary>
        /// Consecutive lists of at most size items.
        /// </summary>
        public static List<List<T>> Partition<T>(this IEnumerable<T> source, int size)
        {
            var result = new List<List<T>>();
            foreach (var item in source)
            {
                if (result.Count == 0 || result[result.Count - 1].Count == size) result.Add(new List<T>(size));
                result[result.Count - 1].Add(item);
            }
            return result;
        }

        /// <summary>
        /// The enumerator's remaining items, read as they are enumerated.
        /// </summary>
        public static IEnumerable<T> ToIEnumerable<T>(this IEnumerator<T> enumerator)
        {
            while (enumerator.MoveNext()) yield return enumerator.Current;
        }

        /// <summary>
        /// The string cut to at most maxLength characters; null stays null.
        /// </summary>
        public static string Truncate(this string value, int maxLength) =>
            value == null || value.Length <= maxLength ? value : value.Substring(0, maxLength);

        /// <summary>
        /// default(T) of the type: null for reference types.
        /// </summary>
        public static object GetDefaultValue(this Type type) => type.IsValueType ? Activator.CreateInstance(type) : null;
    }
}
