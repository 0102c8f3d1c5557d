/*
 * Groups read, write and wait operations on one characteristic so they can be cancelled together.
 * Each call checks that the context is live and the peripheral connected, creates a
 * BluetoothSynchronizedReadWrite that subscribes to the characteristic's events, and records it.
 * Reads and writes then issue the request, and callers await the returned object's Task. Disposal,
 * whether direct or triggered by the cancellation token, disposes every recorded operation. That
 * cancels any still pending and releases the token registration.
 */
using System.Collections.Generic;
using System.Threading;
using CYMENIA.BaseTypes;

namespace CYMENIA.IO.Bluetooth;

/// <summary>
/// Context for synchonrized reead/write operations.
/// </summary>
public class BluetoothSynchronizedReadWriteContext : BaseDisposable
{
    private IBluetoothCharacteristic _characteristic;
    private List<BluetoothSynchronizedReadWrite> _operations;
    private CancellationToken _cancelToken;
    private CancellationTokenRegistration _reg;

    public BluetoothSynchronizedReadWriteContext(IBluetoothCharacteristic characteristic, CancellationToken cancelToken)
    {
        _characteristic = characteristic;
        _operations = new List<BluetoothSynchronizedReadWrite>();
        _cancelToken = cancelToken;
        // If the token is already cancelled, Register runs the callback at once, so the context is
        // disposed before construction returns.
        _reg = _cancelToken.Register(() => Dispose());
    }

    public BluetoothSynchronizedReadWrite ReadValue()
    {
        // Fails fast with FAIL after disposal or when the peripheral is not connected, instead of
        // waiting for a completion event that may never arrive.
        if (IsDisposed || _characteristic.Peripheral.State != BluetoothPeripheralState.Connected)
        {
            throw new BluetoothIOException(BluetoothError.FAIL);
        }
        // The operation subscribes before ReadValue is issued, so a completion raised during or
        // right after the request is not missed.
        BluetoothSynchronizedReadWrite syncRW = new BluetoothSynchronizedReadWrite(_characteristic, true);
        _operations.Add(syncRW);
        _characteristic.ReadValue();
        return syncRW;
    }

    public BluetoothSynchronizedReadWrite WaitForValue()
    {
        if (IsDisposed || _characteristic.Peripheral.State != BluetoothPeripheralState.Connected)
        {
            throw new BluetoothIOException(BluetoothError.FAIL);
        }
        // No request is sent; this completes on the next ValueRead or ValueUpdated event, such as
        // an incoming notification.
        BluetoothSynchronizedReadWrite syncRW = new BluetoothSynchronizedReadWrite(_characteristic, true);
        _operations.Add(syncRW);
        return syncRW;
    }

    public BluetoothSynchronizedReadWrite WriteValue(byte[] value)
    {
        // Sends the whole array; a null array throws here.
        return WriteValue(value, 0, value.Length);
    }

    public BluetoothSynchronizedReadWrite WriteValue(byte[] value, int offset, int len)
    {
        if (IsDisposed || _characteristic.Peripheral.State != BluetoothPeripheralState.Connected)
        {
            throw new BluetoothIOException(BluetoothError.FAIL);
        }
        BluetoothSynchronizedReadWrite syncRW = new BluetoothSynchronizedReadWrite(_characteristic, false);
        _operations.Add(syncRW);
        _characteristic.WriteValue(value, offset, len);
        return syncRW;
    }

    protected override void OnDispose(bool disposing)
    {
        base.OnDispose(disposing);
        // Completed operations only unsubscribe, while pending ones are cancelled, so their
        // awaiting callers see a cancelled task.
        foreach (BluetoothSynchronizedReadWrite op in _operations)
        {
            op.Dispose();
        }
        _operations.Clear();
        _reg.Dispose();
    }
}
