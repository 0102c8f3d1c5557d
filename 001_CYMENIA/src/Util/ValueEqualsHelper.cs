/*
 * Compares two boxed values, counting two nulls equal, sending float and double pairs to MathUtil
 * and everything else to Equals.
 */
using CYMENIA.Common.Util;

namespace CYMENIA.Util
{
    public static class ValueEqualsHelper
    {
        public static bool ValueEquals(object a, object b)
        {
            if (a == null && b == null)
            {
                return true;
            }

            if (a != null && b != null)
            {
                if (a is float x && b is float y)
                {
                    return MathUtil.FloatEquals(x, y);
                }
                if (a is double aD && b is double bD)
                {
                    return MathUtil.DoubleEquals(aD, bD);
                }

                // Mixed numeric types land here, so a boxed 1f and a boxed 1.0 compare unequal
                // because Single.Equals rejects a Double.
                return a.Equals(b);
            }
            if (a != null)
            {
                return a.Equals(b);
            }
            return b != null && b.Equals(a);
        }
    }
}
