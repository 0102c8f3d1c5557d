using System;
using System.Threading.Tasks;

namespace CYMENIA.Util
{
    /// <summary>
    /// Provides platform-specific UI tasks such as message display and so on.
    /// </summary>
    public interface IUIExtensionsDelegate
    {
        /// <summary>
        /// Show an indeterminate progress activity indicator
        /// </summary>
        /// <param name="title">Title of the indeterminate progress.</param>
        /// <param name="message">Content of the indeterminate progress.</param>
        /// <param name="timeoutInterval">Timeout before dismissing the indeterminate progress</param>
        /// <param name="cancelCaption">Button text if the user wishes to cancel the task while it is in progress.</param>
        Task<bool> ShowProgressAsync(
            string title,
            string message,
            TimeSpan? timeoutInterval,
            string cancelCaption);

        /// <summary>
        /// Shows an indeterminate progress activity indicator with a success indicator to follow.
        /// </summary>
        Task<bool> ShowProgressSuccessAsync(
            string title,
            string message,
            TimeSpan? timeoutInterval,
            string cancelCaption);

        /// <summary>
        /// Shows an indeterminate progress activity indicator with an error indicator to follow.
        /// </summary>
        Task<bool> ShowProgressErrorAsync(
            string title,
            string message,
            TimeSpan? timeoutInterval,
            string cancelCaption);

        /// <summary>
        /// Updates the currently displayed indeterminate progress indicator.
        /// </summary>
        Task<bool> UpdateProgressAsync(
            string newTitle,
            string newMessage,
            string newCancelCaption);

        /// <summary>
        /// Closes the currently displayed indeterminate progress activity indicator.
        /// </summary>
        Task CloseAsync();

        /// <summary>
        /// Shows an action alert dialogue.
        /// </summary>
        Task<string> ShowAlertAsync(
            string title, string message, 
            string accept, string destructive, string cancel, bool reverseOrder);

        /// <summary>
        /// Shows an action sheet dialogue.
        /// </summary>
        Task<string> ShowActionSheetAsync(string destruction, string cancel, string title,
            string message, params string[] options);

        /// <summary>
        /// Shows a notification.
        /// </summary>
        Task ShowNotificationAsync(string title, string message);

        /// <summary>
        /// Shows a text input dialogue.
        /// </summary>
        Task<string> ShowInputBoxAsync(string title, string message, string accept,
            string cancel);

        /// <summary>
        /// Shows a text input dialogue for a double precision floating point
        /// number.
        /// </summary>
        Task<double?> ShowNumericInputBoxAsync(string title, string message,
            string accept,
            string cancel);

        /// <summary>
        /// Shows a file share dialogue.
        /// </summary>
        Task ShowShareFileAsync(string filePath);
    }
}
