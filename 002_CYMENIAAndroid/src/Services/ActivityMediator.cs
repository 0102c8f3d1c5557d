using System;

namespace CYMENIA.Android.Services
{
    /// <summary>
    /// Hands the sign-in return link that the activity receives (OnNewIntent) to whoever waits
    /// for it.
    /// </summary>
    public class ActivityMediator
    {
        public static ActivityMediator Instance { get; } = new ActivityMediator();

        /// <summary>Raised with each return link, on the thread that sent it.</summary>
        public event Action<string> LinkReceived;

        public void Send(string link)
        {
            LinkReceived?.Invoke(link);
        }
    }
}
