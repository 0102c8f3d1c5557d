/*
 * Serializes GATT operations for one Android BLE connection. Read, Write, EnableNotification and
 * DiscoverServices queue action objects, and ProcessQueue issues at most one at a time, keeping it
 * in _currentAction until its platform callback arrives. Each platform override converts the
 * status and passes it to a Complete method. That method checks the callback belongs to the
 * attached device and posts the listener notification to the main thread through Run; for the four
 * queued operation types it then calls FinishAction to free the slot and start the next action.
 * AttachGatt must come first, Execute starts the pump, and Clear fails all pending actions.
 */
using Android.Bluetooth;
using Android.Runtime;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using CYMENIA.IO.Bluetooth;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common;
using CYMENIA.IO;
using CYMENIA.Threading;
using System.Collections.Concurrent;

namespace CYMENIA.Android.IO.Bluetooth.Android16
{
    /// <summary>
    /// Subclasses BluetoothGattCallback and also owns the operation queue, so the same object
    /// issues commands and receives their completions.
    /// </summary>
    class BleGattExecutorAndroid16 : BluetoothGattCallback
    {
        /// <summary>
        /// An operation the queue runs. Execute issues the platform request; in every action shown,
        /// a refused request or an exception is reported at once as a FAIL completion, which later
        /// releases the queue. Cancel reports a FAIL completion without issuing anything.
        /// </summary>
        public interface ServiceAction
        {
            bool Execute(BleGattExecutorAndroid16 exe, GattHandle bluetoothGatt);
            void Cancel(BleGattExecutorAndroid16 exe, GattHandle bluetoothGatt);
        }

        /// <summary>
        /// Pending actions in FIFO order. It is also the lock object that guards _currentAction and
        /// the dequeue-and-issue step.
        /// </summary>
        private readonly Queue<ServiceAction> _queue = new Queue<ServiceAction>();
        /// <summary>
        /// The connection that actions are issued on and that callbacks are matched against; null
        /// until AttachGatt.
        /// </summary>
        private GattHandle _gattHandle;
        /// <summary>
        /// False until AttachGatt. While it is false, the enqueue methods drop requests silently
        /// and every Complete method except CompleteCharacteristicRead ignores callbacks. Nothing
        /// here sets it back to false.
        /// </summary>
        private bool _enabled;
        private readonly BleExecutorListener _listener;

        /// <summary>
        /// The action that was issued and is waiting for its callback, or null when idle. While it
        /// is non-null ProcessQueue issues nothing, so the next action waits until a completion or
        /// Clear resets it.
        /// </summary>
        private  volatile ServiceAction _currentAction;

        public BleGattExecutorAndroid16(BleExecutorListener listener)
        {
            _listener = listener;
            _enabled = false;
        }

        #region Public Api
        /// <summary>
        /// Binds the executor to a connection and enables queuing. The queue and _currentAction are
        /// not reset, so actions left from an earlier handle stay pending and run against this one.
        /// </summary>
        public void AttachGatt(GattHandle gatt)
        {
            _gattHandle = null;
            _gattHandle = gatt;
            _enabled = true;
        }

        /// <summary>
        /// Only enqueues. The read is issued when ProcessQueue reaches it, which needs Execute or
        /// the completion of an earlier action; the result reaches the listener's
        /// OnCharacteristicRead.
        /// </summary>
        public void Read(BluetoothGattCharacteristic characteristic)
        {
            if (!_enabled) { return; }
            lock (_queue)
            {
                _queue.Enqueue(new ReadAction(characteristic));
            }
        }

        /// <summary>
        /// Queues a NotifyAction. enable=false turns updates off, and when enabling,
        /// indication=true asks for indications instead of notifications. Completion comes from the
        /// descriptor write callback and is reported as OnCharacteristicNotifyChanged.
        /// </summary>
        public void EnableNotification(BluetoothGattCharacteristic characteristic, bool enable, bool indication)
        {
            if (!_enabled) { return; }
            lock (_queue)
            {
                _queue.Enqueue(new NotifyAction(characteristic, enable, indication));
            }
        }

        /// <summary>
        /// The array is stored by reference until the action runs, so changes made to it before
        /// then change the bytes passed to SetValue.
        /// </summary>
        public void Write(BluetoothGattCharacteristic characteristic, byte[] value)
        {
            if (!_enabled) { return; }
            lock (_queue)
            {
                _queue.Enqueue(new WriteAction(characteristic, value));
            }
        }

