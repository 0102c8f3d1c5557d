/*
 * Syringe calibration modes: one or three litres, each over ten breaths.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    public enum PeldeTixDeviceSyringeMode
    {
        OneLitreTenBreath,
        ThreeLitreTenBreath
    }
}
