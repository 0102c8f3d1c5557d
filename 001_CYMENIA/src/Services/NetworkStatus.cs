namespace CYMENIA.Services
{
    /// <summary>
    /// Provides network status checking across different platforms. In particular,
    /// <c>NetworkStatus</c> is important to determine whether we need to make a
    /// HttpWebRequest timeout longer or shorter.
    /// </summary>
    public enum NetworkStatus
    {
        /// <summary>
        /// Unknown is first, so it is the default value, and it means the status was never
        /// determined. None means the status was checked and there is no network.
        /// </summary>
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }
}
