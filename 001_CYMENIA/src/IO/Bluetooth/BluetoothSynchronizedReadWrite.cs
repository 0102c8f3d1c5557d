using System;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.IO.Bluetooth;

/// <summary>
/// Helper class for synchronizing read/write operations.
/// </summary>
public class BluetoothSynchronizedReadWrite : BaseDisposable
{
    private IBluetoothCharacteristic _characteristic;
    private TaskCompletionSource<BluetoothError> _tcs;
    private bool _readMode;

    /// <summary>
    /// Subscribes at once, so it must exist before the read or write is issued or a fast completion
    /// could be missed. Read mode also accepts ValueUpdated, so a notification completes a pending
    /// read.
    /// </summary>
    public BluetoothSynchronizedReadWrite(IBluetoothCharacteristic characteristic, bool read)
    {
        _tcs = new TaskCompletionSource<BluetoothError>();
        _characteristic = characteristic;
        _readMode = read;
        if (read)
        {
            _characteristic.ValueRead += OnComplete;
            _characteristic.ValueUpdated += OnComplete;
        }
        else
        {
            _characteristic.ValueWrote += OnComplete;
        }
    }

    /// <summary>
    /// The value as read back (when read).
    /// </summary>
    public byte[] Value { get; private set; }

    /// <summary>
    /// The error (or success) of the operation.
    /// </summary>
    public BluetoothError Error { get; private set; }

    /// <summary>
    /// The task to await for operation completion.
    /// Returns the error (or success) value for the operation.
    /// </summary>
    public Task<BluetoothError> Task => _tcs?.Task;

    /// <summary>
    /// True if the operation is complete.
    /// </summary>
    public bool IsComplete => _tcs?.Task.IsCompleted == true;

    void OnComplete(object sender, BluetoothCharacteristicEventArgs e)
    {
        // A late event after disposal must not touch the task, which disposal has already
        // cancelled.
        if (IsDisposed)
        {
            return;
        }
        AssertUtil.IsTrue(sender == _characteristic);
        if (sender != _characteristic)
        {
            _tcs.TrySetException(new BluetoothIOException(BluetoothError.FAIL));
            return;
        }
        // Detaches from all three events so each instance completes once; removing a handler that
        // was never added has no effect.
        _characteristic.ValueRead -= OnComplete;
        _characteristic.ValueUpdated -= OnComplete;
        _characteristic.ValueWrote -= OnComplete;
        if (_readMode)
        {
            Value = _characteristic.CachedValue;
        }
        Error = e.Error;
        // Failure faults the task with BluetoothIOException, so awaiting throws instead of
        // returning the error.
        if (!Error.IsSuccess)
        {
            _tcs.TrySetException(new BluetoothIOException(Error));
        }
        else
        {
            _tcs.TrySetResult(Error);
        }
    }

    protected override void OnDispose(bool disposing)
    {
        base.OnDispose(disposing);
        if (!IsComplete)
        {
            // Disposing before completion cancels the task, so awaiters see a cancellation.
            _tcs?.TrySetCanceled();
        }
        
        if (_characteristic != null)
        {
            _characteristic.ValueRead -= OnComplete;
            _characteristic.ValueUpdated -= OnComplete;
            _characteristic.ValueWrote -= OnComplete;
            _characteristic = null;
        }
    }
}
