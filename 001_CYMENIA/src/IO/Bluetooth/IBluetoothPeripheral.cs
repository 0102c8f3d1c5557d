using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace CYMENIA.IO.Bluetooth
{
    public interface IBluetoothPeripheral : IDisposable
    {
        /* events */

        event EventHandler<BluetoothPeripheralEventArgs> ServicesDiscovered;

        event EventHandler<BluetoothPeripheralStateChangedEventArgs> StateChanged;

        event EventHandler<BluetoothPeripheralEventArgs> AdvertisedDataUpdated;

        event EventHandler<BluetoothPeripheralSignalStrengthChangedEventArgs> SignalStrengthChanged;

        event EventHandler<BluetoothPeripheralErrorEventArgs> ErrorReceived;

        

        /* properties */

        /// <summary>
        /// The base Bluetooth UUID value for the peripheral.
        /// </summary>
        Guid Identifier { get; }
        
        string Name { get; }

        string DisplayName { get; }

        /// <summary>
        /// The platform specific object for the underlying native Bluetooth peripheral.
        /// </summary>
        /// <remarks>
        /// When possible, make every effort to use the platform agnostic API provided by this object
        /// and avoid using the underlying native peripheral.
        /// </remarks>
        object NativePeripheral { get; }

        /// <summary>
        /// Check IsDisposed before use, since a central can remove peripherals.
        /// </summary>
        bool IsDisposed { get; }

        /// <summary>
        /// Records whether the most recent connects and disconnects came from the user, as passed
        /// in the userAction arguments.
        /// </summary>
        ILastConnectDisconnectAttemptState LastConnectDisconnectAttempt { get; }

        BluetoothPeripheralAdvertisementData AdvertisedData { get; }

        BluetoothPeripheralSignalStength SignalStrength { get; }

        /// <summary>
        /// The list of discovered Bluetooth services.
        /// </summary>
        IReadOnlyCollection<IBluetoothService> Services { get; }

        /// <summary>
        /// Services fills only through DiscoverServices and ServicesDiscovered, so it can be empty
        /// before that.
        /// </summary>
        BluetoothPeripheralState State { get; }

        bool RemoveStaleAdvertisedData { get; set; }


        /* methods */

        /// <summary>
        /// Calling this method should always eventually cause
        /// <see cref="ServicesDiscovered"/> to fire, which should
        /// reveal the set of Services discovered.
        /// </summary>
        void DiscoverServices(params Guid[] serviceIdentifiers);

        /// <summary>
        /// userAction records whether the user started this, which feeds
        /// LastConnectionAttemptWasByUser.
        /// </summary>
        bool Connect(bool userAction);

        void Disconnect(bool userAction);
    }
}
