/*
 * Wraps an Android GATT service as a platform-neutral service that holds its parsed identifier,
 * service type, owning peripheral and a list of characteristic wrappers. Attaching a native
 * service, in the constructor or later, rebuilds that list: a matching wrapper that is still
 * usable is kept and rebound, and a new wrapper is built for every other native characteristic.
 * DiscoveredCharacteristics is then raised. Lookups scan the current list by identifier. Disposal
 * drops event subscribers and, for managed disposal, disposes every characteristic and the native
 * service.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using Java.Util;
using CYMENIA.BaseTypes;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.Android.IO.Bluetooth
{
    public sealed class BluetoothService : BaseDisposable, IBluetoothService
    {
        #region Events

        public event EventHandler<BluetoothServiceEventArgs> DiscoveredCharacteristics;

        #endregion

        #region Instance Variables

        IEnumerable<IBluetoothCharacteristic> characteristics;
        BluetoothGattService service;

        #endregion

        #region Constructors

        public BluetoothService(
            IBluetoothPeripheral peripheral,
            BluetoothGattService nativeService)
        {
            this.Identifier = BluetoothHelper.ParseUniveralUniqueIdentifier(nativeService.Uuid.ToString());
            this.Type = BluetoothHelper.GetBluetoothServiceType(this.Identifier);
            // Set before AttachNativeService because AttachCharacteristics reads Characteristics
            // to look for reusable wrappers, and a null list would throw there.
            this.characteristics = new List<IBluetoothCharacteristic>();
            this.Peripheral = peripheral;
            this.AttachNativeService(nativeService);
        }

        #endregion

        #region Properties

        public IBluetoothPeripheral Peripheral { get; }

        public IEnumerable<IBluetoothCharacteristic> Characteristics
        {
            get => this.characteristics;
            private set => this.characteristics = value;
        }

        public Guid Identifier { get; private set; }

        public BluetoothServiceType Type { get; private set; }

        public object NativeService { get; private set; }

        #endregion

        #region Methods

        /// <summary>
        /// The identifiers are ignored and the device is not queried; this only raises the event
        /// again for the characteristics already attached.
        /// </summary>
        public void DiscoverCharacteristics(params Guid[] characteristicIdentifiers)
        {
            this.DiscoveredCharacteristics?.Invoke(
                this,
                new BluetoothServiceEventArgs(
                    peripheral: this.Peripheral,
                    service: this));
        }

        /// <summary>
        /// Linear scan by identifier; an empty list gives false.
        /// </summary>
        public bool HasCharacteristics(Guid characteristicIdentifier)
        {
            var characteristics = this.Characteristics;
            foreach (var characteristic in characteristics)
            {
                if (characteristic.Identifier == characteristicIdentifier)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Turns the type into its UUID through BluetoothHelper and defers to the identifier
        /// overload.
        /// </summary>
        public bool HasCharacteristics(BluetoothCharacteristicType type)
        {
            var uuid = BluetoothHelper.GetBluetoothUniveralUniqueIdentifier(type);
            return this.HasCharacteristics(uuid);
        }

        /// <summary>
        /// Gives the first wrapper whose identifier matches the type's UUID, or null when none
        /// does.
        /// </summary>
        public IBluetoothCharacteristic FindCharacteristic(BluetoothCharacteristicType type)
        {
            var identifier = BluetoothHelper.GetBluetoothUniveralUniqueIdentifier(type);
            var characteristics = this.Characteristics;
            foreach (var characteristic in characteristics)
            {
                if (characteristic.Identifier == identifier)
                {
                    return characteristic;
                }
            }

            return null;
        }

        /// <summary>
        /// Can be called again to rebind this object. NativeService is replaced before the
        /// characteristics are rebuilt, so new wrappers are created against the current native
        /// service.
        /// </summary>
        public void AttachNativeService(BluetoothGattService native)
        {
            this.NativeService = native;
            this.AttachCharacteristics(native);
        }

        void AttachCharacteristics(BluetoothGattService native)
        {
            var characteristics = new List<IBluetoothCharacteristic>();
            // With no native service or no characteristic collection, every current wrapper is
            // disposed. The empty list below then replaces them, and the event is still raised.
            if (native == null || native.Characteristics == null)
            {
                this.DisposeCharacteristics();
            }
            else
            {
                foreach (var nativeCharacteristic in native.Characteristics)
                {
                    var characteristicIdentifier = BluetoothHelper.ParseUniveralUniqueIdentifier(nativeCharacteristic.Uuid.ToString());
                    // Searches the previous list, which stays in place until the loop ends.
                    var characteristic = this.Characteristics.FirstOrDefault(x => x.Identifier == characteristicIdentifier);
                    if (characteristic != null)
                    {
                        // A wrapper is reused only if neither it nor its peripheral is disposed
                        // and it belongs to this same peripheral and native peripheral. Otherwise
                        // it is disposed, and a fresh one is built below.
                        if (characteristic.IsDisposed || characteristic.Peripheral.IsDisposed || characteristic.Peripheral != this.Peripheral || characteristic.Peripheral.NativePeripheral != this.Peripheral.NativePeripheral)
                        {
                            characteristic.Dispose();
                            characteristic = null;
                        }
                        else
                        {
                            // The cast assumes every wrapper in the list is this platform's
                            // BluetoothCharacteristic.
                            var nativeBluetoothCharacteristic = (BluetoothCharacteristic)characteristic;
                            nativeBluetoothCharacteristic.AttachNativeCharacteristic(nativeCharacteristic);
                        }
                    }

                    if (characteristic == null)
                    {
                        characteristic = new BluetoothCharacteristic(
                            peripheral: this.Peripheral,
                            service: this,
                            characteristic: nativeCharacteristic);
                    }

                    characteristics.Add(characteristic);
                }
            }

            // Assigned after the loop so the lookups above saw the old list.
            this.Characteristics = characteristics;

            this.DiscoveredCharacteristics?.Invoke(
                this,
                new BluetoothServiceEventArgs(
                    peripheral: this.Peripheral,
                    service: this));
        }

        #endregion

        #region Abstract Methods

        /// <summary>
        /// Subscribers are cleared even on finalizer-style disposal, but characteristics and the
        /// native service are disposed only when disposing is true.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            this.DiscoveredCharacteristics = null;
            if (disposing)
            {
                this.DisposeCharacteristics();
                (this.NativeService as BluetoothGattService)?.Dispose();
            }
        }

        /// <summary>
        /// An empty list is swapped in before the old wrappers are disposed, so Characteristics
        /// never hands out a wrapper that is being torn down.
        /// </summary>
        void DisposeCharacteristics()
        {
            var characteristics = this.Characteristics;
            this.Characteristics = new List<IBluetoothCharacteristic>();
            foreach (var characteristic in characteristics)
            {
                characteristic.Dispose();
            }
        }

        #endregion
    }
}
