/*
 * Treats a peripheral as a device without ever opening a Bluetooth connection; it reads
 * measurements from the manufacturer data in the peripheral's advertisements. Connecting only sets
 * a local flag, starts a companion scanner for heart rate monitors and keeps the preferred-device
 * list in step. While connected, each advertisement update is decoded by ReadMeasurement and
 * raised as a batch through the MoxyAdvertisementHandler added in the constructor. Interrogation
 * completes at once, which the handler requires before it passes on any batch.
 */
using System;
using CYMENIA.Util;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices.DeviceServices.Moxy;
using CYMENIA.Threading;

namespace CYMENIA.IO.Devices
{
    public class MoxyAdvertisementDataDevice : BluetoothDevice
    {
        #region Constructor

        public MoxyAdvertisementDataDevice(IBluetoothPeripheral peripheral, DeviceSettingsManager deviceSettings)
            : base(peripheral, deviceSettings)
        {
            AddServiceHandler(new MoxyAdvertisementHandler(this));
            // Updates arrive through this event for the device's whole life, but they are decoded
            // only while connected.
            peripheral.AdvertisedDataUpdated += Peripheral_AdvertisedDataUpdated;

            Information.Update(new DeviceInformationRecord(peripheral.AdvertisedData.Name, "-", peripheral.Identifier.ToString() ?? "", "Fortiori Design LLC", true));
            // Waiting keeps measurements from being raised until Interrogate marks the device
            // Completed.
            InterrogationState = DeviceInterrogationState.Waiting;

            DeviceCentral deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();
            // A GUID suffix gives each device's scanner a distinct name within the central.
            DeviceScanner = deviceCentral.CreateScanner("Moxy Data Scanner " + Guid.NewGuid().ToString("n"));
        }

        #endregion

        #region Fields

        private bool _isConnected;
        private bool _isConnecting;
        private DeviceScanner _deviceScanner;

        #endregion

        #region Methods

        public DeviceScanner DeviceScanner
        {
            get => _deviceScanner;
            private set => SetProperty(ref _deviceScanner, value);
        }

        public override bool IsValid => true;

        public override string DisplayName
        {
            get { return Peripheral?.DisplayName; }
        }

        public override bool IsDisconnected
        {
            get { return !_isConnected; }
        }

        public override bool IsConnected
        {
            get { return _isConnected; }
        }

        public override bool IsConnecting
        {
            get { return _isConnecting; }
        }

        /// <summary>
        /// No data is exchanged: the state moves straight to Completed, and a preferred device then
        /// connects automatically with userAction false.
        /// </summary>
        public override void Interrogate(TimeSpan maximumInterrogationTime, Action<IDevice> onSuccess)
        {
            InterrogationState = DeviceInterrogationState.InProgress;

            InterrogationState = DeviceInterrogationState.Completed;

            if (IsPreferredDevice)
            {
                Connect(false);
            }
        }

        public override void Connect(bool userAction)
        {
            if (Peripheral == null || IsDisposed) { return; }
            if (!IsDisconnected) { return; }
            // Stops a second Connect from starting while the first is still pending on the main
            // thread.
            if (_isConnecting) { return; }

            LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser = userAction;
            _isConnecting = true;
            ThreadHelper.RunOnMainThread(RaiseConnectedStateChanged);

            ThreadHelper.RunOnMainThread(async () =>
            {

                try
                {
                    // Stale-data removal stays off while connected; Disconnect turns it back on.
                    Peripheral.RemoveStaleAdvertisedData = false;

                    await Task.Delay(100);

                    ChangeConnectedState(true);
                    // One reading is taken immediately, so a value appears without waiting for the
                    // next advertisement update.
                    ReadMeasurement();
                }
                finally
                {
                    _isConnecting = false;
                    ThreadHelper.RunOnMainThread(RaiseConnectedStateChanged);
                }
            });
        }

        public override void Disconnect(bool userAction)
        {
            if (Peripheral == null || IsDisposed) { return; }
            if (!IsConnected) { return; }

            LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser = userAction;

            if (Peripheral != null)
            {
                // CLEAR STALE DATA
                Peripheral.RemoveStaleAdvertisedData = true;
            }

            ChangeConnectedState(false);
        }

