/*
 * Wraps an Android BluetoothDevice as a peripheral that tracks connection state, names, signal
 * strength and discovered services, and turns GATT callbacks into its own events and into calls on
 * its service and characteristic proxies. Connect opens a GATT connection with the executor as
 * callback, wraps it in a GattHandle and attaches it to the executor; a per-attempt completion
 * with a timeout disconnects if Connected is never reached. Reads, writes, notification changes
 * and service discovery are queued on the executor, then Execute is called. Results come back
 * through the listener methods at the end, which drop any callback whose handle is not the current
 * one. _sync guards the services collection and GATT teardown.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Android.Runtime;
using Plugin.CurrentActivity;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;
using CYMENIA.IO;
using CYMENIA.IO.Bluetooth;
using CYMENIA.Threading;

namespace CYMENIA.Android.IO.Bluetooth.Android16
{
	public class BluetoothPeripheralAndroid16 : BaseObservableObject,
		IBluetoothPeripheral, IBluetoothPeripheralAndroid, BleExecutorListener
	{
		#region Fields

		/// <summary>
		/// Set to null on disposal, after which BluetoothDevice and NativePeripheral return null
		/// and CheckIsCorrectGatt rejects every callback.
		/// </summary>
		private BluetoothDevice _nativePeripheral;
		private BluetoothPeripheralAdvertisementData _advertisedData;
		private BluetoothPeripheralState _state;
		private readonly TimeSpan _connectTimeoutInterval = DeviceConstants.DeviceConnectTimeout;
		/// <summary>
		/// Guards _services and GATT teardown; FindCharacteristic takes it and then calls
		/// FindService, which takes it again on the same thread.
		/// </summary>
		private object _sync = new object();
		string _name, _displayName;
		BluetoothPeripheralSignalStength _signalStrength;
		/// <summary>
		/// Current connection handle, null while no connection exists; callbacks must carry this
		/// exact handle to be processed.
		/// </summary>
		GattHandle _gatt;
		/// <summary>
		/// Created once with this object as listener and reused across connections: AttachGatt on
		/// each connect, Clear on each teardown.
		/// </summary>
		BleGattExecutorAndroid16 _executor;
		/// <summary>
		/// Service filter for the next discovery result; null or empty accepts every service.
		/// </summary>
		Guid[] _discoverServiceIdentifiers;
		/// <summary>
		/// One per connect attempt: set to true when State becomes Connected, cancelled on
		/// Disconnected, on Disconnect or when a newer attempt starts.
		/// </summary>
		TaskCompletionSource<bool> _connectCompletion;

		readonly ObservableCollection<IBluetoothService> _services = new ObservableCollection<IBluetoothService>();
		LastConnectDisconnectAttemptState _lastConnectDisconnectState;

		#endregion

		#region Events

		public event EventHandler<BluetoothPeripheralEventArgs> ServicesDiscovered;
		public event EventHandler<BluetoothPeripheralStateChangedEventArgs> StateChanged;
		public event EventHandler<BluetoothPeripheralEventArgs> AdvertisedDataUpdated;
		public event EventHandler<BluetoothPeripheralSignalStrengthChangedEventArgs> SignalStrengthChanged;
		public event EventHandler<BluetoothPeripheralErrorEventArgs> ErrorReceived;

		#endregion

		#region Constructor

		/// <summary>
		/// Name is assigned before AdvertisedData, so the first display name is computed while
		/// AdvertisedData is still null.
		/// </summary>
		public BluetoothPeripheralAndroid16(BluetoothDevice nativeDevice, BluetoothPeripheralAdvertisementData advertisementData)
		{
			_nativePeripheral = nativeDevice;
			_executor = new BleGattExecutorAndroid16(this);
			_lastConnectDisconnectState = new LastConnectDisconnectAttemptState();
			Services = new ReadOnlyObservableCollection<IBluetoothService>(_services);
			Identifier = BluetoothHelper.ParseAndroidUniveralUniqueIdentifier(nativeDevice.Address);
			SignalStrength = BluetoothPeripheralSignalStength.None;
			RemoveStaleAdvertisedData = true;
			Name = nativeDevice.Name;
			AdvertisedData = advertisementData;
		}

		#endregion

		#region IBluetoothPeripheral Members

		public Guid Identifier { get; private set; }

		/// <summary>
		/// Assigning the same value again does nothing; InvalidateAdvertisementData forces the
		/// update when the object was changed in place.
		/// </summary>
		public BluetoothPeripheralAdvertisementData AdvertisedData
		{
			get => _advertisedData;
			set
			{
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

		/// <summary>
		/// The old value is read before SetProperty overwrites the field, so the event carries both
		/// values.
		/// </summary>
		public BluetoothPeripheralSignalStength SignalStrength
		{
			get => _signalStrength;
			set
			{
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
				var oldValue = _state;
				if (SetProperty(ref _state, value))
				{
					OnStateChanged(value, oldValue);
				}
			}
		}

		public bool RemoveStaleAdvertisedData { get; set; }

		/// <summary>
		/// Returns true once a GATT handle exists and the attempt has started, not when connected;
		/// returns false when disposed, when already connecting, connected or disconnecting, or
		/// when ConnectGatt returns null.
		/// </summary>
		public bool Connect(bool userAction)
		{
			if (IsDisposed) return false;

			if (State != BluetoothPeripheralState.Disconnecting && State != BluetoothPeripheralState.Connecting && State != BluetoothPeripheralState.Connected)
			{
				// Records who started this attempt and clears the outcome flags; OnStateChanged
				// later moves the attempt flag into the outcome flag.
				LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser = userAction;
				LastConnectDisconnectAttempt.LastConnectionWasByUser = false;
				LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser = false;
				LastConnectDisconnectAttempt.LastDisconnectionWasByUser = false;

				// Cancelling the previous completion makes its timeout continuation return early,
				// because _connectCompletion no longer equals its source.
				var old = _connectCompletion;
				old?.TrySetCanceled();

				var source = _connectCompletion = new TaskCompletionSource<bool>();

				// Drops any earlier handle first, so _gatt is null when the following check runs.
				ClearGatt();
				OnConnecting();

				if (_gatt == null)
				{
					// autoConnect is false and the LE transport is forced; the executor receives
					// the native callbacks.
					var nativeGatt = BluetoothDevice?.ConnectGatt(CrossCurrentActivity.Current.AppContext, false, _executor, BluetoothTransports.Le);
					if (nativeGatt != null)
					{
						_gatt = new GattHandle(nativeGatt);
						_executor.AttachGatt(_gatt);
					}
				}

				// Without a handle the attempt ends at once: the source is cancelled and the state
				// goes to Disconnected.
				if (_gatt == null)
				{
					source?.TrySetCanceled();
					OnDisconnected();
					return false;
				}

				// A faulted task is only logged. IsCompleted is true for canceled and successful
				// tasks alike, so every other outcome calls Disconnect(false) unless the state is
				// already Connected or a newer attempt has replaced source.
				source.Task.TimeoutAfter(_connectTimeoutInterval).ContinueWith(task =>
				{
					if (task.IsFaulted)
					{
						Log.Error("BluetoothCentral: connecting to peripheral '" + DisplayName + "' " + (userAction ? "(invoked by user)" : string.Empty) + " faulted");
					}
					else if (task.IsCanceled || task.IsCompleted)
					{
						if (State == BluetoothPeripheralState.Connected || _connectCompletion != source) return;
						Disconnect(false);
					}
				});
				return true;
			}
			return false;
		}

		/// <summary>
		/// Does nothing without a handle, even if State is not Disconnected.
		/// </summary>
		public void Disconnect(bool userAction)
		{
			if (IsDisposed) return;
			if (_gatt == null) return;

			if (State != BluetoothPeripheralState.Disconnected && State != BluetoothPeripheralState.Disconnecting)
			{
				// Disconnecting is set before teardown and Disconnected is set in finally, so the
				// state ends Disconnected even if teardown throws.
				OnDisconnecting();
				try
				{
					LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser = false;
					LastConnectDisconnectAttempt.LastConnectionWasByUser = false;
					LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser = userAction;
					LastConnectDisconnectAttempt.LastDisconnectionWasByUser = false;
					// Cancels a pending attempt so its timeout continuation cannot call Disconnect
					// again.
					_connectCompletion?.TrySetCanceled();
					ClearGatt();
				}
				catch (Exception e)
				{
					Log.Error("BluetoothPeripheral disconnect error: " + e.Message, e);
				}
				finally
				{
					OnDisconnected();
				}
			}
		}

		/// <summary>
		/// The filter is stored even when not connected, but discovery is only queued while
		/// connected with a handle.
		/// </summary>
		public void DiscoverServices(params Guid[] serviceIdentifiers)
		{
			if (IsDisposed) return;
			_discoverServiceIdentifiers = serviceIdentifiers;
			if (_gatt != null && State == BluetoothPeripheralState.Connected)
			{
				_executor.DiscoverServices();
				_executor.Execute();
			}
		}

		/// <summary>
		/// Reconciles proxies with the services the handle reports. Example: filter {A} with
		/// services A and B reported gives one proxy for A, and B is ignored. Proxies for services
		/// no longer reported are not removed here. On error nothing changes, and
		/// ServicesDiscovered is raised in every case that passes the disposal check.
		/// </summary>
		void OnServicesDiscovered(BluetoothError err)
		{
			if (IsDisposed) return;
			if (_gatt == null || _gatt.Services == null || _gatt.Services.Count == 0)
			{
				Log.Warning("BluetoothPeripheral: '" + DisplayName + "' discovered no services");
			}
			else
			{
				if (err.IsSuccess)
				{
					foreach (var nativeService in _gatt.Services)
					{
						var serviceId = BluetoothHelper.ParseUniveralUniqueIdentifier(nativeService.Uuid.ToString());
						if (_discoverServiceIdentifiers == null || _discoverServiceIdentifiers.Length == 0 || _discoverServiceIdentifiers.Contains(serviceId))
						{
							lock (_sync)
							{
								var proxy = _services.FirstOrDefault(x => x.Identifier == serviceId) as BluetoothService;
								if (proxy != null)
								{
									// A cached proxy is replaced when it or its peripheral is
									// disposed or it belongs to another peripheral or native
									// device; otherwise it is reused with the new native service.
									if (proxy.IsDisposed || proxy.Peripheral.IsDisposed || proxy.Peripheral != this || proxy.Peripheral.NativePeripheral != NativePeripheral)
									{
										_services.Remove(proxy);
										proxy.Dispose();
										proxy = null;
									}
									else
									{
										proxy.AttachNativeService(nativeService);
									}
								}
								if (proxy == null)
								{
									proxy = new BluetoothService(this, nativeService);
									_services.Add(proxy);
								}
							}
						}
					}
				}
			}
			ServicesDiscovered?.Invoke(this, new BluetoothPeripheralEventArgs(this));
		}

		/// <summary>
		/// Notify is chosen over Indicate when both are set; the last argument is false for Notify
		/// and true for Indicate. If neither is set nothing is queued, yet Execute still runs and
		/// true is returned.
		/// </summary>
		public bool EnableCharacteristicNotification(BluetoothGattCharacteristic characteristic)
		{
			if (IsDisposed || _gatt == null) return false;

			if ((characteristic.Properties & GattProperty.Notify) != 0)
			{
				_executor.EnableNotification(characteristic, true, false);
			}
			else if ((characteristic.Properties & GattProperty.Indicate) != 0)
			{
				_executor.EnableNotification(characteristic, true, true);
			}

			_executor.Execute();
			return true;
		}

		/// <summary>
		/// True only means the read was queued; the value arrives through OnCharacteristicRead.
		/// </summary>
		public bool ReadCharacteristicValue(BluetoothGattCharacteristic characteristic)
		{
			if (IsDisposed || _gatt == null) return false;
			_executor.Read(characteristic);
			_executor.Execute();
			return true;
		}

		/// <summary>
		/// True only means the write was queued; completion arrives through OnCharacteristicWrite.
		/// </summary>
		public bool WriteCharacteristicValue(BluetoothGattCharacteristic characteristic, byte[] value)
		{
			if (IsDisposed || _gatt == null) return false;
			_executor.Write(characteristic, value);
			_executor.Execute();
			return true;
		}

		/// <summary>
		/// Matches by the parsed service UUID; a miss is logged and returns null, which the
		/// callbacks then ignore.
		/// </summary>
		BluetoothService FindService(BluetoothGattService gattService)
		{
			lock (_sync)
			{
				var serviceIdentifier = BluetoothHelper.ParseUniveralUniqueIdentifier(gattService.Uuid.ToString());
				var result = _services.FirstOrDefault(x => x.Identifier == serviceIdentifier) as BluetoothService;
				if (result == null)
				{
					Log.Error(string.Format("BluetoothPeripheral: '{0}' could not find cached peripheral service proxy for '{1}'", DisplayName, serviceIdentifier));
				}
				return result;
			}
		}

		/// <summary>
		/// Finds the service proxy first, then the characteristic by its parsed UUID; null if
		/// either is missing.
		/// </summary>
		BluetoothCharacteristic FindCharacteristic(BluetoothGattCharacteristic nativeCharacteristic)
		{
			BluetoothCharacteristic characteristic = null;
			lock (_sync)
			{
				var serviceProxy = FindService(nativeCharacteristic.Service);
				if (serviceProxy != null)
				{
					var characteristicIdentifier = BluetoothHelper.ParseUniveralUniqueIdentifier(nativeCharacteristic.Uuid.ToString());
					characteristic = serviceProxy.Characteristics.FirstOrDefault(x => x.Identifier == characteristicIdentifier) as BluetoothCharacteristic;
					if (characteristic == null)
					{
						Log.Error(string.Format("BluetoothPeripheral: '{0}' could not find cached peripheral service characteristic proxy for '{1}'", DisplayName, characteristicIdentifier));
					}
				}
			}
			return characteristic;
		}

		/// <summary>
		/// ClearGatt passes false, false, so proxies stay in the collection without a native
		/// service and are re-attached by the next discovery.
		/// </summary>
		void ClearServices(bool remove = true, bool dispose = true)
		{
			lock (_sync)
			{
				foreach (var service in _services)
				{
					(service as BluetoothService)?.AttachNativeService(null);
					if (dispose) service.Dispose();
				}
				if (remove)
				{
					_services.Clear();
				}
			}
		}

		/// <summary>
		/// _gatt is checked again inside the lock and set to null in finally, so it is cleared even
		/// when disposal throws.
		/// </summary>
		void ClearGatt()
		{
			if (_gatt != null)
			{
				lock (_sync)
				{
					ClearServices(false, false);
					if (_gatt != null)
					{
						try
						{
							_executor.Clear();
							_gatt.Dispose();
						}
						catch (Exception e)
						{
							Log.Error("BluetoothDevice ClearGatt: " + e.Message, e);
						}
						finally
						{
							_gatt = null;
						}
					}
				}
				GC.Collect();
			}
		}

		#endregion

		#region Disposal

		/// <summary>
		/// Events are cleared before teardown, so the final OnDisconnected changes State without
		/// notifying anyone.
		/// </summary>
		protected override void OnDispose(bool disposing)
		{
			base.OnDispose(disposing);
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
					ClearServices();
					if (_nativePeripheral != null)
					{
						// The device is copied to a local before the field is nulled, so the
						// main-thread lambda still has it; errors from its disposal are ignored.
						var native = _nativePeripheral;
						_nativePeripheral = null;
						ThreadHelper.RunOnMainThread(() =>
						{
							try { native.Dispose(); }
							catch (Exception) { }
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
		/// Fallback order is Name, then the advertised name, then the device address. Example: Name
		/// null and advertised name "X" gives "X"; both empty gives the address.
		/// </summary>
		void UpdateDisplayName()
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
		#endregion

		#region IBluetoothPeripheralAndroid Members

		public void InvalidateAdvertisementData()
		{
			OnAdvertisementDataUpdated();
		}

		/// <summary>
		/// Display name is recomputed only when empty; signal strength is refreshed from the
		/// advertised RSSI on every update.
		/// </summary>
		internal void OnAdvertisementDataUpdated()
		{
			if (IsDisposed) return;
			if (string.IsNullOrEmpty(DisplayName))
			{
				UpdateDisplayName();
			}
			if (AdvertisedData != null) UpdateReadRssi((int)AdvertisedData.Rssi);
			AdvertisedDataUpdated?.Invoke(this, new BluetoothPeripheralEventArgs(this));
		}

		void OnSignalStengthChanged(BluetoothPeripheralSignalStength newSignalStrength, BluetoothPeripheralSignalStength oldSignalStength)
		{
			SignalStrengthChanged?.Invoke(this, new BluetoothPeripheralSignalStrengthChangedEventArgs(this, newSignalStrength, oldSignalStength));
		}

		internal void OnConnecting() => State = BluetoothPeripheralState.Connecting;

		internal void OnConnected() => State = BluetoothPeripheralState.Connected;

		/// <summary>
		/// Unlike OnDisconnected, this does not tear down the GATT handle.
		/// </summary>
		internal void OnFailedToConnect() => State = BluetoothPeripheralState.Disconnected;

		internal void OnDisconnecting()
		{
			// Avoids moving from Disconnected back to Disconnecting.
			if (State != BluetoothPeripheralState.Disconnected) State = BluetoothPeripheralState.Disconnecting;
		}

		/// <summary>
		/// Teardown follows the state change, so StateChanged handlers still see the old handle.
		/// </summary>
		internal void OnDisconnected()
		{
			State = BluetoothPeripheralState.Disconnected;
			ClearGatt();
		}

		void OnErrorReceived(BluetoothError err)
		{
			ErrorReceived?.Invoke(this, new BluetoothPeripheralErrorEventArgs(this, err));
		}

		/// <summary>
		/// Example: after Connect(true) reaches Connected, LastConnectionWasByUser becomes true and
		/// all attempt flags are cleared. Completing or cancelling _connectCompletion here ends the
		/// timeout wait.
		/// </summary>
		void OnStateChanged(BluetoothPeripheralState newState, BluetoothPeripheralState oldState)
		{
			if (newState == BluetoothPeripheralState.Connected)
			{
				LastConnectDisconnectAttempt.LastConnectionWasByUser = LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser;
				LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser = false;
				LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser = false;
				LastConnectDisconnectAttempt.LastDisconnectionWasByUser = false;
				_connectCompletion?.TrySetResult(true);
			}
			else if (newState == BluetoothPeripheralState.Disconnected)
			{
				LastConnectDisconnectAttempt.LastDisconnectionWasByUser = LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser;
				LastConnectDisconnectAttempt.LastConnectionAttemptWasByUser = false;
				LastConnectDisconnectAttempt.LastDisconnectionAttemptWasByUser = false;
				_connectCompletion?.TrySetCanceled();
			}
			StateChanged?.Invoke(this, new BluetoothPeripheralStateChangedEventArgs(this, newState, oldState));
		}

		/// <summary>
		/// The RSSI-to-level mapping is left to BluetoothPeripheralSignalStengthUtil.
		/// </summary>
		public void UpdateReadRssi(int rssi)
		{
			SignalStrength = BluetoothPeripheralSignalStengthUtil.FromRSSI(rssi);
		}

		/// <summary>
		/// A Connected report with an error is treated as a disconnect; ProfileState values other
		/// than the three cases are ignored.
		/// </summary>
		public void OnConnectionStateChange(GattHandle gatt, BluetoothError err, [GeneratedEnum] ProfileState newState)
		{
			if (IsDisposed) return;
			if (!CheckIsCorrectGatt(gatt)) return;

			switch (newState)
			{
				case ProfileState.Connecting:
					OnConnecting();
					break;
				case ProfileState.Connected:
					if (!err.IsSuccess) { OnDisconnected(); return; }
					OnConnected();
					break;
				case ProfileState.Disconnected:
					OnDisconnected();
					break;
			}
		}

		public void OnServicesDiscovered(GattHandle gatt, BluetoothError err)
		{
			if (IsDisposed) return;
			if (!CheckIsCorrectGatt(gatt)) return;
			OnServicesDiscovered(err);
		}

		/// <summary>
		/// Unknown characteristics yield null from FindCharacteristic, so the value is dropped
		/// after the lookup logs an error.
		/// </summary>
		public void OnCharacteristicRead(GattHandle gatt, BluetoothGattCharacteristic nativeCharacteristic, BluetoothError err, byte[] newValue)
		{
			if (IsDisposed) return;
			if (!CheckIsCorrectGatt(gatt)) return;
			var characteristic = FindCharacteristic(nativeCharacteristic);
			characteristic?.OnReadValue(newValue, err);
		}

		public void OnCharacteristicChanged(GattHandle gatt, BluetoothGattCharacteristic nativeCharacteristic, BluetoothError err, byte[] newValue)
		{
			if (IsDisposed) return;
			if (!CheckIsCorrectGatt(gatt)) return;
			var characteristic = FindCharacteristic(nativeCharacteristic);
			characteristic?.OnValueUpdated(newValue, err);
		}

		public void OnCharacteristicWrite(GattHandle gatt, BluetoothGattCharacteristic nativeCharacteristic, BluetoothError err)
		{
			if (IsDisposed) return;
			if (!CheckIsCorrectGatt(gatt)) return;
			var characteristic = FindCharacteristic(nativeCharacteristic);
			characteristic?.OnWroteValue(err);
		}

		public void OnCharacteristicNotifyChanged(GattHandle gatt, BluetoothGattCharacteristic nativeCharacteristic, BluetoothError err)
		{
			if (IsDisposed) return;
			if (!CheckIsCorrectGatt(gatt)) return;
			var characteristic = FindCharacteristic(nativeCharacteristic);
			characteristic?.OnNotificationStateUpdated(err);
		}

		public void OnDescriptorRead(GattHandle gatt, BluetoothGattDescriptor descriptor, BluetoothError err)
		{
		}

		/// <summary>
		/// RSSI read over the connection goes through the same mapping as advertised RSSI.
		/// </summary>
		public void OnReadRemoteRssi(GattHandle gatt, int rssi, BluetoothError err)
		{
			if (IsDisposed) return;
			if (!CheckIsCorrectGatt(gatt)) return;
			UpdateReadRssi(rssi);
		}

		/// <summary>
		/// Rejects callbacks from a handle replaced or cleared by ClearGatt, from a disposed
		/// handle, or for another device address, so stale results never reach the current proxies.
		/// </summary>
		bool CheckIsCorrectGatt(GattHandle gatt)
		{
			return BluetoothDevice != null && _gatt != null && gatt != null && !_gatt.IsDisposed && !gatt.IsDisposed && gatt == _gatt && gatt.Address.Equals(BluetoothDevice.Address);
		}

		#endregion
	}
}
