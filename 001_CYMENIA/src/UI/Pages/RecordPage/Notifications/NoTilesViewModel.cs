/*
 * Fixed notification text for an empty tile area, pointing to the edit button.
 */
namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoTilesViewModel : NotificationViewModel
    {
        public NoTilesViewModel()
        {
            HeaderText = "No Tiles Present";
            MessageText = "Tap the 'edit' button to add graphs and labels.";
        }
    }
}
