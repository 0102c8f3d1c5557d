/*
 * Fixed notification for an empty athlete search, pointing to the filter or adding an athlete.
 */
namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoAthletesViewModel : NotificationViewModel
    {
        public NoAthletesViewModel()
        {
            HeaderText = "No Athletes Found";
            MessageText = "Change your search filter or Add a New Athlete.";
        }
    }
}
