/*
 * Describes one GATT characteristic of a peripheral's service. SubscribeToUpdates, ReadValue and
 * WriteValue return void, so callers learn outcomes from the events, including ErrorReceived for
 * failures, and the last known bytes are kept in CachedValue. It is disposable, and IsDisposed
 * tells whether that has happened.
 */
using System;

namespace CYMENIA.IO.Bluetooth
{
    public interface IBluetoothCharacteristic : IDisposable
    {
        /* events */

        event EventHandler<BluetoothCharacteristicValueEventArgs> ValueUpdated;

        event EventHandler<BluetoothCharacteristicEventArgs> SubscriptionChanged;

        event EventHandler<BluetoothCharacteristicEventArgs> ErrorReceived;

        event EventHandler<BluetoothCharacteristicEventArgs> ValueWrote;

        event EventHandler<BluetoothCharacteristicEventArgs> ValueRead;


        /* properties */

        bool IsDisposed { get; }

        bool CanRead { get; }

        bool CanNotify { get; }

        bool CanWriteWithResponse { get; }

        bool CanWriteWithoutResponse { get; }

        bool IsNotifying { get; }
        
        Guid Identifier { get; }
        
        BluetoothCharacteristicType Type { get; }

        /// <summary>
        /// The platform specific object for the underlying native characteristic.
        /// </summary>
        object NativeCharacteristic { get; }

        IBluetoothPeripheral Peripheral { get; }
        
        BluetoothCharacteristicFlags Flags { get; }

        IBluetoothService Service { get; }

        byte[] CachedValue { get; }


        /* methods */

        void SubscribeToUpdates();

        void UnsubscribeFromUpdates();

        void ReadValue();

        void WriteValue(byte[] value);

        /// <summary>
        /// Overload that takes part of the buffer, given by offset and length, instead of the whole
        /// array.
        /// </summary>
        void WriteValue(byte[] value, int offset, int len);
    }
}
