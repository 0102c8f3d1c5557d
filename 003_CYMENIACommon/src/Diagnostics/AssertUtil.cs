namespace CYMENIA.Common.Diagnostics
{
    /// <summary>
    /// Assert functionality.
    /// 
    /// Example call:
    ///     AssertUtil.IsTrue(i > 0);
    ///     AssertUtil.IsTrue(someRef != null, "The reference was null");
    /// 
    /// Note: This implementation is just a stub; the checks do nothing.
    /// </summary>
    public static class AssertUtil
    {
        /// <summary>
        /// Assert that the given condition is true.
        /// </summary>
        /// <param name="condition">The condition, which is an expression that resolves to a bool.</param>
        public static void IsTrue(bool condition)
        {
        }

        /// <summary>
        /// Assert that the given condition is true.
        /// </summary>
        /// <param name="condition">The condition, which is an expression that resolves to a bool.</param>
        /// <param name="message">The optional message to show if the assert fails</param>
        public static void IsTrue(bool condition, string message)
        {
        }
    }
}
