/*
 * Wraps one BluetoothGatt so that calls go through a single lock and stop reaching the device once
 * it is disposed. After Dispose, the proxy methods return false, Address returns an empty string
 * and Services an empty list. Dispose sets the gatt reference to null under the lock, then
 * disconnects and closes the detached object outside the lock, so any later call finds no gatt.
 * The executor checks IsDisposed before it issues queued actions.
 */
using Android.Bluetooth;
using CYMENIA.IO;
using System;
using System.Collections.Generic;
using CYMENIA.IO.Bluetooth;

namespace CYMENIA.Android.IO.Bluetooth.Android16
{
    /// <summary>
    /// This class is a wrapper for BluetoothGatt object. Its
    /// mainly to provide thread safe operations.
    /// </summary>
    public class GattHandle : IDisposable
    {
        /// <summary>
        /// Null after dispose; every accessor reads it under _sync.
        /// </summary>
        private BluetoothGatt _gatt;
        private object _sync = new object();

        public GattHandle(BluetoothGatt gatt)
        {            
            _gatt = gatt;
            IsDisposed = false;
        }

        #region Properties
        /// <summary>
        /// Set to true at the start of OnDispose, before the reference is cleared. The proxies
        /// check it together with _gatt, so either one stops the call.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Returns the raw gatt, or null after dispose. Calls made on the returned object do not go
        /// through this lock.
        /// </summary>
        public BluetoothGatt Handle
        {
            get
            {
                lock(_sync)
                {
                    return _gatt;
                }
                
            }
        }

        /// <summary>
        /// Returns an empty string instead of null when disposed or when there is no device.
        /// </summary>
        public string Address
        {
            get
            {
                lock(_sync)
                {
                    if(_gatt != null && !IsDisposed && _gatt.Device != null) { return _gatt.Device.Address; }
                    return String.Empty;
                }
            }
        }

        /// <summary>
        /// Returns the platform list while live. After dispose it returns a new empty list, so
        /// callers can enumerate without a null check.
        /// </summary>
        public IList<BluetoothGattService> Services
        {
            get
            {
                lock(_sync)
                {
                    if(_gatt != null && !IsDisposed) { return _gatt.Services; }
                    return new List<BluetoothGattService>();
                }
            }
        }
        #endregion

        #region Gatt Proxy
        /// <summary>
        /// Does not check IsDisposed; after dispose _gatt is null and this does nothing.
        /// </summary>
        public void Close()
        {
            lock(_sync)
            {
                _gatt?.Close();
            }
        }

        /// <summary>
        /// An exception from the platform connect is reported as false.
        /// </summary>
        public bool Connect()
        {
            lock(_sync)
            {
                try
                {
                    if (_gatt != null && !IsDisposed)
                    {
                        return _gatt.Connect();
                    }
                    return false;
                }
                catch (Exception) { return false; }                
            }
        }

        /// <summary>
        /// Exceptions from the platform disconnect are discarded.
        /// </summary>
        public void Disconnect()
        {
            lock(_sync)
            {
                try
                {
                    _gatt?.Disconnect();
                }
                catch (Exception) { }
            }
        }

        public  bool DiscoverServices()
        {
            lock(_sync)
            {
                if(_gatt != null && !IsDisposed) { return _gatt.DiscoverServices(); }
                return false;
            }                
        }

        /// <summary>
        /// Like the other request proxies, this returns the platform's request-started flag while
        /// live and false otherwise. The executor's actions treat false as a failure.
        /// </summary>
        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            lock (_sync)
            {
                if (_gatt != null && !IsDisposed) { return _gatt.ReadCharacteristic(characteristic); }
                return false;
            }
        }

        public bool ReadDescriptor(BluetoothGattDescriptor descriptor)
        {
            lock (_sync)
            {
                if (_gatt != null && !IsDisposed) { return _gatt.ReadDescriptor(descriptor); }
                return false;
            }
        }

        public bool ReadRemoteRssi()
        {
            lock (_sync)
            {
                if (_gatt != null && !IsDisposed) { return _gatt.ReadRemoteRssi(); }
                return false;
            }
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            lock (_sync)
            {
                if (_gatt != null && !IsDisposed) { return _gatt.SetCharacteristicNotification(characteristic, enable); }
                return false;
            }
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            lock (_sync)
            {
                if (_gatt != null && !IsDisposed) { return _gatt.WriteCharacteristic(characteristic); }
                return false;
            }
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            lock (_sync)
            {
                if (_gatt != null && !IsDisposed) { return _gatt.WriteDescriptor(descriptor); }
                return false;
            }
        }

        #endregion

        #region Dispose
        /// <summary>
        /// Repeat calls return at once.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed) { return; }
            OnDispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose passes disposing=true. The reference is read and cleared under the lock, so only
        /// one caller gets closeTarget, and the platform disconnect and close then run outside the
        /// lock.
        /// </summary>
        protected virtual void OnDispose(bool disposing)
        {
            IsDisposed = true;
            BluetoothGatt closeTarget = null;

            // Check to see if Dispose has already been called.
            if (_gatt != null)
            {
                lock(_sync)
                {
                    if(_gatt != null) 
                    {
                        closeTarget = _gatt;
                        _gatt = null;
                    }
                    IsDisposed = true;
                }

                // If disposing equals true, dispose all managed
                // and unmanaged resources.
                if (closeTarget != null)
                {
                    // An explicit Dispose disconnects and then closes the gatt. The
                    // disposing=false path only closes it.
                    if (disposing)
                    {
                        // Call the appropriate methods to clean up
                        // managed resources here.
                        closeTarget.Disconnect();
                        closeTarget.Close();
                    }
                    else
                    {
                        // Dispose unmanaged managed resources.
                        closeTarget.Close();
                    }
                    closeTarget = null;
                }

                
            }
        }

        #endregion
    }
}
