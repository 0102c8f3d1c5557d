/*
 * Characteristic property bits; each member is a single bit, so one Flags value can hold several
 * and is tested bitwise.
 */
using System;

namespace CYMENIA.IO.Bluetooth
{
    /// <summary>
    /// <see cref="IBluetoothCharacteristic"/> Properties
    /// Defined by CBCharacteristicProperties iOS enum: https://developer.apple.com/documentation/corebluetooth/cbcharacteristicproperties
    /// </summary>
    [Flags]
    public enum BluetoothCharacteristicFlags : uint
    {
        Broadcast = 0x1,
        Read = 0x2,
        WriteWithoutResponse = 0x4,
        /// <summary>
        /// Separate from WriteWithoutResponse; a characteristic may set either or both.
        /// </summary>
        WriteWithResponse = 0x8,
        Notify = 0x10,
        Indicate = 0x20,
        AuthenticatedSignedWrites = 0x40,
        ExtendedProperties = 0x80,
        NotifyEncryptionRequired = 0x100,
        IndicateEncryptionRequired = 0x200,
    }
}
