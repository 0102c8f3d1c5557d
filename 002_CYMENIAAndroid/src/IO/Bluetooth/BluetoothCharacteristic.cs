/*
 * Presents one GATT characteristic to the shared Bluetooth layer and turns its asynchronous
 * operations into events. Each request hands the native characteristic to the Android peripheral.
 * When that call returns false, or the peripheral is not an Android one, the failure goes at once
 * through the same On* callback that a real completion would use. Callers therefore see one path
 * for success and failure. The callbacks update CachedValue and IsNotifying, raise the event for
 * the operation, and then raise ErrorReceived for any failure. Once disposed, the object ignores
 * requests and callbacks, and requests also return early while no native characteristic is
 * attached.
 */
using System;
using System.Linq;
using Android.Bluetooth;
using CYMENIA.BaseTypes;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.Android.IO.Bluetooth
{
    /// <summary>
    /// Wraps one GATT characteristic. Reads, writes and subscriptions go through the peripheral's
    /// executor (IBluetoothPeripheralAndroid); their results come back through the On* methods,
    /// which the peripheral calls on the main thread.
    /// </summary>
    public sealed class BluetoothCharacteristic : BaseDisposable, IBluetoothCharacteristic
    {
        /// <summary>
        /// Raised both for successful read results and for incoming notifications, with the new
        /// bytes.
        /// </summary>
        public event EventHandler<BluetoothCharacteristicValueEventArgs> ValueUpdated;
        public event EventHandler<BluetoothCharacteristicEventArgs> SubscriptionChanged;
        public event EventHandler<BluetoothCharacteristicEventArgs> ErrorReceived;
        public event EventHandler<BluetoothCharacteristicEventArgs> ValueWrote;
        public event EventHandler<BluetoothCharacteristicEventArgs> ValueRead;

        /// <summary>
        /// Null after disposal or after attaching null; every request method checks it and returns
        /// early.
        /// </summary>
        private BluetoothGattCharacteristic _native;
        /// <summary>
        /// The subscription state the caller last asked for. The enable callback copies it into
        /// IsNotifying, so an unsubscribe that arrives before the enable completes leaves
        /// IsNotifying false.
        /// </summary>
        private bool _subscribeRequested;

        public BluetoothCharacteristic(IBluetoothPeripheral peripheral, IBluetoothService service, BluetoothGattCharacteristic characteristic)
        {
            Peripheral = peripheral;
            Service = service;
            Identifier = BluetoothHelper.ParseUniveralUniqueIdentifier(characteristic.Uuid.ToString());
            Type = BluetoothHelper.GetBluetoothCharacteristicType(Identifier);
            // Uses the same path as a reconnect, so flags and subscription state start out exactly
            // as they would after a reattach.
            AttachNativeCharacteristic(characteristic);
        }

        public bool CanRead => Flags.HasFlag(BluetoothCharacteristicFlags.Read);
        /// <summary>
        /// Indicate counts as well, since both kinds arrive as value updates.
        /// </summary>
        public bool CanNotify => Flags.HasFlag(BluetoothCharacteristicFlags.Notify) || Flags.HasFlag(BluetoothCharacteristicFlags.Indicate);
        public bool CanWriteWithResponse => Flags.HasFlag(BluetoothCharacteristicFlags.WriteWithResponse);
        public bool CanWriteWithoutResponse => Flags.HasFlag(BluetoothCharacteristicFlags.WriteWithoutResponse);
        public bool IsNotifying { get; private set; }
        public Guid Identifier { get; }
        public BluetoothCharacteristicType Type { get; }
        public object NativeCharacteristic => _native;
        public IBluetoothPeripheral Peripheral { get; }

        /// <summary>
        /// The Android property bits have the same values as the flags.
        /// </summary>
        public BluetoothCharacteristicFlags Flags { get; private set; }

        public IBluetoothService Service { get; }
        public byte[] CachedValue { get; private set; }

        /// <summary>
        /// Points the wrapper at the native characteristic of a new connection. A subscription
        /// does not outlive the connection it was made on.
        /// </summary>
        public void AttachNativeCharacteristic(BluetoothGattCharacteristic native)
        {
            _native = native;
            // A null native gives zero flags, so every Can* property reads false.
            Flags = native == null ? 0 : (BluetoothCharacteristicFlags)(uint)native.Properties;
            IsNotifying = false;
            _subscribeRequested = false;
        }

        /// <summary>
        /// Null when the peripheral is not the Android kind; the `?. != true` checks below treat
        /// that as a failed request.
        /// </summary>
        private IBluetoothPeripheralAndroid AndroidPeripheral => Peripheral as IBluetoothPeripheralAndroid;

        public void SubscribeToUpdates()
        {
            if (IsDisposed || _native == null) return;
            // Set before the call, because the completion callback reads it to decide IsNotifying.
            _subscribeRequested = true;
            // A null or false result is reported immediately as FAIL, which raises
            // SubscriptionChanged and then ErrorReceived and leaves IsNotifying unchanged.
            if (AndroidPeripheral?.EnableCharacteristicNotification(_native) != true)
            {
                OnNotificationStateUpdated(BluetoothError.FAIL);
            }
        }

        /// <summary>
        /// The peripheral only enables notifications, so this stops passing them on: IsNotifying
        /// turns false and SubscriptionChanged is raised.
        /// </summary>
        public void UnsubscribeFromUpdates()
        {
            if (IsDisposed) return;
            _subscribeRequested = false;
            // Raises only on an actual change; a second unsubscribe raises nothing.
            if (IsNotifying)
            {
                IsNotifying = false;
                SubscriptionChanged?.Invoke(this, new BluetoothCharacteristicEventArgs(Peripheral, Service, this));
            }
        }

        public void ReadValue()
        {
            if (IsDisposed || _native == null) return;
            if (AndroidPeripheral?.ReadCharacteristicValue(_native) != true)
            {
                // No bytes were read, so the value is null; CachedValue keeps its old value
                // because the error is not a success.
                OnReadValue(null, BluetoothError.FAIL);
            }
        }

        public void WriteValue(byte[] value)
        {
            // A null array gives length 0, and the overload then returns without writing or
            // raising anything.
            WriteValue(value, 0, value?.Length ?? 0);
        }

        public void WriteValue(byte[] value, int offset, int len)
        {
            if (IsDisposed || _native == null || value == null) return;
            // Skip and Take clamp the range instead of throwing: for 10 bytes, offset 8 and len 5
            // give 2 bytes. An offset past the end gives an empty write.
            var slice = value.Skip(offset).Take(len).ToArray();
            if (AndroidPeripheral?.WriteCharacteristicValue(_native, slice) != true)
            {
                // A request that could not be queued is reported like a failed write completion:
                // ValueWrote, then ErrorReceived.
                OnWroteValue(BluetoothError.FAIL);
            }
        }

        /// <summary>
        /// A read result is also a new value, so ValueUpdated follows a successful ValueRead.
        /// </summary>
        internal void OnReadValue(byte[] newValue, BluetoothError err)
        {
            if (IsDisposed) return;
            if (err.IsSuccess)
            {
                // Only a successful read replaces the cache; a failed read keeps the previous
                // bytes.
                CachedValue = newValue;
            }
            // Raised for both outcomes, always before ValueUpdated or ErrorReceived.
            ValueRead?.Invoke(this, new BluetoothCharacteristicEventArgs(Peripheral, Service, this, err));
            if (err.IsSuccess)
            {
                ValueUpdated?.Invoke(this, new BluetoothCharacteristicValueEventArgs(Peripheral, Service, this, newValue, err));
            }
            else
            {
                OnError(err);
            }
        }

        internal void OnValueUpdated(byte[] newValue, BluetoothError err)
        {
            if (IsDisposed) return;
            // A failed notification raises only ErrorReceived; the cache and ValueUpdated are
            // untouched.
            if (!err.IsSuccess)
            {
                OnError(err);
                return;
            }
            CachedValue = newValue;
            ValueUpdated?.Invoke(this, new BluetoothCharacteristicValueEventArgs(Peripheral, Service, this, newValue, err));
        }

        internal void OnWroteValue(BluetoothError err)
        {
            if (IsDisposed) return;
            // Raised on every completion, including failures, which are followed by ErrorReceived.
            ValueWrote?.Invoke(this, new BluetoothCharacteristicEventArgs(Peripheral, Service, this, err));
            if (!err.IsSuccess)
            {
                OnError(err);
            }
        }

        internal void OnNotificationStateUpdated(BluetoothError err)
        {
            if (IsDisposed) return;
            if (err.IsSuccess)
            {
                // On failure IsNotifying keeps its previous value.
                IsNotifying = _subscribeRequested;
            }
            SubscriptionChanged?.Invoke(this, new BluetoothCharacteristicEventArgs(Peripheral, Service, this, err));
            if (!err.IsSuccess)
            {
                OnError(err);
            }
        }

        private void OnError(BluetoothError err)
        {
            ErrorReceived?.Invoke(this, new BluetoothCharacteristicEventArgs(Peripheral, Service, this, err));
        }

        protected override void OnDispose(bool disposing)
        {
            // Handlers are dropped, so no subscriber is held or called afterwards. Clearing
            // _native makes later requests return early.
            base.OnDispose(disposing);
            ValueUpdated = null;
            SubscriptionChanged = null;
            ErrorReceived = null;
            ValueWrote = null;
            ValueRead = null;
            _native = null;
        }
    }
}