        private void ChangeConnectedState(bool connected)
        {
            // NO MORE HANDSHAKING, AUTOMATICALLY CONNECT
            // NO SERVICE DISCOVERY OR CONNECTION, READ DATA FROM ADVERTISEMENT PACKET
            _isConnected = connected;

            _isConnecting = false;

            if (IsConnected)
            {
                LastConnectDisconnectAttempt.LastConnectionWasByUser = LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser;
                LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser = false;
                LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser = false;
                LastConnectDisconnectAttempt.LastDisconnectionWasByUser = false;

                // The companion scanner runs only while connected and covers just heart rate
                // monitors; the disconnect branch stops it.
                DeviceScanner.Start(new[] { DeviceType.HeartRateMonitor });

                if (IsConnected && LastConnectDisconnectAttempt.LastConnectionWasByUser)
                {
                    // Only a connection started by the user adds the device to the preferred list,
                    // so an automatic connect from Interrogate leaves the list as it is.
                    ConfigurationManager.Current.AddPreferredDevice(UniqueIdentifierHash);
                    ThreadHelper.Forget(ConfigurationManager.SaveAsync());
                }

                NotifyServiceUpdated(GetServiceHandler<MoxyAdvertisementHandler>());
            }
            else if (!IsConnected)
            {
                LastConnectDisconnectAttempt.LastDisconnectionWasByUser = LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser;
                LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser = false;
                LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser = false;

                DeviceScanner.Stop();

                // In the same way, only a user disconnect of a preferred device removes it from
                // the list.
                if (LastConnectDisconnectAttempt.LastDisconnectionWasByUser && IsPreferredDevice)
                {
                    ConfigurationManager.Current.RemovePreferredDevice(UniqueIdentifierHash);
                    ThreadHelper.Forget(ConfigurationManager.SaveAsync());
                }
            }

            RaiseConnectedStateChanged();
        }

        private void Peripheral_AdvertisedDataUpdated(object sender, BluetoothPeripheralEventArgs e)
        {
            if (IsConnected)
            {
                ReadMeasurement();
            }
        }

        private void ReadMeasurement()
        {
            byte[] data = Peripheral?.AdvertisedData?.ManufacturerData;

            // Eight bytes are needed for four 16-bit words; shorter or missing data is ignored.
            if (data != null && data.Length >= 8)
            {
                int offset = 0;

                // The first two words are read and discarded; only the offset moves past them.
                BitConverter.ToUInt16(data, offset);
                offset += 2;

                BitConverter.ToUInt16(data, offset);
                offset += 2;

                ushort rawWord = BitConverter.ToUInt16(data, offset);
                // The third word is scaled by 0.1 and rounded to two places, then bounded by 0.1
                // and 100 through MathUtil.Clamp; a word of 523 gives 52.3.
                float tHb = MathUtil.Clamp(0.1f, (float)Math.Round((rawWord * 0.1f), 2), 100f);
                offset += 2;

                rawWord = BitConverter.ToUInt16(data, offset);
                // The fourth word is divided by 100 and rounded, then bounded by 0.01 and 3199; a
                // word of 6250 gives 62.5.
                float deltatHb = MathUtil.Clamp(0.01f, (float)Math.Round(rawWord / 100.0f, 2), 3199f);

                MoxyAdvertisementHandler serviceHandler = GetServiceHandler<MoxyAdvertisementHandler>();

                // A batch is raised only if both values pass IsValidMeasurement. It carries tHb as
                // THb and the fourth-word value as SmO2, and the handler still drops it unless the
                // device is connected and interrogation has completed.
                if (MoxyMeasurementHelper.IsValidMeasurement(tHb, deltatHb))
                {
                    MeasurementValueBatch batch = serviceHandler.CreateMeasurementBatch();

                    batch.Add(MeasurementType.THb, tHb);
                    batch.Add(MeasurementType.SmO2, deltatHb);

                    serviceHandler.RaiseMeasurementReceived(batch);
                }
            }
        }

        protected override void OnDispose(bool disposing)
        {
            if (Peripheral != null)
            {
                Peripheral.AdvertisedDataUpdated -= Peripheral_AdvertisedDataUpdated;
            }

            if (DeviceScanner != null)
            {
                // Disposing the scanner also removes it from the DeviceCentral that created it.
                DeviceScanner.Dispose();
            }

            base.OnDispose(disposing);
        }

        #endregion
    }
}
