/*
 * Static helpers for mapping data between layers, built so that a null input never comes back as
 * null. TransformEnumerable and the OrEmpty overloads turn null into a new empty collection and
 * otherwise return a fresh copy, so the result can be changed without touching the input. The enum
 * helpers wrap parsing with a fallback and ToString, and WarnIfEmpty only logs.
 */
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Util;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CYMENIA.Data.DataAccess
{
    public class BaseDataTransform
    {
        public static IList<TResult> TransformEnumerable<TSource, TResult>(IEnumerable<TSource> source,
            Func<TSource, TResult> selector)
        {
            if (source != null)
            {
                // ToList runs the selector at once, one call per element, so its exceptions
                // surface here and not on a later enumeration.
                return source.Select(selector).ToList();
            }

            return new List<TResult>();
        }

        public static string OrEmpty(string value)
        {
            if (value == null)
            {
                return String.Empty;
            }

            return value;
        }

        public static IList<TResult> OrEmpty<TResult>(IList<TResult> value)
        {
            if (value == null)
            {
                return new List<TResult>();
            }

            // Shallow copy: the list is new but its elements are shared with the input.
            return new List<TResult>(value);
        }

        public static IList<TResult> OrEmpty<TResult>(IEnumerable<TResult> value)
        {
            if (value == null)
            {
                return new List<TResult>();
            }

            return new List<TResult>(value);
        }

        public static IDictionary<TKey, TValue> OrEmpty<TKey, TValue>(IDictionary<TKey, TValue> value)
        {
            if (value == null)
            {
                return new Dictionary<TKey, TValue>();
            }

            return new Dictionary<TKey, TValue>(value);
        }

        public static T EnumParse<T>(string value, T defaultValue) where T : struct, Enum
        {
            return EnumUtil.Parse<T>(value, defaultValue);
        }

        public static string EnumString<T>(T value)
        {
            return value.ToString();
        }

        public static string WarnIfEmpty(string value, string message)
        {
            if (string.IsNullOrEmpty(value))
            {
                Log.Warning(message);
            }
            // The value is returned unchanged even when it is empty; only a warning is logged.
            return value;
        }
    }
}
