using System;

namespace CYMENIA.IO.Bluetooth
{
    /// <summary>
    /// Marks a wireless characteristic with how its value should be handled.
    /// </summary>
    public class BluetoothCharacteristicConfigurationAttribute : Attribute
    {
        /// <summary>
        /// Determine whether a value shall be read on characteristic change
        /// </summary>
        public bool InitializeValue { get; }

        /// <summary>
        /// By default, the value is read.
        /// </summary>
        public BluetoothCharacteristicConfigurationAttribute(bool initializeValue = true)
        {
            InitializeValue = initializeValue;
        }
    }
}
