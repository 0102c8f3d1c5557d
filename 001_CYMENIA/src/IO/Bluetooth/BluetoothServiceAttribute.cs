using System;

namespace CYMENIA.IO.Bluetooth;

/// <summary>
/// Attribute class for attaching expected services to service handler types.
/// </summary>
public class BluetoothServiceAttribute : Attribute
{
    /// <summary>
    /// The service identifier.
    /// </summary>
    public BluetoothServiceType Service { get; }

    /// <summary>
    /// One service per attribute; the value is fixed once the attribute is constructed.
    /// </summary>
    public BluetoothServiceAttribute(BluetoothServiceType service)
    {
        Service = service;
    }
}
