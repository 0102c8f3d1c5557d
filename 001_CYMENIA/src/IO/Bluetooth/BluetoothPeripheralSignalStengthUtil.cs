/*
 * Maps an RSSI reading to one of four strength levels by first clamping and scaling it to a
 * quality from 0 to 100.
 */
namespace CYMENIA.IO.Bluetooth;

public static class BluetoothPeripheralSignalStengthUtil
{
    public static BluetoothPeripheralSignalStength FromRSSI(int rssi)
    {
        int quality;
        if (rssi <= -100)
        {
            quality = 0;
        }
        else if (rssi >= -50)
        {
            quality = 100;
        }
        else
        {
            // Linear between the clamps: -75 gives 50, which is Medium; -65 gives 70, High; -99
            // gives 2, Low; and -100 gives 0, None.
            quality = 2 * (rssi + 100);
        }

        if (quality >= 70)
        {
            return BluetoothPeripheralSignalStength.High;
        }
        else if (quality >= 40)
        {
            return BluetoothPeripheralSignalStength.Medium;
        }
        else if (quality > 0)
        {
            return BluetoothPeripheralSignalStength.Low;
        }
        else
        {
            return BluetoothPeripheralSignalStength.None;
        }
    }
}
