#region using
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;

using CYMENIA.Common.Diagnostics;
#endregion

namespace CYMENIA.Util
{
    /// <summary>
    /// Bluetooth Low Energy Utilities
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling", Justification = "this class is laden with internal assumptions and is assumed to have many couplings.")]
    public static class BLEUtil
    {
        /// <summary>
        /// Bluetooth Medical Float - Exponent complement to <see cref="GetSFloatMantissa"/>
        /// </summary>
        /// <param name="value">value to convert</param>
        /// <returns>8bit exponent</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short GetSFloatExponent(short value)
        {
            // Exponent is signed
            if (value < 0)
            {
                // Negative input has its top nibble sign-extended into the sbyte; for example
                // 0xF... gives -1.
                return (sbyte)((value >> 12) & 0x0F | 0xF0);
            }
            return (short)((value >> 12) & 0x0F);
        }

        /// <summary>
        /// Bluetooth Medical Float - Mantissa complement to <see cref="GetSFloatExponent"/>
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static short GetSFloatMantissa(short value)
        {
            // Mantissa is signed
            if ((value & 0x0800) != 0)
            {
                return (short)(value & 0x0FFF | 0xF000);
            }
            return (short)(value & 0x0FFF);
        }

        /// <summary>
        /// Convert a Bluetooth SFloat to an actual double value
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static double SFloatToDouble(short value)
        {
            // Reserved SFloat codes are mapped before decoding so they never reach the
            // mantissa/exponent arithmetic.
            if (value == 0x07FF) return double.NaN; //NaN
            if (value == 0x0800) return double.NaN; //NRes
            if (value == 0x07FE) return double.PositiveInfinity;
            if (value == 0x0802) return double.NegativeInfinity;
            if (value == 0x0801) return double.NaN; //Reserved

            // Value is mantissa times 10 to the exponent; for example mantissa 123 with exponent
            // -1 gives 12.3.
            return GetSFloatMantissa(value) * Math.Pow(10, GetSFloatExponent(value));
        }

        /// <summary>
        /// Difference of two unsigned <see cref="ushort"/>
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static uint UnsignedDifference(ushort a, ushort b)
        {
            // Counter wrap-around: for a=5 and b=65530 the result is 65535-65530+5 = 10, which is
            // one less than the modular difference of 11.
            if (b > a)
                return (uint)(0xFFFF - b + a);

            return (uint)(a - b);
        }

        /// <summary>
        /// Difference of two unsigned ints
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static ulong UnsignedDifference(uint a, uint b)
        {
            // Same wrap handling for 32-bit counters, computed in ulong so the sum cannot
            // overflow.
            if (b > a)
                return ((ulong)(0xFFFFFFFF - b)) + (ulong)a;

            return (ulong)(a - b);
        }

    }
}
