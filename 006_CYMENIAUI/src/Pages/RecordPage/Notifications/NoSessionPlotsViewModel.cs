/*
 * Fixed notification with an icon, shown before a session supplies any plot data.
 */
namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoSessionPlotsViewModel : NotificationViewModel
    {
        public NoSessionPlotsViewModel()
        {
            IconGlyphCode = "\uF1FE";
            HeaderText = "Start a session";
            MessageText = "Data will display when available.";
        }
    }
}
