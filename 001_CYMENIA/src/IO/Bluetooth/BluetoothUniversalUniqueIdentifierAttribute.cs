/*
 * Attribute that tags code with a Bluetooth UUID, parsed from its string form by BluetoothHelper
 * when the attribute is constructed.
 */
using System;

namespace CYMENIA.IO.Bluetooth;

public class BluetoothUniversalUniqueIdentifierAttribute : Attribute
{
    public Guid UniversalUniqueIdentifier { get; }

    public BluetoothUniversalUniqueIdentifierAttribute(string universalUniqueIdentifierString)
    {
        UniversalUniqueIdentifier = BluetoothHelper.ParseUniveralUniqueIdentifier(universalUniqueIdentifierString);
    }
}
