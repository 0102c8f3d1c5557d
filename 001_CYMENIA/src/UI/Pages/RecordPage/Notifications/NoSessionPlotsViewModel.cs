/*
 * Fixed notification text telling the user to start a session before any data is displayed.
 */
namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoSessionPlotsViewModel : NotificationViewModel
    {
        public NoSessionPlotsViewModel()
        {
            HeaderText = "Start a session";
            MessageText = "Data will display when available.";
        }
    }
}
