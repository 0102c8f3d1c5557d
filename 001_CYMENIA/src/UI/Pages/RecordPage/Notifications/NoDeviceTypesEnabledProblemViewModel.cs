/*
 * Fixed notification text saying scanning is turned off and must be enabled for one or more device
 * types; both strings are set once in the constructor.
 */
using System.Runtime.CompilerServices;

using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.RecordPage.Devices;
using CYMENIA.UI.Pages.RecordPage.Devices.Connected;
using CYMENIA.UI.Pages.RecordPage.Notifications;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoDeviceTypesEnabledProblemViewModel : NotificationViewModel
    {
        public NoDeviceTypesEnabledProblemViewModel()
        {
            HeaderText = "Scanning is Turned Off";
            MessageText = "Turn on Scanning for one or more device types.";
        }
    }
}
