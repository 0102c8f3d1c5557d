/*
 * Wraps one Android BluetoothGatt so that every operation takes the same lock and does nothing
 * once the handle is disposed. When the gatt is gone, operations return false, an empty string or
 * an empty list instead of touching the released object. Dispose takes the gatt out under the lock
 * and disconnects it after leaving the lock. After that, Handle returns null, which lets callback
 * code comparing against it detect events from the released connection.
 */
using System;
using System.Collections.Generic;
using Android.Bluetooth;
using Java.Util;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Android.IO.Bluetooth
{
    /// <summary>
    /// Wrapper for the bluetooth gatt which makes it easier and safer to dispose. </summary>
    public class GattHandle : IDisposable 
    {
        /// <summary>
        /// Set to null by OnDispose; every member reads it under _sync.
        /// </summary>
        BluetoothGatt _gatt;
        object _sync = new object();

        public GattHandle(BluetoothGatt gatt) 
        {
            _gatt = gatt;
            IsDisposed = false;
        }
        /// <summary>
        /// OnDispose sets this before it takes the lock, so it can become true while _gatt is still
        /// set; that is why each operation checks both.
        /// </summary>
        public bool IsDisposed { get; private set; }

        public BluetoothGatt Handle { get { lock (_sync) { return _gatt; } } }

        /// <summary>
        /// Empty string when the gatt is missing, disposed or has no device.
        /// </summary>
        public string Address {
            get {
                
                lock (_sync) {
                    return _gatt != null && !IsDisposed && _gatt.Device != null ? _gatt.Device.Address : string.Empty;
                }
            }
        }

        /// <summary>
        /// After disposal this returns a new empty list, so callers can enumerate without a null
        /// check.
        /// </summary>
        public IList<BluetoothGattService> Services {
            get {
                lock (_sync) {
                    if (_gatt != null && !IsDisposed) {
                        return _gatt.Services;
                    }
                    return new List<BluetoothGattService>();
                }
            }
        }

        /// <summary>
        /// Closes the gatt without disposing the handle: it does not check IsDisposed and leaves
        /// _gatt and IsDisposed unchanged.
        /// </summary>
        public void Close()
        {
            lock (_sync) {
                var local = _gatt;
                if (local == null) return;
                local.Close();
            }
        }
        /// <summary>
        /// An exception from Connect is discarded and reported as false, the same result as for a
        /// disposed handle.
        /// </summary>
        public bool Connect()
        {
            lock (_sync) {
                try {
                    if (_gatt != null && !IsDisposed) {
                        return _gatt.Connect();
                    }
                    return false;
                } catch (Exception x)  {
                    
                    return false;
                }

            }
        }

        /// <summary>
        /// Close the connection. </summary>
        public void Disconnect()
        {
            // No IsDisposed check is needed: after disposal _gatt is null, so the call does
            // nothing, and exceptions are discarded.
            lock (_sync) {
                try {
                    _gatt?.Disconnect();
                } catch (Exception x) {
                }
            }
        }

        public bool DiscoverServices()
        {
            lock (_sync) {
                if (_gatt != null && !IsDisposed) {
                    return _gatt.DiscoverServices();
                }
                return false;
            }
        }

        /// <summary>
        /// This and the read and write methods below only report whether Android accepted the
        /// request; the results arrive later through the gatt's callback.
        /// </summary>
        public bool ReadCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            lock (_sync) {
                if (_gatt != null && !IsDisposed) {
                    return _gatt.ReadCharacteristic(characteristic);
                }
                return false;
            }
        }

        public bool ReadDescriptor(BluetoothGattDescriptor descriptor)
        {
            lock (_sync) {
                if (_gatt != null && !IsDisposed) {
                    return _gatt.ReadDescriptor(descriptor);
                }
                return false;
            }
        }

        public bool ReadRemoteRssi()
        {
            lock (_sync) {
                if (_gatt != null && !IsDisposed) {
                    return _gatt.ReadRemoteRssi();
                }
                return false;
            }
        }

        public bool SetCharacteristicNotification(BluetoothGattCharacteristic characteristic, bool enable)
        {
            lock (_sync) {
                if (_gatt != null && !IsDisposed) {
                    return _gatt.SetCharacteristicNotification(characteristic, enable);
                }
                return false;
            }
        }

        public bool WriteCharacteristic(BluetoothGattCharacteristic characteristic)
        {
            lock (_sync) {
                if (_gatt != null && !IsDisposed) {
                    return _gatt.WriteCharacteristic(characteristic);
                }
                return false;
            }
        }

        public bool WriteDescriptor(BluetoothGattDescriptor descriptor)
        {
            lock (_sync) {
                if (_gatt != null && !IsDisposed) {
                    return _gatt.WriteDescriptor(descriptor);
                }
                return false;
            }
        }


        /// <summary>
        /// A second call returns at once; the first runs OnDispose(true), which disconnects rather
        /// than closes the gatt.
        /// </summary>
        public void Dispose()
        {
            if (IsDisposed) return;

            OnDispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Frees all resources used by this handle. 
        /// </summary>
        protected virtual void OnDispose(bool disposing)
        {
            // The gatt is taken out under the lock, and Disconnect or Close runs after the lock is
            // released, so no other member can reach it during shutdown and the lock is not held
            // across the Android call. Passing true disconnects and passing false closes.
            IsDisposed = true;

            BluetoothGatt local = null;
            if (_gatt != null) {
                lock (_sync) {
                    if (_gatt != null) {
                        local = _gatt;
                        _gatt = null;
                    }
                    IsDisposed = true;
                }
                if (local != null) {
                    if (disposing) local.Disconnect();
                    else local.Close();
                    local = null;

                }
            }
        }
    }

}