        /// <summary>
        /// Queues service discovery; the outcome reaches the listener's OnServicesDiscovered.
        /// </summary>
        public void DiscoverServices()
        {
            if (!_enabled) { return; }
            lock (_queue)
            {
                _queue.Enqueue(new DiscoverAction());
            }
        }

        /// <summary>
        /// Frees the in-flight slot and cancels every queued action. Each Cancel reports a FAIL
        /// completion that is posted to the main thread, so listeners get those failures after
        /// Clear returns. Each of those completions also calls FinishAction, which finds the queue
        /// empty unless new actions were added meanwhile. The action already in flight is not
        /// cancelled; its own platform callback still goes through the normal completion path.
        /// </summary>
        public void Clear()
        {
            if (!_enabled) { return; }
            lock (_queue)
            {
                _currentAction = null;
                // cancel all actions
                var list = new Queue<ServiceAction>(_queue);
                // The snapshot was taken first, so the Cancel calls below loop over a list the
                // Clear does not change.
                _queue.Clear();
                foreach (var op in list)
                {
                    op.Cancel(this, _gattHandle);
                }
            }
        }
        #endregion

        #region Action Functions
        /// <summary>
        /// Runs after a completion has been delivered. It frees the slot and then pumps the next
        /// action. Reads, writes, descriptor writes and discoveries call it, which are the
        /// operation types the queue issues.
        /// </summary>
        private void FinishAction()
        {
            lock(_queue)
            {
                _currentAction = null;
            }

            ProcessQueue();
        }

        /// <summary>
        /// Starts the pump on the main thread. Enqueuing alone issues nothing, so call this after
        /// queuing work while idle; later actions are pumped by each completion. Example: Read,
        /// Write, then Execute issues the read, and the read's completion runs FinishAction, which
        /// issues the write.
        /// </summary>
        public void Execute()
        {
            // create a task to pump the main sync loop 
            Run(() =>
            {
                ProcessQueue();
            });
        }

        /// <summary>
        /// Issues at most one action. It returns early if an action is in flight, if there is no
        /// live handle, or if the queue is empty (TryDequeue yields null). The action is marked
        /// current before Execute, so a FAIL completion that Execute reports clears that mark
        /// through its posted FinishAction.
        /// </summary>
        private void ProcessQueue()
        {
            lock (_queue)
            {
                if (_currentAction != null) { return; }
                // Pending actions stay queued here; they are not cancelled.
                if (_gattHandle == null || _gattHandle.IsDisposed) { return; } // the gattHandle is disposed, we have to stop procession

                _queue.TryDequeue(out var action);
                _currentAction = action;
                if (action == null) { return; }

                // The return value is ignored: the action reports its own failure through a
                // Complete method.
                action.Execute(this, _gattHandle);
                // Keeps the lock for 10 ms after issuing, so concurrent enqueues and finishes wait
                // at least that long.
                Thread.Sleep(10);
            }
        }
        #endregion

        #region Override
        /// <summary>
        /// Each override converts the platform status with FromGattStatus and hands off to its
        /// public Complete method. The actions also call those methods directly with
        /// BluetoothError.FAIL for requests that never reached the device.
        /// </summary>
        public override void OnConnectionStateChange(BluetoothGatt gatt, [GeneratedEnum] GattStatus status, [GeneratedEnum] ProfileState newState)
        {
            base.OnConnectionStateChange(gatt, status, newState);
            CompleteConnectionStateChange(gatt, FromGattStatus(status), newState);
        }

        /// <summary>
        /// A callback whose gatt does not match the attached device is shut down and never
        /// reported: closed if it is already disconnected, otherwise asked to disconnect. For the
        /// attached device, handling is posted to the main thread.
        /// </summary>
        public void CompleteConnectionStateChange(BluetoothGatt gatt, BluetoothError err, [GeneratedEnum] ProfileState newState)
        {
            if (!_enabled) { return; }

            if (!ValidateCallbackGatt(gatt))
            {
                if (newState == ProfileState.Disconnected)
                {
                    gatt.Close();
                }
                else
                {
                    gatt.Disconnect();
                }
                return;
            }

            Run(() =>
            {
                // should attempt to reconnect on error 133
                if (newState == ProfileState.Disconnected && err.Code == 133)
                {
                    // Status 133 on disconnect reconnects the same gatt object from a second post
                    // and returns. The queue is not cleared, and the listener never sees this
                    // disconnect.
                    Run(() =>
                    {
                        gatt.Connect();
                    });

                    return;
                }

                // Any other disconnect cancels pending actions. The listener still hears of the
                // disconnect first, because the FAIL completions are posted and run after this
                // lambda.
                if(newState == ProfileState.Disconnected)
                {
                    Clear();
                }

                // propogate event up
                _listener?.OnConnectionStateChange(_gattHandle, err, newState);
            });
        }

        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            base.OnCharacteristicRead(gatt, characteristic, status);
            CompleteCharacteristicRead(gatt, characteristic, FromGattStatus(status));
        }

