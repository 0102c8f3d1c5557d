/*
 * Gas codes: CO2 is 0x00, the default, and O2 is 0x01.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public enum GasTypes
    {
        CO2 = 0x00,
        O2 = 0x01
    }
}
