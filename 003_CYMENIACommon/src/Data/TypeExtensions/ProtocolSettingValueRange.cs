/*
 * Describes the allowed values of a protocol setting, either as a min–max span or as a list of
 * discrete values, together with the number of decimals for its values.
 */
namespace CYMENIA.Common.Data.TypeExtensions
{
    public class ProtocolSettingValueRange
    {
        /// <summary>
        /// For a list, Min is float.MaxValue and Max is float.MinValue, so the span itself holds no
        /// value and Values carries the choices.
        /// </summary>
        public ProtocolSettingValueRange(float[] values, int decimals)
            : this(float.MaxValue, float.MinValue, decimals, values)
        {
        }

        public ProtocolSettingValueRange(float min, float max, int decimals)
            : this(min, max, decimals, null)
        {
        }

        public ProtocolSettingValueRange(float min, float max, int decimals, float[] values = null)
        {
            Min = min;
            Max = max;
            ValueDecimals = decimals;
            Values = values;
        }

        public float Min { get; }
        public float Max { get; }
        public int ValueDecimals { get; }

        public float[] Values { get; }
    }
}
