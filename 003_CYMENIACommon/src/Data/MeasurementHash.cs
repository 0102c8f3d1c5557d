/*
 * Computes an uppercase hexadecimal MD5 digest of a measurement series from its channel, its type
 * and, in enumeration order, each point's time and value, so series with the same content give the
 * same string.
 */
using System;
using System.Security.Cryptography;
using System.Text;

namespace CYMENIA.Common.Data
{
    public static class MeasurementHash
    {
        public static string Calculate(IMeasurementData measurementData)
        {
            using (var incrementalHash = IncrementalHash.CreateHash(HashAlgorithmName.MD5))
            {
                // BitConverter uses the machine's byte order, so digests match only between
                // machines with the same endianness.
                incrementalHash.AppendData(BitConverter.GetBytes((int)measurementData.MeasurementChannel));
                incrementalHash.AppendData(BitConverter.GetBytes((int)measurementData.MeasurementType));

                foreach (var point in measurementData)
                {
                    // The cast drops fractions of a millisecond, so times that differ only below
                    // one millisecond hash the same.
                    incrementalHash.AppendData(BitConverter.GetBytes((ulong)point.Time.TotalMilliseconds));
                    incrementalHash.AppendData(BitConverter.GetBytes(point.Value));
                }
                var hash = incrementalHash.GetHashAndReset();
                var sb = new StringBuilder();

                for (int i = 0; i < hash.Length; i++)
                {
                    // Two uppercase hex digits per byte, so MD5's 16 bytes give a 32-character
                    // string.
                    sb.Append(hash[i].ToString("X2"));
                }

                return sb.ToString();
            }
        }
    }
}
