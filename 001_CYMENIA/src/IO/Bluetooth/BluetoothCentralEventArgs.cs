using System;

namespace CYMENIA.IO.Bluetooth
{
    // Summary: Represents bluetooth event args thats about a central instance.
    public class BluetoothCentralEventArgs : EventArgs
    {
        // Summary: The central instance about which the event is concerned. 
        public IBluetoothCentral Central { get; private set; }

        public BluetoothCentralEventArgs(IBluetoothCentral central)
        {
            Central = central;
        }
    }
}
