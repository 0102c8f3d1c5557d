/*
 * Wraps an Android BluetoothDevice as a cross-platform peripheral. It owns one GATT handle at a
 * time and a BleGattExecutor that queues GATT operations, and it is the executor's listener for
 * connection, discovery, characteristic and RSSI callbacks. Connect opens the native link, sets
 * the state to Connecting and waits on a TaskCompletionSource. The State setter completes that
 * source on Connected and cancels it on Disconnected; if the wait ends without a connection, the
 * link is torn down. Discovered services become cached BluetoothService proxies in _services under
 * _sync, and characteristic callbacks reach those proxies by UUID lookup. Every callback first
 * checks that its handle is the current _gatt, so callbacks from a handle that was already cleared
 * are ignored.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Runtime;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;
using CYMENIA.IO;
using CYMENIA.IO.Bluetooth;
using CYMENIA.Threading;

namespace CYMENIA.Android.IO.Bluetooth
{
	public sealed class BluetoothPeripheral : BaseObservableObject, IBluetoothPeripheral, IBluetoothPeripheralAndroid, BleExecutorListener
	{
		private BluetoothDevice _nativePeripheral;
		private BluetoothPeripheralAdvertisementData _advertisedData;
		private BluetoothPeripheralState _state;
		private string _name;
		private string _displayName;
		private BluetoothPeripheralSignalStength _signalStrength;
		/// <summary>
		/// Current GATT connection handle. It is null when no link exists and is reset to null by
		/// ClearGatt, and every operation and callback checks it first.
		/// </summary>
		private GattHandle _gatt;
		/// <summary>
		/// Created once with this object as its listener, then attached to each new handle in
		/// Connect. Reads, writes, notification changes and discovery are queued on it and run by
		/// Execute.
		/// </summary>
		private BleGattExecutor _executor;
		/// <summary>
		/// Filter set by DiscoverServices. A null or empty array accepts every discovered service.
		/// </summary>
		private Guid[] _discoverServiceIdentifiers;
		/// <summary>
		/// The pending connect attempt. OnStateChanged completes it with true on Connected, and
		/// Disconnected, Disconnect or a newer Connect cancel it. The timeout continuation compares
		/// against it to tell whether its own attempt is still the current one.
		/// </summary>
		private TaskCompletionSource<bool> _connectCompletion;

		private readonly TimeSpan _connectTimeoutInterval = DeviceConstants.DeviceConnectTimeout;
		/// <summary>
		/// Guards _services and the GATT teardown. Locks nest on the same thread
		/// (FindCharacteristic into FindService, ClearGatt into ClearServices), which the Monitor
		/// lock allows.
		/// </summary>
		private object _sync = new object();
		private readonly ObservableCollection<IBluetoothService> _services = new ObservableCollection<IBluetoothService>();
		private LastConnectDisconnectAttemptState _lastConnectDisconnectState;

		public event EventHandler<BluetoothPeripheralEventArgs> ServicesDiscovered;
		public event EventHandler<BluetoothPeripheralStateChangedEventArgs> StateChanged;
		public event EventHandler<BluetoothPeripheralEventArgs> AdvertisedDataUpdated;
		public event EventHandler<BluetoothPeripheralSignalStrengthChangedEventArgs> SignalStrengthChanged;
		public event EventHandler<BluetoothPeripheralErrorEventArgs> ErrorReceived;

		public BluetoothPeripheral(BluetoothDevice nativeDevice, BluetoothPeripheralAdvertisementData advertisementData)
		{
			_nativePeripheral = nativeDevice;
			_executor = new BleGattExecutor(this);
			_lastConnectDisconnectState = new LastConnectDisconnectAttemptState();
			Services = new ReadOnlyObservableCollection<IBluetoothService>(_services);
			Identifier = BluetoothHelper.ParseAndroidUniveralUniqueIdentifier(nativeDevice.Address);
			SignalStrength = BluetoothPeripheralSignalStength.None;
			RemoveStaleAdvertisedData = true;
			Name = nativeDevice.Name;
			// Set last, after Name. A non-null value triggers OnAdvertisementDataUpdated, which
			// converts the advertised RSSI into SignalStrength.
			AdvertisedData = advertisementData;
		}


		public Guid Identifier { get; private set; }

		public BluetoothPeripheralAdvertisementData AdvertisedData
		{
			get => _advertisedData;
			set
			{
				// Assigning an equal value raises no update; InvalidateAdvertisementData forces
				// one instead.
				if (_advertisedData != value)
				{
					_advertisedData = value;

					OnAdvertisementDataUpdated();
				}
			}
		}

		public string Name
		{
			get => _name;
			private set
			{
				// Display name is recomputed only when SetProperty reports a change.
				if (SetProperty(ref _name, value))
				{
					UpdateDisplayName();
				}
			}
		}

		public string DisplayName
		{
			get => _displayName;
			private set
			{
				if (_displayName != value)
				{
					_displayName = value;
					NotifyPropertyChanged(nameof(DisplayName));
				}
			}
		}

		public BluetoothPeripheralSignalStength SignalStrength
		{
			get => _signalStrength;
			set
			{
				// The old value is captured before SetProperty overwrites the field, so the event
				// can carry both values.
				var oldValue = _signalStrength;

				if (SetProperty(ref _signalStrength, value))
				{
					OnSignalStengthChanged(value, oldValue);
				}
			}
		}

		public ILastConnectDisconnectAttemptState LastConnectDisconnectAttempt => _lastConnectDisconnectState;
		public object NativePeripheral => _nativePeripheral;
		public BluetoothDevice BluetoothDevice => _nativePeripheral;
		public IReadOnlyCollection<IBluetoothService> Services { get; }

		public BluetoothPeripheralState State
		{
			get => _state;
			set
			{
				// The old state is captured for the event; OnStateChanged also settles or cancels
				// the pending connect attempt.
				var oldState = _state;

				if (SetProperty(ref _state, value))
				{
					OnStateChanged(value, oldState);
				}
			}
		}
		public bool RemoveStaleAdvertisedData { get; set; }

		/// <summary>
		/// Returns false when disposed or already Connecting, Connected or Disconnecting. True
		/// means only that a native connect request was issued; the outcome arrives through
		/// StateChanged.
		/// </summary>
		public bool Connect(bool userAction)
		{
			if (IsDisposed)
			{
				return false;
			}

			var state = State;

			if (state == BluetoothPeripheralState.Disconnecting ||
				state == BluetoothPeripheralState.Connecting ||
				state == BluetoothPeripheralState.Connected)
			{
				return false;
			}

			// Records whether the user started this attempt. OnStateChanged copies it into
			// LastConnectionWasByUser once Connected is reached.
			LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser = userAction;
			LastConnectDisconnectAttempt.LastConnectionWasByUser = false;
			LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser = false;
			LastConnectDisconnectAttempt.LastDisconnectionWasByUser = false;

			// Cancelling the previous attempt makes its timeout continuation see a different
			// _connectCompletion, so it returns without disconnecting the new attempt.
			var completion = _connectCompletion;
			completion?.TrySetCanceled();
			completion = _connectCompletion = new TaskCompletionSource<bool>();

			// Drops any old handle and detaches the service proxies, so a fresh native connection
			// is opened below.
			ClearGatt();

			// The state moves to Connecting before the native call, so a second Connect is
			// rejected by the check above.
			OnConnecting();

			if (_gatt == default)
			{
				// autoConnect is false, and the executor is passed as the native GATT callback.
				var g = BluetoothDevice?.ConnectGatt(Plugin.CurrentActivity.CrossCurrentActivity.Current.AppContext, false, _executor);
				if (g != null)
				{
					_gatt = new GattHandle(g);
					_executor.AttachGatt(_gatt);
				}
			}

			// With no handle, or when its Connect returns false, the attempt is cancelled and the
			// state is forced to Disconnected, which also clears the handle.
			if (_gatt == default || !_gatt.Connect())
			{
				completion?.TrySetCanceled();

				OnDisconnected();

				return false;
			}

			//wait for connect flow to be completed
			ThreadHelper.TimeoutAfter(completion.Task, _connectTimeoutInterval).ContinueWith(task =>
			{
				// A faulted wait is only logged and leads to no disconnect.
				if (task.IsFaulted)
				{
					Log.Error($"BluetoothCentral: connecting to peripheral '{DisplayName}' {(userAction ? "(invoked by user)" : string.Empty)} faulted", null);
				}
				else if (task.IsCanceled || task.IsCompleted)
				{
					// A cancelled or finished wait disconnects only if this attempt is still
					// current and the peripheral never reached Connected. Example: attempt A is
					// superseded by attempt B, so A's continuation finds _connectCompletion is B's
					// source and returns.
					if (State == BluetoothPeripheralState.Connected || _connectCompletion != completion)
					{
						return;
					}

					Disconnect(false);
				}
			});

			return true;
		}

		/// <summary>
		/// No-op when disposed, when there is no handle, or when already Disconnected or
		/// Disconnecting.
		/// </summary>
		public void Disconnect(bool userAction)
		{
			if (IsDisposed)
			{
				return;
			}

			if (_gatt == default)
			{
				return;
			}

			var state = State;
			if (state == BluetoothPeripheralState.Disconnected ||
				state == BluetoothPeripheralState.Disconnecting)
			{
				return;
			}

			// Observers see Disconnecting first; the finally block guarantees Disconnected even if
			// teardown throws.
			OnDisconnecting();

			try
			{
				LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser = false;
				LastConnectDisconnectAttempt.LastConnectionWasByUser = false;
				LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser = userAction;
				LastConnectDisconnectAttempt.LastDisconnectionWasByUser = false;

				// A pending Connect ends now rather than at its timeout.
				_connectCompletion?.TrySetCanceled();

				ClearGatt();
			}
			catch (Exception ex)
			{
				Log.Error($"BluetoothPeripheral disconnect error: {ex.Message}", ex);
			}
			finally
			{
				// Entering Disconnected makes OnStateChanged copy the disconnection-attempt flag
				// into LastDisconnectionWasByUser.
				OnDisconnected();
			}
		}

		public void DiscoverServices(params Guid[] serviceIdentifiers)
		{
			if (IsDisposed)
			{
				return;
			}

			// The filter is stored even when not connected, but discovery is only requested while
			// Connected with a live handle.
			_discoverServiceIdentifiers = serviceIdentifiers;

			if (_gatt != default && State == BluetoothPeripheralState.Connected)
			{
				_executor.DiscoverServices();

				_executor.Execute();
			}
		}

		/// <summary>
		/// Builds or refreshes the service proxies from the handle's native services, then always
		/// raises ServicesDiscovered, even when there are no services or on error.
		/// </summary>
		private void OnServicesDiscovered(BluetoothError err)
		{
			if (IsDisposed)
			{
				return;
			}

			// Only a warning is logged when no services exist. A failed discovery that still lists
			// services adds nothing, but the event still fires.
			if (_gatt == default || _gatt.Services == null || _gatt.Services.Count == 0)
			{
				//this is not an core error since we might have set the discovery identifiers to be empty or has none available

				Log.Warning($"BluetoothPeripheral: '{DisplayName}' discovered no services");
			}
			else if (err.IsSuccess)
			{
				foreach (var gattService in _gatt.Services)
				{
					var serviceId = BluetoothHelper.ParseUniveralUniqueIdentifier(gattService.Uuid.ToString());

					// Example: with filter {A} and discovered services {A, B}, only A gets a
					// proxy. Proxies already cached are not removed here.
					if (_discoverServiceIdentifiers == default || _discoverServiceIdentifiers.Length == 0 || _discoverServiceIdentifiers.Contains(serviceId))
					{
						lock (_sync)
						{
							var service = _services.FirstOrDefault(x => x.Identifier == serviceId) as BluetoothService;

							if (service != default)//we have it cached, just update the native service
							{
								// A cached proxy is replaced when it is disposed or tied to
								// another peripheral or native device. Otherwise it receives the
								// new native service, so subscribers keep the same proxy object
								// across reconnects.
								if (service.IsDisposed || service.Peripheral.IsDisposed || service.Peripheral != this || service.Peripheral.NativePeripheral != NativePeripheral)
								{
									_services.Remove(service);
									
									service.Dispose();

									service = null;
								}
								else
								{
									service.AttachNativeService(gattService);
								}
							}

							if (service == null)//create it
							{
								service = new BluetoothService(this, gattService);
								_services.Add(service);
							}
						}
					}
				}
			}

			ServicesDiscovered?.Invoke(this, new BluetoothPeripheralEventArgs(this));
		}

		/// <summary>
		/// Notify is preferred when a characteristic supports both modes. If it supports neither,
		/// nothing is queued, yet the method still returns true. The result arrives via
		/// OnCharacteristicNotifyChanged.
		/// </summary>
		public bool EnableCharacteristicNotification(BluetoothGattCharacteristic characteristic)
		{
			if (IsDisposed)
			{
				return false;
			}

			if (_gatt == default)
			{
				return false;
			}

			if (((int)characteristic.Properties & (int)GattProperty.Notify) != 0)
			{
				_executor.EnableNotification(characteristic, true, false);
			}
			else if (((int)characteristic.Properties & (int)GattProperty.Indicate) != 0)
			{
				_executor.EnableNotification(characteristic, true, true);
			}

			_executor.Execute();

			return true;
		}

		public bool ReadCharacteristicValue(BluetoothGattCharacteristic characteristic)
		{
			if (IsDisposed)
			{
				return false;
			}

			if (_gatt == default)
			{
				return false;
			}

			// Returning true means only that the read was queued; the value arrives via
			// OnCharacteristicRead.
			_executor.Read(characteristic);

			_executor.Execute();

			return true;
		}

		public bool WriteCharacteristicValue(BluetoothGattCharacteristic characteristic, byte[] value)
		{
			if (IsDisposed)
			{
				return false;
			}

			if (_gatt == default)
			{
				return false;
			}

			// Completion is reported via OnCharacteristicWrite.
			_executor.Write(characteristic, value);
			_executor.Execute();

			return true;
		}

		/// <summary>
		/// we need to do this to prevent keeping native references in POR
		/// </summary>
		/// <returns>The service.</returns>
		/// <param name="gattService">Gatt service.</param>
		private BluetoothService FindService(BluetoothGattService gattService)
		{
			lock (_sync)
			{
				// Matches on the parsed UUID. The result is null and logged when no proxy is
				// cached, for example for a service outside the discovery filter.
				var serviceIdentifier = BluetoothHelper.ParseUniveralUniqueIdentifier(gattService.Uuid.ToString());

				var s = _services.FirstOrDefault(x => x.Identifier == serviceIdentifier) as BluetoothService;

				if (s == null)
				{
                    Log.Error($"BluetoothPeripheral: '{DisplayName}' could not find cached peripheral service proxy for '{serviceIdentifier}'", null);
                }

                return s;
			}
		}

		/// <summary>
		/// we need to do this to prevent keeping native references in POR
		/// </summary>
		/// <returns>The characteristic.</returns>
		/// <param name="nativeCharacteristic">Native characteristic.</param>
		private BluetoothCharacteristic FindCharacteristic(BluetoothGattCharacteristic nativeCharacteristic)
		{
			BluetoothCharacteristic r = default;

			lock (_sync)
			{
				var s = FindService(nativeCharacteristic.Service);

				if (s != null)
				{
					var characteristicIdentifier = BluetoothHelper.ParseUniveralUniqueIdentifier(nativeCharacteristic.Uuid.ToString());

					// Searched only within the owning service's proxy; a missing characteristic is
					// logged and returns null.
					r = s.Characteristics.FirstOrDefault(x => x.Identifier == characteristicIdentifier) as BluetoothCharacteristic;

					if (r == null)
					{
						Log.Error($"BluetoothPeripheral: '{DisplayName}' could not find cached peripheral service characteristic proxy for '{characteristicIdentifier}'", null);
					}
				}
			}

			return r;
		}

		/// <summary>
		/// Detaches native services from every proxy. ClearGatt passes false for both flags to keep
		/// the proxies cached for reuse, while OnDispose passes true to dispose and remove them.
		/// </summary>
		private void ClearServices(bool remove = true, bool dispose = true)
		{
			lock (_sync)
			{
				foreach (var service in _services)
				{
					var svc = service as BluetoothService;

					svc?.AttachNativeService(default);

					if (dispose)
					{
						service.Dispose();
					}
				}

				if (remove)
				{
					_services.Clear();
				}
			}
		}

		private void ClearGatt()
		{
			// _gatt is checked again inside the lock, because another thread may clear it in
			// between.
			if (_gatt != default)
			{
				lock (_sync)
				{
					ClearServices(false, false);

					if (_gatt != default)
					{
						try
						{
							// The executor queue is cleared before the handle it targets is
							// disposed. The finally block nulls _gatt even if Dispose throws.
							_executor.Clear();
							_gatt.Dispose();
						}
						catch (Exception ex)
						{
							Log.Error($"BluetoothDevice ClearGatt: {ex.Message}", ex);
						}
						finally
						{
							_gatt = default;
						}
					}
				}

				GC.Collect();
			}
		}

		protected override void OnDispose(bool disposing)
		{
			base.OnDispose(disposing);

			// Handlers are dropped first, so the state change during teardown below reaches no
			// subscriber.
			ServicesDiscovered = null;
			AdvertisedDataUpdated = null;
			StateChanged = null;
			SignalStrengthChanged = null;
			ErrorReceived = null;

			if (disposing)
			{
				try
				{
					ClearGatt();

					ClearServices(true, true);

					if (_nativePeripheral != default)
					{
						var native = _nativePeripheral;
						_nativePeripheral = default;
						// The native device is released on the main thread, and any exception from
						// it is swallowed.
						ThreadHelper.RunOnMainThread(() =>
						{
							try
							{
								native.Dispose();
							}
							catch (Exception)
							{
							}
						});
					}
				}
				finally
				{
					OnDisconnected();
				}
			}
		}

		/// <summary>
		/// Fallback order is Name, then the advertised name, then the device address. Example: a
		/// null Name with advertised name "X" gives "X"; with both empty, the address is used.
		/// </summary>
		private void UpdateDisplayName()
		{
			DisplayName = Name;

			if (string.IsNullOrEmpty(DisplayName) && AdvertisedData != null && !string.IsNullOrEmpty(AdvertisedData.Name))
			{
				DisplayName = AdvertisedData?.Name;
			}

			if (string.IsNullOrEmpty(DisplayName))
			{
				DisplayName = BluetoothDevice?.Address.ToString();
			}
		}

		public void InvalidateAdvertisementData()
		{
			OnAdvertisementDataUpdated();
		}

		internal void OnAdvertisementDataUpdated()
		{
			if (IsDisposed)
			{
				return;
			}

			// Only fills an empty display name, so advertisements never override a known name.
			if (string.IsNullOrEmpty(DisplayName))
			{
				UpdateDisplayName();
			}

			// RSSI is mapped to a strength bucket, which raises SignalStrengthChanged only when
			// the bucket changes.
			if (AdvertisedData != null) UpdateReadRssi(AdvertisedData.Rssi);

			AdvertisedDataUpdated?.Invoke(this, new BluetoothPeripheralEventArgs(this));
		}

		private void OnSignalStengthChanged(BluetoothPeripheralSignalStength newSignalStrength, BluetoothPeripheralSignalStength oldSignalStength)
		{
			SignalStrengthChanged?.Invoke(this, new BluetoothPeripheralSignalStrengthChangedEventArgs(this, newSignalStrength, oldSignalStength));
		}

		internal void OnConnecting()
		{
			State = BluetoothPeripheralState.Connecting;
		}

		internal void OnConnected()
		{
			State = BluetoothPeripheralState.Connected;
		}

		internal void OnFailedToConnect()
		{
			State = BluetoothPeripheralState.Disconnected;
		}

		internal void OnDisconnecting()
		{
			// Already Disconnected is not moved back to Disconnecting.
			if (State != BluetoothPeripheralState.Disconnected)
			{
				State = BluetoothPeripheralState.Disconnecting;
			}
		}

		internal void OnDisconnected()
		{
			// Also clears the handle, so every path to Disconnected (native callback, failed
			// connect, Disconnect, dispose) releases the GATT connection.
			State = BluetoothPeripheralState.Disconnected;

			ClearGatt();
		}

		private void OnErrorReceived(BluetoothError err)
		{
			ErrorReceived?.Invoke(this, new BluetoothPeripheralErrorEventArgs(this, err));
		}

		private void OnStateChanged(BluetoothPeripheralState newState, BluetoothPeripheralState oldState)
		{
			if (newState == BluetoothPeripheralState.Connected)
			{
				// On Connected, the attempt flag becomes the connection flag, and the pending
				// connect completes with true.
				LastConnectDisconnectAttempt.LastConnectionWasByUser = LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser;
				LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser = false;
				LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser = false;
				LastConnectDisconnectAttempt.LastDisconnectionWasByUser = false;

				_connectCompletion?.TrySetResult(true);
			}
			else if (newState == BluetoothPeripheralState.Disconnected)
			{
				// On Disconnected, the attempt flag becomes the disconnection flag, and any
				// pending connect is cancelled.
				LastConnectDisconnectAttempt.LastDisconnectionWasByUser = LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser;
				LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser = false;
				LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser = false;

				_connectCompletion?.TrySetCanceled();
			}

			StateChanged?.Invoke(this, new BluetoothPeripheralStateChangedEventArgs(this, newState, oldState));
		}

		public void UpdateReadRssi(int rssi)
		{
			SignalStrength = BluetoothPeripheralSignalStengthUtil.FromRSSI(rssi);
		}

		public void OnConnectionStateChange(GattHandle gatt, BluetoothError err, [GeneratedEnum] ProfileState newState)
		{
			if (IsDisposed)
			{
				return;
			}

			if (!CheckIsCorrectGatt(gatt))
			{
				return;
			}

			// A native Disconnecting state matches no case and is ignored.
			switch (newState)
			{
				case ProfileState.Connected:

					// A Connected report carrying an error is treated as a disconnect.
					if (!err.IsSuccess)
					{
						//problem connecting over wire
						OnDisconnected();
					}
					else
					{
						OnConnected();
					}
					break;
				case ProfileState.Connecting:

					OnConnecting();
					break;
				case ProfileState.Disconnected:

					OnDisconnected();
					break;
			}
		}

		public void OnServicesDiscovered(GattHandle gatt, BluetoothError err)
		{
			if (IsDisposed)
			{
				return;
			}

			if (!CheckIsCorrectGatt(gatt))
			{
				return;
			}

			OnServicesDiscovered(err);
		}

		public void OnCharacteristicRead(GattHandle gatt, BluetoothGattCharacteristic nativeCharacteristic, BluetoothError err, byte[] newValue)
		{
			if (IsDisposed)
			{
				return;
			}

			if (!CheckIsCorrectGatt(gatt))
			{
				return;
			}

			// The native characteristic is mapped to its cached proxy. With no proxy, the value is
			// dropped after FindCharacteristic logs it.
			var characteristic = FindCharacteristic(nativeCharacteristic);

			characteristic?.OnReadValue(newValue, err);
		}

		public void OnCharacteristicChanged(GattHandle gatt, BluetoothGattCharacteristic nativeCharacteristic, BluetoothError err, byte[] newValue)
		{
			if (IsDisposed)
			{
				return;
			}

			if (!CheckIsCorrectGatt(gatt))
			{
				return;
			}

			var characteristic = FindCharacteristic(nativeCharacteristic);

			characteristic?.OnValueUpdated(newValue, err);
		}

		public void OnCharacteristicWrite(GattHandle gatt, BluetoothGattCharacteristic nativeCharacteristic, BluetoothError err)
		{
			if (IsDisposed)
			{
				return;
			}

			if (!CheckIsCorrectGatt(gatt))
			{
				return;
			}

			var characteristic = FindCharacteristic(nativeCharacteristic);

			characteristic?.OnWroteValue(err);
		}

		public void OnCharacteristicNotifyChanged(GattHandle gatt, BluetoothGattCharacteristic nativeCharacteristic, BluetoothError err)
		{
			if (IsDisposed)
			{
				return;
			}

			if (!CheckIsCorrectGatt(gatt))
			{
				return;
			}

			var characteristic = FindCharacteristic(nativeCharacteristic);

			characteristic?.OnNotificationStateUpdated(err);
		}

		public void OnDescriptorRead(GattHandle gatt, BluetoothGattDescriptor descriptor, BluetoothError err)
		{
		}

		public void OnReadRemoteRssi(GattHandle gatt, Int32 rssi, BluetoothError err)
		{
			if (IsDisposed)
			{
				return;
			}

			if (!CheckIsCorrectGatt(gatt))
			{
				return;
			}

			// Remote RSSI reads update SignalStrength the same way advertisements do.
			UpdateReadRssi(rssi);
		}

		/// <summary>
		/// sanity check to verify first that this gatt null object
		/// was the one that had its callback called
		/// </summary>
		/// <returns><c>true</c>, if is correct gatt was checked, <c>false</c> otherwise.</returns>
		/// <param name="gatt">Gatt.</param>
		private bool CheckIsCorrectGatt(GattHandle gatt)
		{
			// Rejects callbacks when either handle is missing or disposed, when the handle is not
			// the current _gatt, or when its address differs from this device's address.
			if (BluetoothDevice == default ||
				_gatt == default || gatt == default || _gatt.IsDisposed || gatt.IsDisposed ||
				gatt != _gatt || !gatt.Address.Equals(BluetoothDevice.Address))
			{
				return false;
			}

			return true;
		}
	}
}
