using System.Threading.Tasks;
using Xamarin.Forms;

namespace CYMENIA.UI
{
    /// <summary>
    /// Every member except DimissResponder returns a Task, so callers await each dialog or progress
    /// step rather than blocking.
    /// </summary>
    public interface IUIExtensionsDelegate
    {
        /// <summary>
        /// Each Color? and TimeSpan? parameter is nullable, so a caller may pass null instead of a
        /// value; what null means is left to the implementation.
        /// </summary>
        Task<bool> ShowProgressAsync(string title, string message, System.TimeSpan? timeoutInterval, string cancelCaption, Color? titleTextColor, Color? messageTextColor, Color? indicatorColor, Color? cancelTextColor, Color? imageTintColor);

        Task<bool> ShowProgressSuccessAsync(string title, string message, System.TimeSpan? timeoutInterval, string cancelCaption, Color? titleTextColor, Color? messageTextColor, Color? indicatorColor, Color? cancelTextColor, Color? imageTintColor);

        Task<bool> ShowProgressErrorAsync(string title, string message, System.TimeSpan? timeoutInterval, string cancelCaption, Color? titleTextColor, Color? messageTextColor, Color? indicatorColor, Color? cancelTextColor, Color? imageTintColor);


        /// <summary>
        /// Unlike the Show methods, this takes no timeoutInterval.
        /// </summary>
        Task<bool> UpdateProgressAsync(string newTitle, string newMessage, string newCancelCaption, Color? newTitleTextColor, Color? newMessageTextColor, Color? newIndicatorColor, Color? newCancelTextColor, Color? newImageTintColor);

        Task CloseAsync();


        Task<string> ShowAlertAsync(string title, string message, string accept, string destructive, string cancel, bool reverseOrder);

        /// <summary>
        /// Because options is params, callers can list choices inline or pass a string array.
        /// </summary>
        Task<string> ShowActionSheetAsync(string destruction, string cancel, params string[] options);

        /// <summary>
        /// Unlike the other members, this is synchronous and returns nothing.
        /// </summary>
        void DimissResponder(VisualElement visualElement);


        //system notifications

        Task ShowNotificationAsync(string title, string message);

        Task<string> ShowInputBoxAsync(string title, string message, string accept, string cancel);
    }
}
