/*
 * Fixed notification text for an empty organization list, suggesting another filter or a new
 * organization.
 */
namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoOrganizationsViewModel : NotificationViewModel
    {
        public NoOrganizationsViewModel()
        {
            HeaderText = "No Organizations Found";
            MessageText = "Change your search filter or Add a New Organization.";
        }
    }
}