        /// <summary>
        /// The value is copied on the callback thread, so the main-thread listener gets this
        /// callback's bytes even if the characteristic's value changes before the post runs. data
        /// stays null on failure or when the value is null. This method skips the _enabled check
        /// and matches the gatt by reference, not by device address.
        /// </summary>
        public void CompleteCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, BluetoothError err)
        {
            // A null attached handle against a non-null gatt counts as a mismatch and disconnects
            // that gatt.
            if (gatt != _gattHandle?.Handle)
            {
                gatt.Disconnect();
                return;
            }

            byte[] data = null;
            if (err.IsSuccess)
            {
                var raw = characteristic.GetValue();
                if (raw != null)
                {
                    data = new byte[raw.Length];
                    raw.CopyTo(data, 0);
                }
            }

            Run(() =>
            {
                // FinishAction runs in finally, so the next action starts even if the listener
                // throws.
                try
                {
                    _listener?.OnCharacteristicRead(_gattHandle, characteristic, err, data);
                }
                finally
                {
                    FinishAction();
                }
            });
        }

        public override void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, GattStatus status)
        {
            base.OnReadRemoteRssi(gatt, rssi, status);
            CompleteReadRemoteRssi(gatt, rssi, FromGattStatus(status));
        }

        /// <summary>
        /// RSSI, descriptor-read and characteristic-change completions do not call FinishAction,
        /// because no queued action issues those requests and so no slot waits on them.
        /// </summary>
        public void CompleteReadRemoteRssi(BluetoothGatt gatt, int rssi, BluetoothError err)
        {
            if (!_enabled) { return; }

            if (!ValidateCallbackGatt(gatt))
            {
                gatt.Disconnect();
                return;
            }

            Run(() =>
            {
                _listener?.OnReadRemoteRssi(_gattHandle, rssi, err);
            });
        }

        public override void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
            base.OnDescriptorRead(gatt, descriptor, status);
            CompleteDescriptorRead(gatt, descriptor, FromGattStatus(status));
        }

        public void CompleteDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, BluetoothError err)
        {
            if (!_enabled) { return; }

            if (!ValidateCallbackGatt(gatt))
            {
                gatt.Disconnect();
                return;
            }

            Run(() =>
            {
                _listener?.OnDescriptorRead(_gattHandle, descriptor, err);
            });
        }

        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, GattStatus status)
        {
            base.OnDescriptorWrite(gatt, descriptor, status);
            CompleteDescriptorWrite(gatt, descriptor.Characteristic, FromGattStatus(status));
        }

        /// <summary>
        /// Completion for NotifyAction. The platform reports the descriptor write, and the executor
        /// reports it as a notify change on the owning characteristic.
        /// </summary>
        public void CompleteDescriptorWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, BluetoothError err)
        {
            if (!_enabled) { return; }

            if (!ValidateCallbackGatt(gatt))
            {
                gatt.Disconnect();
                return;
            }

            Run(() =>
            {
                try
                {
                    _listener?.OnCharacteristicNotifyChanged(_gattHandle, characteristic, err);
                }
                finally
                {
                    FinishAction();
                }
            });
        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, GattStatus status)
        {
            base.OnCharacteristicWrite(gatt, characteristic, status);
            CompleteCharacteristicWrite(gatt, characteristic, FromGattStatus(status));
        }

        /// <summary>
        /// Also the failure path for WriteAction, whose Execute and Cancel call this with FAIL.
        /// </summary>
        public void CompleteCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, BluetoothError err)
        {
            if (!_enabled) { return; }

            if (!ValidateCallbackGatt(gatt))
            {
                gatt.Disconnect();
                return;
            }

            Run(() =>
            {
                try
                {
                    _listener?.OnCharacteristicWrite(_gattHandle, characteristic, err);
                }
                finally
                {
                    FinishAction();
                }
            });
        }

        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            base.OnCharacteristicChanged(gatt, characteristic);
            CompleteCharacteristicChanged(gatt, characteristic);
        }

        /// <summary>
        /// Notifications arrive without a request, so this copies the value and reports it with
        /// BluetoothError.OK without touching the queue. An exception thrown while the value is
        /// read or copied is logged as a warning and not passed back to the platform.
        /// </summary>
        public void CompleteCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            if (!_enabled) { return; }

            if (!ValidateCallbackGatt(gatt))
            {
                gatt.Disconnect();
                return;
            }

            try
            {
                // copy data
                byte[] data = null;
                var raw = characteristic.GetValue();
                if (raw != null)
                {
                    data = new byte[raw.Length];
                    raw.CopyTo(data, 0);
                }

                Run(() =>
                {
                    _listener?.OnCharacteristicChanged(_gattHandle, characteristic, BluetoothError.OK, data);
                });                
            }                        
            catch (Exception ex) { Log.Warning(ex.Message); }
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, GattStatus status)
        {
            base.OnServicesDiscovered(gatt, status);
            CompleteServicesDiscovered(gatt, FromGattStatus(status));
        }

        /// <summary>
        /// Completion for DiscoverAction; it frees the slot after the listener runs.
        /// </summary>
        public void CompleteServicesDiscovered(BluetoothGatt gatt, BluetoothError err)
        {
            if (!_enabled) { return; }

            if (!ValidateCallbackGatt(gatt))
            {
                gatt.Disconnect();
                return;
            }

            Run(() =>
            {
                try
                {
                    _listener?.OnServicesDiscovered(_gattHandle, err);
                }
                finally
                {
                    FinishAction();
                }
            });
        }
        #endregion

        #region Utils
        /// <summary>
        /// Keeps the numeric status and the enum name. Example: GattStatus.Success gives its
        /// integer value and the text "Success".
        /// </summary>
        private BluetoothError FromGattStatus(GattStatus status)
        {
            return new BluetoothError((int)status, status.ToString());
        }

        /// <summary>
        /// Posts work to the main thread and logs any exception, so one failing listener cannot
        /// break the callback thread. It always posts, also when called on the main thread.
        /// </summary>
        private void Run(Action x)
        {
            global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    x();
                }
                catch (Exception ex)
                {
                    Log.Error("error in gatt executor " + ex.Message, ex);
                }
            });
        }

        /// <summary>
        /// Matches by device address, not by object identity, so a callback from another
        /// BluetoothGatt instance for the same device is accepted. Returns false when nothing is
        /// attached or when the callback's gatt, device or address is null. Example: attached to
        /// device A, a callback from device B returns false, and the caller disconnects or closes
        /// B.
        /// </summary>
        private bool ValidateCallbackGatt(BluetoothGatt gatt)
        {
            if (_gattHandle?.Handle == null)
            {
                return false;
            }

            if (gatt != null && gatt.Device != null && gatt.Device.Address != null)
            {
                if (gatt.Device?.Address == _gattHandle.Handle.Device?.Address)
                {
                    return true;
                }                    
            }
            return false;
        }
        #endregion
    }

    #region Operations
    /// <summary>
    /// Issues a characteristic read. A false return or an exception becomes an immediate FAIL
    /// completion, so the slot is freed without a platform callback.
    /// </summary>
    internal class ReadAction : BleGattExecutorAndroid16.ServiceAction
    {
        private BluetoothGattCharacteristic _characteristic;

        public ReadAction(BluetoothGattCharacteristic characteristic)
        {
            AssertUtil.IsTrue(characteristic != null);
            _characteristic = characteristic;
        }

        public bool Execute(BleGattExecutorAndroid16 exe, GattHandle bluetoothGatt)
        {
            bool success = false;
            try
            {                
                if (bluetoothGatt.ReadCharacteristic(_characteristic))
                {
                    success = true;
                }
            }
            catch (Exception) { }
            finally
            {
                if (!success)
                {
                    exe.CompleteCharacteristicRead(bluetoothGatt.Handle, _characteristic, BluetoothError.FAIL);
                }
            }
            return success;
        }

        public void Cancel(BleGattExecutorAndroid16 exe, GattHandle bluetoothGatt)
        {
            exe.CompleteCharacteristicRead(bluetoothGatt.Handle, _characteristic, BluetoothError.FAIL);
        }
    }

    internal class WriteAction : BleGattExecutorAndroid16.ServiceAction
    {
        private readonly BluetoothGattCharacteristic _characteristic;
        private readonly byte[] _value;

        public WriteAction(BluetoothGattCharacteristic characteristic, byte[] value)
        {
            AssertUtil.IsTrue(characteristic != null);
            AssertUtil.IsTrue(value != null);

            _characteristic = characteristic;
            _value = value;
        }

        public bool CanWriteWithResponse => (_characteristic.Properties & GattProperty.Write) != 0;
        public bool CanWriteWithoutResponse => (_characteristic.Properties & GattProperty.WriteNoResponse) != 0;

        public bool Execute(BleGattExecutorAndroid16 exe, GattHandle bluetoothGatt)
        {
            bool success = false;
            try
            {
                // The write type follows the characteristic's properties. With-response wins when
                // both are set; if neither is set, the existing WriteType is kept.
                if (CanWriteWithResponse)
                    _characteristic.WriteType = GattWriteType.Default;
                else if (CanWriteWithoutResponse)
                    _characteristic.WriteType = GattWriteType.NoResponse;

                // A rejected SetValue is treated like a failed write and reported through the
                // finally block.
                if (_characteristic.SetValue(_value))
                {
                    if (bluetoothGatt.WriteCharacteristic(_characteristic))
                    {
                        success = true;
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                if (!success)
                {
                    exe.CompleteCharacteristicWrite(bluetoothGatt.Handle, _characteristic, BluetoothError.FAIL);
                }
            }
            return success;
        }

        public void Cancel(BleGattExecutorAndroid16 exe, GattHandle bluetoothGatt)
        {
            exe.CompleteCharacteristicWrite(bluetoothGatt.Handle, _characteristic, BluetoothError.FAIL);
        }
    }

    /// <summary>
    /// Starts service discovery. A refusal or an exception is reported as a FAIL discovery
    /// completion.
    /// </summary>
    internal class DiscoverAction : BleGattExecutorAndroid16.ServiceAction
    {
        public DiscoverAction()
        {
        }

        public bool Execute(BleGattExecutorAndroid16 exe, GattHandle bluetoothGatt)
        {
            bool success = false;
            try
            {
                if (bluetoothGatt.DiscoverServices())
                {
                    success = true;
                }
            }
            catch (Exception) { }
            finally
            {
                if(!success)
                {
                    exe.CompleteServicesDiscovered(bluetoothGatt.Handle, BluetoothError.FAIL);
                }
            }
            return success;
        }

        public void Cancel(BleGattExecutorAndroid16 exe, GattHandle bluetoothGatt)
        {
            exe.CompleteServicesDiscovered(bluetoothGatt.Handle, BluetoothError.FAIL);
        }
    }

    /// <summary>
    /// Changes notification state in two steps: the local SetCharacteristicNotification, then a
    /// write of the matching value to the descriptor with the fixed UUID below. Success means the
    /// descriptor write was started, and completion comes from OnDescriptorWrite.
    /// </summary>
    internal class NotifyAction : BleGattExecutorAndroid16.ServiceAction
    {
        private BluetoothGattCharacteristic _characteristic;
        private bool _enable;
        private bool _indication;

        public NotifyAction(BluetoothGattCharacteristic characteristic, bool enable, bool indication)
        {
            AssertUtil.IsTrue(characteristic != null);
            _characteristic = characteristic;
            _enable = enable;
            _indication = indication;
        }

        public bool Execute(BleGattExecutorAndroid16 exe, GattHandle bluetoothGatt)
        {
            BluetoothGattDescriptor notifyDesc = null;
            bool success = false;

            try
            {
                if (bluetoothGatt.SetCharacteristicNotification(_characteristic, _enable))
                {
                    notifyDesc = _characteristic.GetDescriptor(Java.Util.UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));
                    // A missing descriptor fails the action. The local setting from the previous
                    // step stays as it was set.
                    if (notifyDesc != null)
                    {
                        byte[] descriptorValue = null;
                        if (_enable)
                        {
                            // ToArray turns the platform constant into a new array to pass to
                            // SetValue.
                            if (_indication) { descriptorValue = BluetoothGattDescriptor.EnableIndicationValue.ToArray(); }
                            else { descriptorValue = BluetoothGattDescriptor.EnableNotificationValue.ToArray(); }
                        }
                        else
                        {
                            descriptorValue = BluetoothGattDescriptor.DisableNotificationValue.ToArray();
                        }

                        if (notifyDesc.SetValue(descriptorValue))
                        {
                            if (bluetoothGatt.WriteDescriptor(notifyDesc))
                            {
                                success = true;
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            finally
            {
                if (!success)
                {
                    exe.CompleteDescriptorWrite(bluetoothGatt.Handle, _characteristic, BluetoothError.FAIL);
                }
            }
            return success;
        }
        public void Cancel(BleGattExecutorAndroid16 exe, GattHandle bluetoothGatt)
        {
            exe.CompleteDescriptorWrite(bluetoothGatt.Handle, _characteristic, BluetoothError.FAIL);
        }
    }
    #endregion
}
