/*
 * Notification that DevicesCarouselViewModel shows when Bluetooth works but nothing is connected.
 * Its three-part message is joined with the platform's newline sequence.
 */
using System;
using CYMENIA.IO.Devices;

namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public class NoPreferredDevicesViewModel : NotificationViewModel
    {
        public NoPreferredDevicesViewModel()
        {
            IconGlyphCode = "\uF0AD";
            HeaderText = "No devices connected";
            MessageText = $"Turn your device(s) on now.{Environment.NewLine}Tap the 'Devices' tab to manage connections.{Environment.NewLine}Devices will re-connect automatically.";
        }
    }
}
