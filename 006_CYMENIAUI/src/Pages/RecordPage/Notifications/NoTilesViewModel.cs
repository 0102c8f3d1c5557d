/*
 * Fixed notification with an icon for a databoard with no tiles, pointing to the edit button.
 */
namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoTilesViewModel : NotificationViewModel
    {
        public NoTilesViewModel()
        {
            IconGlyphCode = "\uF0AD";
            HeaderText = "No tiles enabled";
            MessageText = "Tap the 'edit' button to add graphs and labels.";
        }
    }
}
