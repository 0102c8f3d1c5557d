using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace CYMENIA.Services
{
    /// <summary>
    /// Parses the first number in a text ("PSI:  15.50" gives 15.5) whichever decimal separator it
    /// uses: with both '.' and ',' the last one is the decimal separator and the other groups
    /// digits ("1.234,5" and "1,234.5" give 1234.5); a single kind appearing once is the decimal
    /// separator ("2,5" gives 2.5), appearing more than once it groups digits ("1.000.000").
    /// Values outside the float range are refused instead of coming back as extremes.
    /// </summary>
    public class DefaultNumberParserService : INumberParserService
    {
        private static readonly Regex NumberPattern = new Regex(@"[-+]?(\d[\d.,]*|[.,]\d+)", RegexOptions.CultureInvariant);

        public bool TryParse(string value, out float result)
        {
            result = 0f;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            var match = NumberPattern.Match(value);
            if (!match.Success)
            {
                return false;
            }

            var number = Normalize(match.Value.TrimEnd('.', ','));
            if (!double.TryParse(number, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture, out var parsed))
            {
                return false;
            }
            if (double.IsNaN(parsed) || double.IsInfinity(parsed) || Math.Abs(parsed) > float.MaxValue)
            {
                return false;
            }

            result = (float)parsed;
            return true;
        }

        public string ToString(double value, int decimals)
        {
            return value.ToString("F" + Math.Max(0, decimals), CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Rewrites the number with '.' as its only separator, the decimal one.
        /// </summary>
        private static string Normalize(string number)
        {
            int lastDot = number.LastIndexOf('.');
            int lastComma = number.LastIndexOf(',');

            if (lastDot >= 0 && lastComma >= 0)
            {
                var group = lastDot > lastComma ? "," : ".";
                number = number.Replace(group, string.Empty).Replace(',', '.');
            }
            else if (lastComma >= 0)
            {
                number = number.IndexOf(',') == lastComma ? number.Replace(',', '.') : number.Replace(",", string.Empty);
            }
            else if (lastDot >= 0 && number.IndexOf('.') != lastDot)
            {
                number = number.Replace(".", string.Empty);
            }

            return number;
        }
    }
}
