/*
 * Supplies the characteristic plumbing for Bluetooth service handlers. Discovery keeps only the
 * characteristics whose type is in the constructor's list, then reads them, subscribes to them and
 * forwards their values and subscription changes to BaseHandler's OnHandleValue and
 * OnHandleSubscriptionChanged hooks. Control runs from DiscoverCharacteristics to the service's
 * DiscoveredCharacteristics event, then to OnBluetoothCharacteristicDiscovered for each
 * characteristic, and finally from ValueUpdated events into OnHandleValue. The value, subscription
 * and discovery handlers return early once the handler is disposed, and disposal detaches them and
 * ends notifications.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.IO.Devices.DeviceServices
{
    public abstract class BaseBluetoothHandler<T> : BaseHandler<T>, IBluetoothDeviceServiceHandler
        where T : BaseDeviceServiceSettings, new()
    {
        #region Fields

        private List<BluetoothCharacteristicType> _characteristicTypes;
        private List<IBluetoothCharacteristic> _registeredCharacteristics;
        private bool _shouldDiscoverAllCharacteristics;

        #endregion

        #region Constructor

        /// <summary>
        /// discoverAllCharacteristics decides whether discovery asks the service for every
        /// characteristic or only for the listed types; either way, only characteristics whose type
        /// is listed get registered, read and subscribed.
        /// </summary>
        public BaseBluetoothHandler(string name, IBluetoothDevice device, IBluetoothService serviceInstance, bool discoverAllCharacteristics, params BluetoothCharacteristicType[] characteristicTypes)
            : base(name, device)
        {
            // The base constructor runs first, so a null device is rejected there before this
            // check on the service.
            if (serviceInstance == null) { throw new NullReferenceException("serviceInstance"); }

            _shouldDiscoverAllCharacteristics = discoverAllCharacteristics;
            _characteristicTypes = new List<BluetoothCharacteristicType>(characteristicTypes);
            _registeredCharacteristics = new List<IBluetoothCharacteristic>();

            BluetoothDevice = device;
            BluetoothService = serviceInstance;

            // Removing before adding keeps a single subscription even if the same delegate was
            // attached earlier.
            BluetoothService.DiscoveredCharacteristics -= OnBluetoothServiceDiscoveredCharacteristics;
            BluetoothService.DiscoveredCharacteristics += OnBluetoothServiceDiscoveredCharacteristics;
        }

        #endregion

        #region Methods

        public IBluetoothDevice BluetoothDevice { get; }

        public IBluetoothService BluetoothService { get; }

        public BluetoothCharacteristicType[] CharacteristicTypes
        {
            get { return _characteristicTypes.ToArray(); }
        }

        public override void DiscoverCharacteristics()
        {
            if (IsDisposed) { return; }

            Guid[] characteristicIdentifiers = null;
            // A null identifier array requests all characteristics; otherwise each listed type is
            // turned into its UUID, so three listed types give a three-element filter.
            if (!_shouldDiscoverAllCharacteristics)
            {
                characteristicIdentifiers = CharacteristicTypes
                    .Select(x => BluetoothHelper.GetBluetoothUniveralUniqueIdentifier(x))
                    .ToArray();
            }

            BluetoothService.DiscoverCharacteristics(characteristicIdentifiers);
        }

        protected virtual void OnBluetoothCharacteristicDiscovered(IBluetoothCharacteristic characteristic)
        {
            if (IsDisposed) { return; }

            if (_characteristicTypes.Contains(characteristic.Type))
            {
                // The list holds each characteristic once, so rediscovery does not add a second
                // entry for disposal to walk.
                if (!_registeredCharacteristics.Contains(characteristic))
                {
                    _registeredCharacteristics.Add(characteristic);
                }

                characteristic.ValueUpdated -= OnBluetoothCharacteristicValueUpdated;
                characteristic.ValueUpdated += OnBluetoothCharacteristicValueUpdated;

                characteristic.SubscriptionChanged -= OnBluetoothCharacteristicSubscriptionChanged;
                characteristic.SubscriptionChanged += OnBluetoothCharacteristicSubscriptionChanged;

                characteristic.ErrorReceived -= OnBluetoothCharacteristicErrorReceived;
                characteristic.ErrorReceived += OnBluetoothCharacteristicErrorReceived;

                // A readable characteristic is read once at discovery so its current value arrives
                // without waiting for a notification; a notifiable one is then subscribed for
                // ongoing updates.
                if (characteristic.CanRead)
                {
                    characteristic.ReadValue();
                }
                    
                if (characteristic.CanNotify)
                {
                    characteristic.SubscribeToUpdates();
                }
            }
        }

        private void OnBluetoothCharacteristicValueUpdated(object sender, BluetoothCharacteristicValueEventArgs e)
        {
            if (IsDisposed) { return; }
            // Falls back from the event value to the characteristic's cached value and then to an
            // empty array, so OnHandleValue never receives null and overrides must handle
            // zero-length data.
            OnHandleValue(e.Characteristic.Type, e.Value ?? e.Characteristic.CachedValue ?? new byte[0]);
        }

        private void OnBluetoothCharacteristicSubscriptionChanged(object sender, BluetoothCharacteristicEventArgs e)
        {
            if (IsDisposed) { return; }
            OnHandleSubscriptionChanged(e.Characteristic);
        }

        private void OnBluetoothCharacteristicErrorReceived(object sender, BluetoothCharacteristicEventArgs e)
        {

        }

        private void OnBluetoothServiceDiscoveredCharacteristics(object sender, BluetoothServiceEventArgs e)
        {
            if (IsDisposed) { return; }

            foreach (IBluetoothCharacteristic characteristic in e.Service.Characteristics)
            {
                OnBluetoothCharacteristicDiscovered(characteristic);
            }
        }

        protected override void OnDispose(bool disposing)
        {
            if (BluetoothService != null)
            {
                BluetoothService.DiscoveredCharacteristics -= OnBluetoothServiceDiscoveredCharacteristics;
            }

            // Only registered characteristics can be detached here; the list is cleared afterwards
            // and base disposal runs last.
            foreach (IBluetoothCharacteristic characteristic in _registeredCharacteristics)
            {
                characteristic.ValueUpdated -= OnBluetoothCharacteristicValueUpdated;
                characteristic.SubscriptionChanged -= OnBluetoothCharacteristicSubscriptionChanged;
                characteristic.ErrorReceived -= OnBluetoothCharacteristicErrorReceived;

                if (characteristic.CanNotify)
                {
                    characteristic.UnsubscribeFromUpdates();
                }
            }

            _registeredCharacteristics.Clear();

            base.OnDispose(disposing);
        }

        #endregion
    }
}
