using System;
using System.Collections.Generic;

namespace CYMENIA.IO.Bluetooth
{
    public interface IBluetoothService : IDisposable
    {
        /* events */

        /// <summary>
        /// A <see cref="BluetoothServiceEventArgs"/> event
        /// sent when a new set of <see cref="IBluetoothCharacteristic"/> is
        /// discovered as a result of calling <see cref="DiscoverCharacteristics(Guid[])"/>.
        /// </summary>
        event EventHandler<BluetoothServiceEventArgs> DiscoveredCharacteristics;


        /* properties */

        /// <summary>
        /// The set of characteristics so far discovered as a result of
        /// calling <see cref="DiscoverCharacteristics(Guid[])"/>
        /// </summary>
        IEnumerable<IBluetoothCharacteristic> Characteristics { get; }

        /// <summary>
        /// The Bluetooth universal unique identifier (UUID) for this service.
        /// </summary>
        Guid Identifier { get; }

        BluetoothServiceType Type { get; }

        /// <summary>
        /// The platform specific object for the underlying native Bluetooth service.
        /// </summary>
        object NativeService { get; }


        /* methods */

        /// <summary>
        /// Calling this method should result in <see cref="DiscoveredCharacteristics"/> being fired,
        /// revealing the set of <see cref="Characteristics"/> which were discovered.
        /// </summary>
        void DiscoverCharacteristics(params Guid[] characteristicIdentifiers);

        /// <summary>
        /// Both overloads look only at discovered characteristics, so DiscoverCharacteristics must
        /// have completed first.
        /// </summary>
        bool HasCharacteristics(Guid characteristicIdentifier);

        /// <summary>
        /// Types are matched through their identifier and service attributes, as declared in
        /// BluetoothCharacteristicType.
        /// </summary>
        bool HasCharacteristics(BluetoothCharacteristicType type);

        /// <summary>
        /// Searches only the discovered Characteristics, so it may find nothing before discovery
        /// completes.
        /// </summary>
        IBluetoothCharacteristic FindCharacteristic(BluetoothCharacteristicType type);
    }
}
