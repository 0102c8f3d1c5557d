/*
 * Fixed notification shown when an athlete is required, sending the user to the Athlete tab.
 */
namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoCurrentAthleteViewModel : NotificationViewModel
    {
        public NoCurrentAthleteViewModel()
        {
            HeaderText = "Athlete Required";
            MessageText = "Open the Athlete tab and select or create an Athlete Profile.";
        }
    }
}
