/*
 * Fixed notification with an icon, telling the user that scanning is turned off and must be
 * enabled for at least one device type.
 */
using Xamarin.Forms;

using CYMENIA.UI.Pages.RecordPage.Devices;

namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoDeviceTypesEnabledProblemViewModel : NotificationViewModel
    {
        public NoDeviceTypesEnabledProblemViewModel()
        {
            HeaderText = "Scanning is Turned Off";
            MessageText = $"Turn on Scanning for one or more device types.";
            IconGlyphCode = "\uF0AD";
        }
    }
}
