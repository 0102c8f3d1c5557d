using System;
using System.Linq;

namespace CYMENIA.Common.Util
{
    /// <summary>
    /// A dotted version number such as "1.4.4"; missing parts count as 0 and text around the
    /// numbers (e.g. "VM Pro 2.0.1") is ignored.
    /// </summary>
    public class BasicVersion : IComparable<BasicVersion>, IEquatable<BasicVersion>
    {
        private readonly int[] _parts;

        public BasicVersion(string version)
        {
            var match = System.Text.RegularExpressions.Regex.Match(version ?? string.Empty, @"\d+(\.\d+)*");
            _parts = match.Success ? match.Value.Split('.').Select(int.Parse).ToArray() : new[] { 0 };
        }

        public static BasicVersion Parse(string version) => new BasicVersion(version);

        public int Major => Part(0);
        public int Minor => Part(1);
        public int Build => Part(2);

        private int Part(int index) => index < _parts.Length ? _parts[index] : 0;

        /// <summary>
        /// True for 0, 0.0, 0.0.0 ... (also for a version made from empty or no text).
        /// </summary>
        public bool IsZero => _parts.All(x => x == 0);

        /// <summary>
        /// One byte each for major, minor and build: 1.4.4 is 0x010404.
        /// </summary>
        public uint ToUInt() => (uint)(((Major & 0xFF) << 16) | ((Minor & 0xFF) << 8) | (Build & 0xFF));

        public int CompareTo(BasicVersion other)
        {
            if (other is null) return 1;
            for (int i = 0; i < Math.Max(_parts.Length, other._parts.Length); i++)
            {
                int c = Part(i).CompareTo(other.Part(i));
                if (c != 0) return c;
            }
            return 0;
        }

        public bool Equals(BasicVersion other) => CompareTo(other) == 0;
        public override bool Equals(object obj) => obj is BasicVersion v && Equals(v);
        public override int GetHashCode() => HashCode.Combine(Major, Minor, Build);
        public override string ToString() => string.Join(".", _parts);

        public static bool operator <(BasicVersion a, BasicVersion b) => Compare(a, b) < 0;
        public static bool operator >(BasicVersion a, BasicVersion b) => Compare(a, b) > 0;
        public static bool operator <=(BasicVersion a, BasicVersion b) => Compare(a, b) <= 0;
        public static bool operator >=(BasicVersion a, BasicVersion b) => Compare(a, b) >= 0;

        private static int Compare(BasicVersion a, BasicVersion b) => a is null ? (b is null ? 0 : -1) : a.CompareTo(b);
    }
}
