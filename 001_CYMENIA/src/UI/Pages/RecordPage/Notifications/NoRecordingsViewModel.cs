/*
 * Fixed notification text for when no sessions exist, pointing to the Record tab.
 */
namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoRecordingsViewModel : NotificationViewModel
    {
        public NoRecordingsViewModel()
        {
            HeaderText = "No Sessions Present";
            MessageText = "Tap the 'Record' tab to begin.";
        }
    }
}
