/*
 * Converts protocol meta field values between their stored form and the typed form each field type
 * expects. GetValueType names that type per field, and DeserializedValueType coerces a raw value
 * to it. SerializedValueType turns a value back into text, using invariant culture for numbers, so
 * a float written as "72.5" parses back the same on any locale. Conversion failures are logged as
 * warnings, and the raw value is returned unchanged.
 */
using System;
using System.Globalization;
using System.Reflection;
using CYMENIA.Common.Analysis.Studies.Rmr;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data.Protocols
{
    public static class ProtocolMetaFieldTypeHelper
    {
        /// <summary>
        /// Unlisted field types default to float, the same as RmrGoalWeight.
        /// </summary>
        public static Type GetValueType(this ProtocolMetaFieldType type)
        {
            switch (type)
            {
                case ProtocolMetaFieldType.RmrActivityLevel:
                    return typeof(RmrActivityLevels);
                case ProtocolMetaFieldType.RmrWeightLossGoal:
                    return typeof(RmrWeightLossGoals);
                case ProtocolMetaFieldType.RmrGoalWeight:
                    return typeof(float);
                case ProtocolMetaFieldType.StepTestDidReachVo2Max:
                    return typeof(Vo2MaxReached);

                default:
                    return typeof(float);
            }
        }

        public static object DeserializedValueType(this ProtocolMetaFieldType type, object value)
        {
            var t = GetValueType(type);

            if (value == null)
            {
                return t.GetDefaultValue();
            }

            // Values already of the target type pass through untouched, so typed values from the
            // factory or SetValue skip parsing.
            if (value.GetType() == t)
            {
                return value;
            }

            try
            {
                // Weight-loss goals accept an enum value or its name, matched case-insensitively.
                // When the name doesn't parse, the retry removes "Pounds" before "Pound"; in the
                // reverse order "Pounds" would leave a stray "s" and fail.
                if (t == typeof(RmrWeightLossGoals))
                {
                    string strValue;
                    if (value is string s)
                    {
                        strValue = s;
                    }
                    else
                    {
                        // Enum.GetName returns null for a number that matches no member, and the
                        // later Replace or Parse then throws into the catch.
                        strValue = Enum.GetName(t, value);
                    }

                    if (Enum.TryParse<RmrWeightLossGoals>(strValue, true, out var val))
                    {
                        return val;
                    }

                    // Hack! replace any pounds text to handle Formatted text from Plan files
                    return Enum.Parse(t, strValue.Replace("Pounds", "").Replace("Pound", ""), true);
                }

                // Other enums take the same name-based route, but without the text cleanup or
                // TryParse.
                if (t.GetTypeInfo().IsEnum)
                {
                    string strValue;
                    if (value is string s)
                    {
                        strValue = s;
                    }
                    else
                    {
                        strValue = Enum.GetName(t, value);
                    }

                    return Enum.Parse(t, strValue, true);
                }

                // Numeric strings parse with invariant culture to match SerializedValueType, so
                // "72.5" reads as 72.5 even where the comma is the decimal separator.
                if (t == typeof(float) && value is string)
                {
                    return float.Parse((string)value, CultureInfo.InvariantCulture);
                }

                if (t == typeof(double) && value is string)
                {
                    return double.Parse((string)value, CultureInfo.InvariantCulture);
                }

                if (t == typeof(int) && value is string)
                {
                    return int.Parse((string)value, CultureInfo.InvariantCulture);
                }

                // Any other combination, such as a double for a float field, goes through
                // Convert.ChangeType.
                return Convert.ChangeType(value, t);
            }
            catch (Exception e)
            {
                Log.Warning("ProtocolMetaField invalid value type: " + e.Message);
            }

            // Reached only after a failure. The caller gets the raw value, whose type doesn't
            // match ValueType, so typed reads in DefaultProtocolMetaField fall back to their
            // default.
            return value;
        }

        /// <summary>
        /// The field type isn't consulted; output depends only on the value's runtime type. Null
        /// gives an empty string, and enums print their member name, which DeserializedValueType
        /// can parse back.
        /// </summary>
        public static string SerializedValueType(this ProtocolMetaFieldType type, object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (value is float f)
            {
                return f.ToString(CultureInfo.InvariantCulture);
            }

            if (value is double d)
            {
                return d.ToString(CultureInfo.InvariantCulture);
            }

            if (value is int i)
            {
                return i.ToString(CultureInfo.InvariantCulture);
            }

            return value.ToString();
        }
    }
}
