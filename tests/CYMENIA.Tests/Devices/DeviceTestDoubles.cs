/*
 * Test doubles let a device service handler run without real Bluetooth. A test builds a
 * TestService holding the characteristic types it needs, gives it with a ConnectedTestDevice to a
 * handler, and attaches a MeasurementRecorder. After the handler discovers characteristics, the
 * test feeds bytes through a characteristic's Notify as if the device sent them. It reads what the
 * handler wrote back through Writes and checks what the handler raised through the recorder. The
 * recorder has to exist before the first Notify, because values raised before it subscribes are
 * not collected.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Devices;
using CYMENIA.Threading;

namespace CYMENIA.Tests.Devices
{
    /// <summary>
    /// Handlers raise their events on the UI thread, which ThreadHelper knows by one static id; the
    /// device tests make their own thread that UI thread, so they run alone.
    /// </summary>
    [Xunit.CollectionDefinition(Name, DisableParallelization = true)]
    public class DeviceTestCollection
    {
        /// <summary>
        /// xUnit matches collections by this string, so a test class whose Collection attribute
        /// names another value may run in parallel with these.
        /// </summary>
        public const string Name = "Devices";
    }

    /// <summary>
    /// A connected, interrogated device with the given model number, as a handler sees it once the
    /// device information has been read.
    /// </summary>
    internal class ConnectedTestDevice : AbstractDevice, IBluetoothDevice
    {
        /// <summary>
        /// The model number goes into the device information record, so each test can pick the
        /// firmware a handler reads from it; without an argument the model is 1.0.0.
        /// </summary>
        public ConnectedTestDevice(string modelNumber = "1.0.0", string serialNumber = "T-0001")
            : base(new DeviceSettingsManager())
        {
            Information.Update(new DeviceInformationRecord("system", modelNumber, serialNumber, "maker", true));
            // Interrogation is marked finished, as it would be once the information above has been
            // read.
            InterrogationState = DeviceInterrogationState.Completed;
        }

        public override bool IsValid => true;
        /// <summary>
        /// A new Guid is made once per instance, so two test devices never share an identifier.
        /// </summary>
        public override Guid Identifier { get; } = Guid.NewGuid();
        public override string DisplayName => "Test device";
        public override bool IsDisconnected => false;
        public override bool IsDisconnecting => false;
        public override bool IsConnected => true;
        public override bool IsConnecting => false;
        public override void Connect(bool userAction) { }
        public override void Disconnect(bool userAction) { }

        /// <summary>
        /// The add and remove accessors do nothing, so this event is never raised, and Peripheral
        /// is always null.
        /// </summary>
        public event EventHandler<BluetoothPeripheralStateChangedEventArgs> PeripheralStateChanged { add { } remove { } }
        public IBluetoothPeripheral Peripheral => null;
        public ILastConnectDisconnectAttemptState LastConnectDisconnectAttempt { get; } = new LastConnectDisconnectAttemptState();
        public DateTime LastAutoConnectEvaluation { get; set; }
        public bool AllowAutoMeasurementChannelChange { get; set; }
    }

    /// <summary>
    /// A GATT characteristic: Notify pushes a value as the device would, and every write is kept.
    /// </summary>
    internal class TestCharacteristic : IBluetoothCharacteristic
    {
        public TestCharacteristic(BluetoothCharacteristicType type)
        {
            Type = type;
        }

        /// <summary>
        /// Writes are kept in call order, each as a copy, so later changes to the caller's buffer
        /// leave what a test asserts on unchanged.
        /// </summary>
        public List<byte[]> Writes { get; } = new List<byte[]>();

        public void Notify(params byte[] value)
        {
            // The event runs its subscribers on the calling thread before Notify returns, with
            // error OK; with no subscriber the value is dropped.
            ValueUpdated?.Invoke(this, new BluetoothCharacteristicValueEventArgs(null, Service, this, value, BluetoothError.OK));
        }

        public event EventHandler<BluetoothCharacteristicValueEventArgs> ValueUpdated;
        public event EventHandler<BluetoothCharacteristicEventArgs> SubscriptionChanged;
        /// <summary>
        /// These three events have empty accessors and are never raised.
        /// </summary>
        public event EventHandler<BluetoothCharacteristicEventArgs> ErrorReceived { add { } remove { } }
        public event EventHandler<BluetoothCharacteristicEventArgs> ValueWrote { add { } remove { } }
        public event EventHandler<BluetoothCharacteristicEventArgs> ValueRead { add { } remove { } }

        public bool IsDisposed => false;
        public bool CanRead => false;
        public bool CanNotify => true;
        public bool CanWriteWithResponse => true;
        public bool CanWriteWithoutResponse => true;
        public bool IsNotifying { get; private set; }
        /// <summary>
        /// The Guid is derived from Type, which is what HasCharacteristics(Guid) compares against.
        /// </summary>
        public Guid Identifier => Type.GetBluetoothUniveralUniqueIdentifier();
        public BluetoothCharacteristicType Type { get; }
        public object NativeCharacteristic => null;
        public IBluetoothPeripheral Peripheral => null;
        public BluetoothCharacteristicFlags Flags => default;
        public IBluetoothService Service { get; set; }
        public byte[] CachedValue => null;

        /// <summary>
        /// SubscriptionChanged is raised at once, standing in for the device's confirmation, so a
        /// handler that reacts to it does so inside this call; unsubscribing raises nothing.
        /// </summary>
        public void SubscribeToUpdates()
        {
            IsNotifying = true;
            SubscriptionChanged?.Invoke(this, new BluetoothCharacteristicEventArgs(null, Service, this));
        }

        public void UnsubscribeFromUpdates()
        {
            IsNotifying = false;
        }

        public void ReadValue() { }

        public void WriteValue(byte[] value) => Writes.Add(value.ToArray());

        /// <summary>
        /// Only len bytes from offset are kept: {1,2,3,4} with offset 1 and len 2 records {2,3}.
        /// Skip and Take shorten the range instead of throwing when it runs past the end.
        /// </summary>
        public void WriteValue(byte[] value, int offset, int len) => Writes.Add(value.Skip(offset).Take(len).ToArray());

        public void Dispose() { }
    }

    /// <summary>
    /// A GATT service holding one characteristic per type; discovery reports them in that order.
    /// </summary>
    internal class TestService : IBluetoothService
    {
        /// <summary>
        /// The list keeps the order of the constructor arguments.
        /// </summary>
        private readonly List<TestCharacteristic> _characteristics;

        public TestService(BluetoothServiceType type, params BluetoothCharacteristicType[] characteristics)
        {
            Type = type;
            // Each characteristic points back to this service, so the event args it raises name
            // their service.
            _characteristics = characteristics.Select(x => new TestCharacteristic(x) { Service = this }).ToList();
        }

        /// <summary>
        /// First throws when the type is absent and returns the earliest match when a type was
        /// given twice.
        /// </summary>
        public TestCharacteristic this[BluetoothCharacteristicType type] => _characteristics.First(x => x.Type == type);

        public event EventHandler<BluetoothServiceEventArgs> DiscoveredCharacteristics;

        public IEnumerable<IBluetoothCharacteristic> Characteristics => _characteristics;
        public Guid Identifier => Type.GetBluetoothUniveralUniqueIdentifier();
        public BluetoothServiceType Type { get; }
        public object NativeService => null;

        /// <summary>
        /// The requested identifiers are ignored, and the event reports the whole service
        /// synchronously.
        /// </summary>
        public void DiscoverCharacteristics(params Guid[] characteristicIdentifiers)
        {
            DiscoveredCharacteristics?.Invoke(this, new BluetoothServiceEventArgs(null, this));
        }

        public bool HasCharacteristics(Guid characteristicIdentifier) => _characteristics.Any(x => x.Identifier == characteristicIdentifier);
        public bool HasCharacteristics(BluetoothCharacteristicType type) => _characteristics.Any(x => x.Type == type);
        /// <summary>
        /// FindCharacteristic returns null for a missing type, where the indexer throws.
        /// </summary>
        public IBluetoothCharacteristic FindCharacteristic(BluetoothCharacteristicType type) => _characteristics.FirstOrDefault(x => x.Type == type);
        public void Dispose() { }
    }

    /// <summary>
    /// Collects what a handler raises: single values and batches.
    /// </summary>
    internal class MeasurementRecorder
    {
        public List<MeasurementValue> Values { get; } = new List<MeasurementValue>();
        public List<MeasurementValueBatch> Batches { get; } = new List<MeasurementValueBatch>();

        /// <summary>
        /// Only events raised after this constructor runs are collected.
        /// </summary>
        public MeasurementRecorder(IDeviceServiceHandler handler)
        {
            // Handler events that marshal to the UI thread then run inline on the test thread.
            ThreadHelper.Initialize();
            handler.MeasurementReceived += (sender, value, elapsed) => Values.Add(value);
            handler.MeasurementBatchReceived += (sender, batch) => Batches.Add(batch);
        }

        /// <summary>
        /// Single values come first, then batch items, and the last of that sequence wins, so a
        /// batch item beats a single value whatever order they arrived in. Last throws when no
        /// value of the type exists.
        /// </summary>
        public float Value(MeasurementType type) =>
            Values.Where(x => x.Id.Type == type).Select(x => x.Value)
                .Concat(Batches.SelectMany(b => b.Items).Where(x => x.Id.Type == type).Select(x => x.Value))
                .Last();

        /// <summary>
        /// Has lets a test assert that a type is absent, where Value would throw.
        /// </summary>
        public bool Has(MeasurementType type) =>
            Values.Any(x => x.Id.Type == type) || Batches.SelectMany(b => b.Items).Any(x => x.Id.Type == type);
    }
}
