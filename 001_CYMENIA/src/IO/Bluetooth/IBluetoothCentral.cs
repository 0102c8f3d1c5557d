using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CYMENIA.IO.Bluetooth
{
    public interface IBluetoothCentral
    {
        /* events */

        event EventHandler<BluetoothCentralStateChangedEventArgs> StateChanged;

        event EventHandler<BluetoothCentralEventArgs> PeripheralsScanTimedOut;

        event EventHandler<BluetoothPeripheralEventArgs> PeripheralAdded;

        /// <summary>
        /// When a peripheral is removed, drop any reference held to it, since GetPeripherals
        /// snapshots are not kept current.
        /// </summary>
        event EventHandler<BluetoothPeripheralEventArgs> PeripheralRemoved;


        /* properties */

        BluetoothCentralState State { get; }

        bool IsScanning { get; }


        /* methods */

        Task<bool> StartScanningForPeripheralsAsync(IList<Guid> serviceIdentifiers, TimeSpan? scanTimeoutInterval = null, TimeSpan? staleAdvertisementInterval = null);

        bool StopScanningForPeripherals();

        /// <summary>
        /// Returns a snapshot of the current list of peripherals.
        /// The client should not maintain a copy of this list; it is
        /// designed to be ephemeral.
        /// </summary>
        IEnumerable<IBluetoothPeripheral> GetPeripherals();

        /// <summary>
        /// GetPeripherals returns an ephemeral snapshot, so check a held peripheral here before
        /// using it again.
        /// </summary>
        bool IsPeripheralValid(IBluetoothPeripheral peripheral);
    }
}
