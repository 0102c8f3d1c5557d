/*
 * Fixed notification text for no connected devices, as three lines joined by Environment.NewLine:
 * power on, use the Devices tab, automatic reconnection.
 */
using System;

using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoPreferredDevicesViewModel : NotificationViewModel
    {
        public NoPreferredDevicesViewModel()
        {
            HeaderText = "No Devices Connected";
            MessageText = "Turn your device(s) on now." + Environment.NewLine
                + "Tap the 'Devices' tab to manage connections." + Environment.NewLine
                + "Devices will re-connect automatically.";
        }
    }
}
