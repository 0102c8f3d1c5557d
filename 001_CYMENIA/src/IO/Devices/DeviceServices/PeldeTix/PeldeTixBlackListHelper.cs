/*
 * Checks a serial number against a fixed in-memory list. The answer is cached for 5 seconds, and a
 * stolen-device alert is shown at most once every 30 seconds while the result is positive.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Core.Message;

namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public class PeldeTixBlackListHelper
    {
        private static readonly List<string> blackListedSerialNumbers = new List<string>()
        {
            "104",
        };

        private static readonly TimeSpan updateTimeSpan = TimeSpan.FromSeconds(5);
        private static readonly TimeSpan updateBlackListUiNotification = TimeSpan.FromSeconds(30);

        private static readonly DisplayAlertMessage AlertMessage = new DisplayAlertMessage()
        {
            Title = "VM Pro Stolen",
            Message = "This VM Pro is marked as stolen. Please contact PeldeTix for assistance: info@vendor.example.",
            Cancel = "OK"
        };

        private DateTime lastCheck;
        private bool hasChecked;
        private bool lastRetVal;
        private DateTime lastBlackListNotification;

        public PeldeTixBlackListHelper()
        {
        }

        public bool IsBlackListed(string serialNumber)
        {
            // The cache ignores which serial is passed: within 5 seconds of the last check, any
            // call returns that check's result.
            if (hasChecked && DateTime.Now - lastCheck < updateTimeSpan)
            {
                return lastRetVal;
            }

            lastRetVal = blackListedSerialNumbers.Contains(serialNumber);
            hasChecked = true;
            lastCheck = DateTime.Now;
            
            // lastBlackListNotification starts at DateTime.MinValue, so the first positive check
            // alerts; positive checks at 0 s, 6 s and 31 s show the alert at 0 s and 31 s only.
            if (lastRetVal && DateTime.Now - lastBlackListNotification > updateBlackListUiNotification)
            {
                lastBlackListNotification = DateTime.Now;
                MessageHelper.DisplayAlert(AlertMessage);
            }

            return lastRetVal;
        }
    }
}
