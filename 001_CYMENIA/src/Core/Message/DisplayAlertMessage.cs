using System;

namespace CYMENIA.Core.Message
{
    /// <summary>
    /// An alert for the user, shown by MessageHelper.DisplayAlert.
    /// </summary>
    public class DisplayAlertMessage
    {
        public string Title { get; set; }
        public string Message { get; set; }
        public string Accept { get; set; }
        public string Cancel { get; set; }

        /// <summary>
        /// Called with true when the user accepted; an alert with only a cancel button gives true.
        /// </summary>
        public Action<bool> OnCompleted { get; set; }
    }
}
