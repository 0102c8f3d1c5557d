/*
 * Simulated central with no radio. It reports powered on, returns an empty peripheral list and
 * treats no peripheral as valid. Scanning only toggles IsScanning and always reports success.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CYMENIA.IO.Bluetooth.Simulated;

public class SimulatedBluetoothCentral : IBluetoothCentral
{
    public event EventHandler<BluetoothCentralStateChangedEventArgs> StateChanged;
    public event EventHandler<BluetoothCentralEventArgs> PeripheralsScanTimedOut;
    public event EventHandler<BluetoothPeripheralEventArgs> PeripheralAdded;
    public event EventHandler<BluetoothPeripheralEventArgs> PeripheralRemoved;

    private IEnumerable<IBluetoothPeripheral> _peripherals;

    public SimulatedBluetoothCentral()
    {
        _peripherals = new List<IBluetoothPeripheral>();
        IsScanning = false;
        State = BluetoothCentralState.PoweredOn;
        // These run inside the constructor, before any caller can subscribe, so they find no
        // handlers and do nothing.
        StateChanged?.Invoke(null, null);
        PeripheralsScanTimedOut?.Invoke(null, null);
        PeripheralAdded?.Invoke(null, null);
        PeripheralRemoved?.Invoke(null, null);
    }

   public BluetoothCentralState State { get; set; }

   public bool IsScanning { get; set; }

    public IEnumerable<IBluetoothPeripheral> GetPeripherals()
   {
       return _peripherals;
   }

   public bool IsPeripheralValid(IBluetoothPeripheral peripheral)
   {
       // Every peripheral is reported invalid, including any a caller might pass in.
       return false;
   }

   /// <summary>
   /// Ignores the service filter and both intervals. Nothing is discovered and
   /// PeripheralsScanTimedOut is never raised, so IsScanning stays true until
   /// StopScanningForPeripherals.
   /// </summary>
   public async Task<bool> StartScanningForPeripheralsAsync(IList<Guid> serviceIdentifiers, TimeSpan? scanTimeoutInterval = null, TimeSpan? staleAdvertisementInterval = null)
   {
       IsScanning = true;
       await Task.FromResult(true);
       return true;
   }

   public bool StopScanningForPeripherals()
   {
       IsScanning = false;
       return true;
   }
}
