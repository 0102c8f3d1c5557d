/*
 * Serializes GATT operations on one Android BluetoothGatt connection and hands every result to a
 * listener on the UI thread. Read, Write, EnableNotification and DiscoverServices only queue an
 * action object. Execute starts the queue, and ProcessQueue then runs at most one action at a
 * time, tracked in _currentAction. Android callbacks arrive through the BluetoothGattCallback
 * overrides, become BluetoothError values and go to the matching Complete method. That method
 * ignores events from any gatt other than the attached handle, posts the listener call to the main
 * thread and, for queued operation kinds, calls FinishAction to start the next action. Actions
 * that cannot start report FAIL through the same Complete methods, so the queue still advances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using CYMENIA.Common.Diagnostics;
using CYMENIA.IO.Bluetooth;
using CYMENIA.Threading;

namespace CYMENIA.Android.IO.Bluetooth {
    /// <summary>
    /// Serves as both the queue and the BluetoothGattCallback, so its overrides receive events only
    /// for a gatt opened with this instance as its callback.
    /// </summary>
    internal class BleGattExecutor : BluetoothGattCallback {
        /// <summary>
        /// One queued GATT operation: Execute asks Android to start it and returns whether the
        /// request was accepted, and Cancel reports FAIL without touching the device. Each
        /// implementation below reports FAIL itself through the executor's Complete method whenever
        /// Execute returns false.
        /// </summary>
        public interface ServiceAction {
            bool Execute(BleGattExecutor exe, GattHandle bluetoothGatt);
            void Cancel(BleGattExecutor exe, GattHandle bluetoothGatt);
        }
        /// <summary>
        /// The handle that every callback's gatt is compared against; null until AttachGatt runs,
        /// and while it is null ProcessQueue starts nothing.
        /// </summary>
        GattHandle _gattHandle;
        readonly BleExecutorListener _listener;
        /// <summary>
        /// Pending actions in FIFO order; this object is also the lock guarding both the queue and
        /// _currentAction.
        /// </summary>
        readonly Queue<ServiceAction> _queue = new Queue<ServiceAction>();
        /// <summary>
        /// The action whose Android callback is still outstanding, or null when idle; while it is
        /// set ProcessQueue starts nothing, which keeps one GATT request in flight at a time.
        /// </summary>
        volatile ServiceAction _currentAction;

        public BleGattExecutor(BleExecutorListener listener)
        {
            _listener = listener;
        }

        /// <summary>
        /// Replaces the handle that incoming callbacks are matched against, so callbacks for any
        /// other BluetoothGatt count as stale from then on; it does not start the queue.
        /// </summary>
        public void AttachGatt(GattHandle gatt) {
            // Detach gatt
            _gattHandle = null;
            _gattHandle = gatt;
        }

        /// <summary>
        /// Only enqueues; nothing is sent until Execute runs or a finishing action drives
        /// ProcessQueue.
        /// </summary>
        public void Read(BluetoothGattCharacteristic characteristic)
        {
            lock (_queue) {            
                _queue.Enqueue(new ReadAction(characteristic));
            }
        }

        public void EnableNotification(BluetoothGattCharacteristic characteristic, bool enable, bool indication)
        {
            lock (_queue) {
                _queue.Enqueue(new NotifyAction(characteristic, enable, indication));
            }
        }

        public void Write(BluetoothGattCharacteristic characteristic, byte[] value)
        {
            lock (_queue) {
                _queue.Enqueue(new WriteAction(characteristic, value));
            }
        }

        public void DiscoverServices()
        {
            lock (_queue) {                
                _queue.Enqueue(new DiscoverAction());
            }
        }

        /// <summary>
        /// Cancels the in-flight action first, then each pending one in queue order, and each
        /// Cancel reports FAIL through a Complete method. Those methods post their work to the main
        /// thread, so the listener calls run after this lock is released. The queue is copied
        /// before clearing so that cancellation walks a fixed snapshot.
        /// </summary>
        public void Clear()
        {
            lock (_queue) {
                var current = _currentAction;
                _currentAction = null;
                var queue = new Queue<ServiceAction>(_queue);
                _queue.Clear();
                current?.Cancel(this, _gattHandle);
                foreach (var action in queue) {
                    action.Cancel(this, _gattHandle);
                }
            }
        }

        /// <summary>
        /// Runs from the posted completion of a queued action; clearing _currentAction and then
        /// calling ProcessQueue is what advances the queue, so a completion path that skips it
        /// leaves every later action waiting.
        /// </summary>
        void FinishAction()
        {
            lock (_queue) {
                _currentAction = null;
            }
            ProcessQueue();
        }

        /// <summary>
        /// Needed after enqueuing, because the enqueue methods never call ProcessQueue; calling it
        /// while an action is in flight adds nothing, since ProcessQueue returns when
        /// _currentAction is set.
        /// </summary>
        public void Execute()
        {
            Run(() =>
            {
                ProcessQueue();
            });
        }

        /// <summary>
        /// Starts the next action only when none is in flight and the attached handle exists and is
        /// not disposed; otherwise the queue is left as it is for a later call.
        /// </summary>
        void ProcessQueue()
        {
            lock (_queue) {
                if (_currentAction == null) {
                    if (_gattHandle == null || _gattHandle.IsDisposed) {
                        return;
                    }
                    ServiceAction item;
                    // On an empty queue TryDequeue yields null, so _currentAction is reset to null
                    // before the early return.
                    _queue.TryDequeue(out item);
                    _currentAction = item;
                    if (item == null) {
                        return;
                    }
                    // Runs under the lock, and the return value is not inspected: a failed start
                    // has already posted a FAIL completion, whose FinishAction runs after this
                    // lock is released.
                    item.Execute(this, _gattHandle);
                }
            }
        }

        public override void OnConnectionStateChange(BluetoothGatt gatt, global::Android.Bluetooth.GattStatus status, ProfileState newState)
        {
            base.OnConnectionStateChange(gatt, status, newState);
            CompleteConnectionStateChange(gatt, FromGattStatus(status), newState);
        }

        /// <summary>
        /// Events from a BluetoothGatt other than the attached one are shut down here instead of
        /// being reported: a stale gatt that reports Disconnected is closed, and one in any other
        /// state is disconnected.
        /// </summary>
        public void CompleteConnectionStateChange(BluetoothGatt gatt, BluetoothError err, ProfileState newState)
        {
            // Check if this is the closed instance. Happens for some unknown reason.
            if (gatt != _gattHandle?.Handle) {
                if (newState == ProfileState.Disconnected) {
                    gatt.Close();
                } else {
                    gatt.Disconnect();
                }
                return;
            }

            Run(() =>
            {
                if (newState == ProfileState.Disconnected) {
                    // On disconnect, every in-flight and queued action is cancelled with FAIL
                    // before the listener learns of the state change.
                    Clear();
                }
                _listener?.OnConnectionStateChange(_gattHandle, err, newState);
            });

        }

        public override void OnCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, global::Android.Bluetooth.GattStatus status)
        {
            base.OnCharacteristicRead(gatt, characteristic, status);
            CompleteCharacteristicRead(gatt, characteristic, FromGattStatus(status));
        }

        public void CompleteCharacteristicRead(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, BluetoothError err)
        {
            if (gatt != _gattHandle?.Handle) {
                gatt.Disconnect();
                return;
            }

            // The value is copied on the callback thread only on success, so on failure the
            // listener receives null data.
            byte[] data = null;
            if (err.IsSuccess) {
                var value = characteristic.GetValue();
                if (value != null) {
                    data = new byte[value.Length];
                    value.CopyTo(data, 0);
                }
            }
            // The finally block makes FinishAction run even if the listener throws, so a listener
            // exception cannot stall the queue.
            Run(() =>
            {
                try {
                    _listener?.OnCharacteristicRead(_gattHandle, characteristic, err, data);
                }
                finally {
                    FinishAction();
                }
            });
        }

        public override void OnReadRemoteRssi(BluetoothGatt gatt, int rssi, global::Android.Bluetooth.GattStatus status)
        {
            base.OnReadRemoteRssi(gatt, rssi, status);
            CompleteReadRemoteRssi(gatt, rssi, FromGattStatus(status));
        }

        /// <summary>
        /// RSSI reads, descriptor reads and characteristic changes do not come from queued actions,
        /// so their Complete methods forward the result without calling FinishAction.
        /// </summary>
        public void CompleteReadRemoteRssi(BluetoothGatt gatt, int rssi, BluetoothError err)
        {
            // Check if this is the closed instance. Happens for some unknown reason.
            if (gatt != _gattHandle?.Handle) {
                gatt.Disconnect();
                return;
            }

            Run(() =>
            {
                _listener?.OnReadRemoteRssi(_gattHandle, rssi, err);

            });
        }

        public override void OnDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, global::Android.Bluetooth.GattStatus status)
        {
            base.OnDescriptorRead(gatt, descriptor, status);
            CompleteDescriptorRead(gatt, descriptor, FromGattStatus(status));
        }

        public void CompleteDescriptorRead(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, BluetoothError err)
        {
            // Check if this is the closed instance. Happens for some unknown reason.
            if (gatt != _gattHandle?.Handle) {
                gatt.Disconnect();
                return;
            }

            Run(() =>
            {
                _listener?.OnDescriptorRead(_gattHandle, descriptor, err);
            });
        }
        public override void OnDescriptorWrite(BluetoothGatt gatt, BluetoothGattDescriptor descriptor, global::Android.Bluetooth.GattStatus status)
        {
            base.OnDescriptorWrite(gatt, descriptor, status);
            // A descriptor write completes a NotifyAction, so it is reported as a notification
            // change for the characteristic that owns the descriptor.
            CompleteDescriptorWrite(gatt, descriptor.Characteristic, FromGattStatus(status));
        }

        public void CompleteDescriptorWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, BluetoothError err)
        {
            // Check if this is the closed instance. Happens for some unknown reason.
            if (gatt != _gattHandle?.Handle) {
                gatt.Disconnect();
                return;
            }

            Run(() =>
            {
                try {
                    _listener?.OnCharacteristicNotifyChanged(_gattHandle, characteristic, err);
                }
                finally {
                    FinishAction();
                }
            });

        }

        public override void OnCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, global::Android.Bluetooth.GattStatus status)
        {
            base.OnCharacteristicWrite(gatt, characteristic, status);
            CompleteCharacteristicWrite(gatt, characteristic, FromGattStatus(status));
        }

        /// <summary>
        /// Completes a WriteAction, whether the result comes from Android or from the action's own
        /// FAIL path.
        /// </summary>
        public void CompleteCharacteristicWrite(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic, BluetoothError err)
        {
            // Check if this is the closed instance. Happens for some unknown reason.
            if (gatt != _gattHandle?.Handle) {
                gatt.Disconnect();
                return;
            }

            Run(() =>
            {
                try {
                    _listener?.OnCharacteristicWrite(_gattHandle, characteristic, err);
                }
                finally {
                    FinishAction();
                }
            });
        }

        public override void OnCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            base.OnCharacteristicChanged(gatt, characteristic);
            CompleteCharacteristicChanged(gatt, characteristic);
        }

        public void CompleteCharacteristicChanged(BluetoothGatt gatt, BluetoothGattCharacteristic characteristic)
        {
            if (gatt != _gattHandle?.Handle) {
                gatt.Disconnect();
                return;
            }
            // A changed-characteristic event has no status, so OK is reported; an exception while
            // copying or posting is logged as a warning instead of being thrown back into the
            // Android callback.
            try {
                byte[] data = null;
                var value = characteristic.GetValue();
                if (value != null) {
                    data = new byte[value.Length];
                    value.CopyTo(data, 0);
                }
                Run(() =>
                {
                    _listener?.OnCharacteristicChanged(_gattHandle, characteristic, BluetoothError.OK, data);
                });
            } catch (Exception x) {
                Log.Warning(x.Message);
            }
        }

        public override void OnServicesDiscovered(BluetoothGatt gatt, global::Android.Bluetooth.GattStatus status)
        {
            base.OnServicesDiscovered(gatt, status);
            CompleteServicesDiscovered(gatt, FromGattStatus(status));
        }

        /// <summary>
        /// Completes a DiscoverAction; the listener runs before FinishAction, so it can queue
        /// follow-up actions before the next action starts.
        /// </summary>
        public void CompleteServicesDiscovered(BluetoothGatt gatt, BluetoothError err)
        {
            if (gatt != _gattHandle?.Handle) {
                gatt.Disconnect();
                return;
            }

            Run(() =>
            {
                try {
                    _listener?.OnServicesDiscovered(_gattHandle, err);
                }
                finally {
                    FinishAction();
                }

            });
        }

        /// <summary>
        /// Keeps both the numeric status and the enum member's name as the error text.
        /// </summary>
        BluetoothError FromGattStatus(global::Android.Bluetooth.GattStatus status)
        {
            return new BluetoothError((int)status, status.ToString());
        }

        /// <summary>
        /// Every listener call goes through here: it is posted to the Xamarin.Forms main thread and
        /// this method returns before it runs, and any exception is logged instead of crashing the
        /// app.
        /// </summary>
        void Run(Action x)
        {
            global::Xamarin.Forms.Device.BeginInvokeOnMainThread(() =>
{
    // Do not crash here
                try {
                    x();
                } catch (Exception ex) {
                    Log.Error("error in gatt executor " + ex.Message, ex);
                }
});
        }
    }

    class ReadAction : BleGattExecutor.ServiceAction
    {
        BluetoothGattCharacteristic _characteristic;

        public ReadAction(BluetoothGattCharacteristic characteristic)
        {
            AssertUtil.IsTrue(characteristic != null);
            _characteristic = characteristic;
        }

        /// <summary>
        /// ok stays false if ReadCharacteristic returns false or throws, and the exception is
        /// discarded; the finally block then reports FAIL so the listener is told and the queue
        /// moves on.
        /// </summary>
        public bool Execute(BleGattExecutor exe, GattHandle bluetoothGatt)
        {
            var ok = false;
            try {
                if (bluetoothGatt.ReadCharacteristic(_characteristic)) {
                    ok = true;
                }
            } catch (Exception) {
            } finally {
                if (!ok) {
                    exe.CompleteCharacteristicRead(bluetoothGatt.Handle, _characteristic, BluetoothError.FAIL);
                }
            }
            return ok;
        }

        /// <summary>
        /// Reports FAIL through the normal completion path, which also calls FinishAction.
        /// </summary>
        public void Cancel(BleGattExecutor exe, GattHandle bluetoothGatt)
        {
            exe.CompleteCharacteristicRead(bluetoothGatt.Handle, _characteristic, BluetoothError.FAIL);

        }
    }

    class WriteAction : BleGattExecutor.ServiceAction
    {
        readonly BluetoothGattCharacteristic _characteristic;
        readonly byte[] _value;

        public WriteAction(BluetoothGattCharacteristic characteristic, byte[] value)
        {
            AssertUtil.IsTrue(characteristic != null);
            AssertUtil.IsTrue(value != null);
            _characteristic = characteristic;
            _value = value;
        }

        public bool CanWriteWithResponse {
            get { return _characteristic.Properties.HasFlag(GattProperty.Write); }
        }

        public bool CanWriteWithoutResponse {
            get { return _characteristic.Properties.HasFlag(GattProperty.WriteNoResponse); }
        }


        /// <summary>
        /// Uses write-with-response when the characteristic allows it and write-without-response
        /// otherwise; with neither property the existing WriteType is kept. A false from SetValue
        /// or WriteCharacteristic, or any exception, reports FAIL.
        /// </summary>
        public bool Execute(BleGattExecutor exe, GattHandle bluetoothGatt)
        {
            var ok = false;
            try {

                if (CanWriteWithResponse) {
                    _characteristic.WriteType = global::Android.Bluetooth.GattWriteType.Default;
                } else if (CanWriteWithoutResponse) {
                    _characteristic.WriteType = global::Android.Bluetooth.GattWriteType.NoResponse;
                }
                if (_characteristic.SetValue(_value)) {
                    if (bluetoothGatt.WriteCharacteristic(_characteristic)) {
                        ok = true;
                    }
                }
            } catch (Exception) {
            } finally {
                if (!ok) {
                    exe.CompleteCharacteristicWrite(bluetoothGatt.Handle, _characteristic, BluetoothError.FAIL);
                }
            }
            return ok;
        }

        public void Cancel(BleGattExecutor exe, GattHandle bluetoothGatt)
        {
            exe.CompleteCharacteristicWrite(bluetoothGatt.Handle, _characteristic, BluetoothError.FAIL);
        }

    }
    class DiscoverAction : BleGattExecutor.ServiceAction
    {
        public DiscoverAction()
        {
        }

        public bool Execute(BleGattExecutor exe, GattHandle bluetoothGatt)
        {
            var ok = false;
            try {
                // Success here only means Android accepted the request; the result arrives later
                // through OnServicesDiscovered.
                if (bluetoothGatt.DiscoverServices()) {
                    ok = true;
                }
            } catch (Exception) {
            } finally {
                if (!ok) {
                    exe.CompleteServicesDiscovered(bluetoothGatt.Handle, BluetoothError.FAIL);
                }
            }
            return ok;
        }

        public void Cancel(BleGattExecutor exe, GattHandle bluetoothGatt)
        {
            exe.CompleteServicesDiscovered(bluetoothGatt.Handle, BluetoothError.FAIL);
        }
    }

    class NotifyAction : BleGattExecutor.ServiceAction
    {
        BluetoothGattCharacteristic _characteristic;
        private readonly bool _enable;
        private readonly bool _indication;

        public NotifyAction(BluetoothGattCharacteristic characteristic, bool enable, bool indication)
        {
            AssertUtil.IsTrue(characteristic != null);
            _characteristic = characteristic;
            _enable = enable;
            _indication = indication;
        }

        /// <summary>
        /// Works in two steps: SetCharacteristicNotification switches local delivery on or off, and
        /// then the value is written to the descriptor with the UUID below. Success is reported
        /// only by Android's descriptor-write callback. A missing descriptor, a false from any
        /// call, or an exception reports FAIL through CompleteDescriptorWrite.
        /// </summary>
        public bool Execute(BleGattExecutor exe, GattHandle bluetoothGatt)
        {
            BluetoothGattDescriptor descriptor = null;
            var ok = false;
            try {
                if (bluetoothGatt.SetCharacteristicNotification(_characteristic, _enable))
                {
                    descriptor = _characteristic.GetDescriptor(Java.Util.UUID.FromString("00002902-0000-1000-8000-00805f9b34fb"));
                    if (descriptor != null) {
                        byte[] value = null;
                        if (this._enable) {
                            // When enabling, the indication flag selects the indication value over
                            // the notification value; disabling writes the same disable value in
                            // both cases.
                            value = _indication ? BluetoothGattDescriptor.EnableIndicationValue.ToArray() :
                                BluetoothGattDescriptor.EnableNotificationValue.ToArray();
                        } else {

                            value = BluetoothGattDescriptor.DisableNotificationValue.ToArray();
                        }
                        if (descriptor.SetValue(value)) {
                            if (bluetoothGatt.WriteDescriptor(descriptor)) {
                                ok = true;
                            }
                        }
                    }
                }
            } catch (Exception) {
            } finally {
                if (!ok) {
                    exe.CompleteDescriptorWrite(bluetoothGatt.Handle, _characteristic, BluetoothError.FAIL);
                }
            }
            return ok;
        }

        public void Cancel(BleGattExecutor exe, GattHandle bluetoothGatt)
        {
            exe.CompleteDescriptorWrite(bluetoothGatt.Handle, _characteristic, BluetoothError.FAIL);
        }
    }
}
