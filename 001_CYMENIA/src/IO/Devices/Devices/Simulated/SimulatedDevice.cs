/*
 * A device with no hardware behind it: it is valid, fully interrogated and owns its service
 * handlers from construction, and it connects by awaiting OnConnectAsync, which subclasses may
 * override. Connect and Disconnect update the preferred-device list in the configuration when the
 * user asked for the change, and both raise the connection-state event so listeners see the
 * connecting and connected flags move.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.Util;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
	public class SimulatedDevice : AbstractDevice
	{
		public readonly Guid _identifier;
		private readonly string _deviceName;
		private bool _isConnected;
		private bool _isConnecting;

		public SimulatedDevice(string deviceName, Guid deviceIdentifier, DeviceSettingsManager deviceSettings) 
			: base( deviceSettings )
		{
			_identifier = deviceIdentifier;
			_deviceName = deviceName;

		    Information.Update(new DeviceInformationRecord(deviceName, "1", "Simulated Device", "Simulated Device", true));
            // A virtual call from the constructor: a subclass override runs before that subclass's
            // own constructor body, so it must not rely on fields set there.
            OnAddServiceHandlers();

            InterrogationState = DeviceInterrogationState.Completed;
        }

        public override bool IsValid => true;
		public override Guid Identifier => _identifier;
		public override string DisplayName => _deviceName;

        public override bool IsDisconnected => !_isConnected;
        public override bool IsDisconnecting => false;
        public override bool IsConnected => _isConnected;
        public override bool IsConnecting => _isConnecting;

		public override void Connect(bool userAction)
		{
            // A second Connect while one is pending returns without doing anything.
            if (_isConnecting)
            {
                return;
            }

			_isConnecting = true;
			// Raised here so listeners see IsConnecting true, and again in the finally block once
			// it is cleared.
			ThreadHelper.RunOnMainThread(RaiseConnectedStateChanged);

			ThreadHelper.RunOnMainThread(async () =>
			{
				try
				{
					var connected = await OnConnectAsync();
                    _isConnected = connected;

                    if ( _isConnected)
                    {
                        // A user connect marks the device preferred and saves; an automatic
                        // connect keeps the link only if the device is already preferred, and
                        // otherwise disconnects at once without touching the preferences.
                        if ( userAction )
                        {
                            ConfigurationManager.Current.AddPreferredDevice( UniqueIdentifierHash );
                            await ConfigurationManager.SaveAsync();
                        }
                        else if ( !IsPreferredDevice )
                        {
                            Disconnect( false );
                        }
                    }
                }
				catch (Exception ex)
				{
					// Any exception, including one from saving the configuration, becomes an
					// alert; the connected flag keeps whatever was set before the throw.
					ThreadHelper.RunOnMainThread(() =>
					{
						ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "Unexpected error. " + ex.Message) );
					});
				}
                finally
                {
                    _isConnecting = false;
                    ThreadHelper.RunOnMainThread(RaiseConnectedStateChanged);
                }
			});
		}

        /// <summary>
        /// Unlike Connect, this raises the state event directly on the calling thread, and the
        /// configuration save runs unawaited.
        /// </summary>
        public override void Disconnect( bool userAction )
        {
            _isConnected = false;
            _isConnecting = false;

            if ( userAction )
            {
                ConfigurationManager.Current.RemovePreferredDevice( UniqueIdentifierHash );
                ThreadHelper.Forget( ConfigurationManager.SaveAsync() );
            }

            RaiseConnectedStateChanged();
        }

        protected virtual void OnAddServiceHandlers()
        {
        }

        /// <summary>
        /// The default completes at once and reports success.
        /// </summary>
        protected virtual async Task<bool> OnConnectAsync()
		{
            await Task.FromResult(true);
            return true;
		}
	}
}
