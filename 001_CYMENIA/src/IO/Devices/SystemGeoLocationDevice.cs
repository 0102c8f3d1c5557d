/*
 * Exposes the phone's location service as a device with a fixed identifier and a single
 * GeoLocationHandler. It is marked fully interrogated at construction, so measurements can pass as
 * soon as it counts as connected. Connect asks the handler whether location is available, sets the
 * connected flag from that answer and alerts the user when location is unavailable.
 * Preferred-device entries are added or removed only on user actions.
 */
using System;
using CYMENIA.BaseTypes;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices.DeviceServices.Geo;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.IO.Devices
{
    public class SystemGeoLocationDevice : AbstractDevice
    {
        #region Constructor

        public SystemGeoLocationDevice(DeviceSettingsManager deviceSettings)
            : base(deviceSettings)
        {
            Information.Update(new DeviceInformationRecord("GPS Device", "1", "System Provided GPS", "System Provided GPS", true));
            AddServiceHandler(new GeoLocationHandler(this));

            InterrogationState = DeviceInterrogationState.Completed;
        }
        #endregion

        #region Fields

        public static readonly Guid SystemIdentifier = new Guid("51480a3c-c287-4ec1-9bfc-62abbfb632a4");
        private bool _isConnected;
        private bool _isConnecting;

        #endregion

        #region Methods

        public override bool IsValid => true;

        public override Guid Identifier => SystemIdentifier;

        public override string DisplayName => "GeoLocation (GPS)";

        public override bool IsDisconnected => !_isConnected;

        public override bool IsDisconnecting => false;

        public override bool IsConnected => _isConnected;

        public override bool IsConnecting => _isConnecting;

        public object Peripheral
        {
            get { return null; }
        }
        #endregion

        #region Methods

        public override void Connect(bool userAction)
        {
            // A pending connect blocks another one, but an already connected device can be
            // connected again.
            if (_isConnecting) { return; }

            _isConnecting = true;
            ThreadHelper.RunOnMainThread(RaiseConnectedStateChanged);
            ThreadHelper.RunOnMainThread(async () =>
            {
                try
                {
                    bool available = await GetServiceHandler<GeoLocationHandler>().CheckLocationAvailable();

                    _isConnected = available;
                    // When location is unavailable the method returns early, yet the finally block
                    // still clears _isConnecting and raises the state change.
                    if (!_isConnected)
                    {
                        ThreadHelper.RunOnMainThread(() =>
                        {
                            ThreadHelper.Forget(UIHelper.ShowAlertAsync("Location not available", "Please enable location services for this application. This can be done in the phone settings. ", "OK"));
                        });

                        return;
                    }

                    // If Disconnect ran during the await, it cleared _isConnecting, so a late
                    // availability answer does not reconnect the device.
                    if (!_isConnecting) { _isConnected = false; }

                    if (_isConnected)
                    {
                        if (userAction)
                        {
                            ConfigurationManager.Current.AddPreferredDevice(UniqueIdentifierHash);
                            await ConfigurationManager.SaveAsync();
                        }
                        else
                        {
                            // An automatic connect of a device the user has not preferred is
                            // undone at once, and the preferred list is left untouched.
                            if (!IsPreferredDevice)
                            {
                                Disconnect(false);
                            }
                        }
                    }
                }
                catch(Exception ex)
                {
                    // An exception from the availability check leaves _isConnected unchanged and
                    // shows the exception's message to the user.
                    ThreadHelper.RunOnMainThread(() =>
                    {
                        ThreadHelper.Forget(UIHelper.ShowAlertAsync("Location not available", "Please enable location services for this application. " + ex.Message, "OK"));
                    });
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
            _isConnected = false;
            _isConnecting = false;

            // Only a user disconnect removes the device from the preferred list; the automatic
            // disconnect inside Connect passes false.
            if (userAction)
            {
                ConfigurationManager.Current.RemovePreferredDevice(UniqueIdentifierHash);
                ThreadHelper.Forget(ConfigurationManager.SaveAsync());
            }

            RaiseConnectedStateChanged();
        }

        #endregion
    }
}
