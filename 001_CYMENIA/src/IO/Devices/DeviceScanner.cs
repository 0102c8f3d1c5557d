/*
 * Represents one named scan request held by a DeviceCentral: a set of device types, an enabled
 * flag and the time the scan last started. Start and Stop change this state and then call the
 * central's UpdateScanners. Disposal hands the scanner back through DisposeScanner, so a scanner
 * stays tied to the central that created it.
 */
using System;
using System.Collections.Generic;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.IO.Devices
{
    public class DeviceScanner : BaseObservableObject
    {
        #region Fields

        private readonly DeviceCentral _deviceCentral;
        private DateTime _scanStartTime;
        private bool _bluetoothProblemExists;

        #endregion

        #region Constructor

        public DeviceScanner(DeviceCentral deviceCentral, string name)
        {
            Name = name;
            _deviceCentral = deviceCentral;

            _scanStartTime = DateTime.MinValue;
            _bluetoothProblemExists = false;

            // Until Start is given a list, the scanner covers every type in IOHelper.DeviceTypes;
            // the HashSet constructor copies that sequence, so later changes to the source do not
            // alter this set.
            DeviceTypesToScan = new HashSet<DeviceType>(IOHelper.DeviceTypes);
        }

        #endregion

        #region Methods

        public string Name { get; private set; }

        public bool IsEnabled { get; private set; }

        public DateTime ScanStartTime => _scanStartTime;

        public bool BluetoothProblemExists
        {
            get { return !_deviceCentral.CanDiscoverDevices; }
            set
            {
                _bluetoothProblemExists = value;
                RaisePropertyChanged(nameof(BluetoothProblemExists));
            }
        }

        /// <summary>
        /// Gets or Sets the type of devices to scan for.
        /// </summary>
        public ISet<DeviceType> DeviceTypesToScan { get; private set; }

        /// <summary>
        /// Starts the scan.
        /// </summary>
        public void Start(IEnumerable<DeviceType> deviceTypesToScanFor = null)
        {
            // Passing null keeps the previous set, so a restart without arguments scans for the
            // same types as last time.
            if (deviceTypesToScanFor != null)
            {
                DeviceTypesToScan = new HashSet<DeviceType>(deviceTypesToScanFor);
            }

            // The start time and IsEnabled are set before UpdateScanners, so both are already in
            // place when the central is told to update.
            _scanStartTime = DateTime.Now;
            IsEnabled = true;

            _deviceCentral.UpdateScanners();
        }

        /// <summary>
        /// Stops the scan
        /// </summary>
        public void Stop()
        {
            IsEnabled = false;

            _deviceCentral.UpdateScanners();
        }

        protected override void OnDispose(bool disposing)
        {
            // Base disposal runs first, then the central is told to drop this scanner.
            base.OnDispose(disposing);
            _deviceCentral.DisposeScanner(this);
        }

        #endregion
    }
}
