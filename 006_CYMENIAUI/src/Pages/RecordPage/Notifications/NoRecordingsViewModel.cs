/*
 * Fixed notification with an icon for an empty session list, sending the user to Record.
 */
namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoRecordingsViewModel : NotificationViewModel
    {
        public NoRecordingsViewModel()
        {
            IconGlyphCode = "\uF15B";
            HeaderText = "No sessions found";
            MessageText = $"Tap the 'Record' tab to begin.";
        }
    }
}
