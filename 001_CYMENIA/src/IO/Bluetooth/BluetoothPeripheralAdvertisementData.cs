using System;
using System.Collections.Generic;
using System.Linq;

namespace CYMENIA.IO.Bluetooth
{
    /// <summary>
    /// What a peripheral last advertised: its name, signal, the services it announces and its
    /// manufacturer and service data. TimeReceived marks when it was heard, so a central can drop
    /// peripherals that stopped advertising.
    /// </summary>
    public class BluetoothPeripheralAdvertisementData
    {
        public BluetoothPeripheralAdvertisementData(string name, int rssi, IEnumerable<Guid> serviceIdentifiers,
            byte[] manufacturerData = null, IDictionary<Guid, byte[]> serviceData = null)
        {
            Name = name ?? "";
            Rssi = rssi;
            ServiceIdentifiers = (serviceIdentifiers ?? Enumerable.Empty<Guid>()).ToList();
            ManufacturerData = manufacturerData;
            ServiceData = serviceData ?? new Dictionary<Guid, byte[]>();
            TimeReceived = DateTime.Now;
        }

        public string Name { get; }

        /// <summary>
        /// Signal strength in dBm.
        /// </summary>
        public int Rssi { get; }

        public IReadOnlyList<Guid> ServiceIdentifiers { get; }

        /// <summary>
        /// The manufacturer specific bytes after the company identifier, or null.
        /// </summary>
        public byte[] ManufacturerData { get; }

        public IDictionary<Guid, byte[]> ServiceData { get; }

        public DateTime TimeReceived { get; set; }

        public IEnumerable<BluetoothServiceType> ServiceTypes =>
            ServiceIdentifiers.Select(x => x.GetBluetoothServiceType()).Where(x => x != BluetoothServiceType.Unknown);

        public bool HasService(BluetoothServiceType type)
        {
            return ServiceIdentifiers.Contains(type.GetBluetoothUniveralUniqueIdentifier());
        }

        public bool IsStale(TimeSpan interval)
        {
            return DateTime.Now - TimeReceived > interval;
        }

        /// <summary>
        /// Makes the data stale at once, e.g. when the device is about to restart under another
        /// identity.
        /// </summary>
        public void Expire()
        {
            TimeReceived = DateTime.MinValue;
        }
    }
}
