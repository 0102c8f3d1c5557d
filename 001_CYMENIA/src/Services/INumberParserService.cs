namespace CYMENIA.Services
{
    /// <summary>
    /// Provides a wrapper for a .NET number parser for float types. Used because
    /// .NET Standard/Core has, under certain culture info situations, parsing
    /// bugs. For instance,
    /// 
    /// ```
    /// float calibrationPressure;
    /// CultureInfo info = new CultureInfo("en-US");
    /// float.TryParse("PSI:  15.50", NumberStyles.Any, info, out calibrationPressure);
    /// ```
    /// Yields a weird float.MaxValue or float.MinValue. The service thus provides
    /// a few approaches to help with parsing bad number parses.
    /// </summary>
    public interface INumberParserService
    {
        /// <summary>
        /// Returns false when the text cannot be parsed, so callers must check the result before
        /// trusting the out value. Implementations should return false rather than an extreme value
        /// such as float.MaxValue.
        /// </summary>
        bool TryParse(string value, out float result);

        /// <summary>
        /// Formats the value with a fixed count of decimals, so output does not depend on the
        /// culture's default formatting.
        /// </summary>
        string ToString(double value, int decimals);
    }
}
