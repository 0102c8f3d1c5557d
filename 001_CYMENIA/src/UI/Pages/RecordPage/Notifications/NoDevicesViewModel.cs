/*
 * Fixed notification text for an empty device list, suggesting a different search filter.
 */
namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoDevicesViewModel : NotificationViewModel
    {
        public NoDevicesViewModel()
        {
            HeaderText = "No Devices Found";
            MessageText = "Change your search filter.";
        }
    }
}
