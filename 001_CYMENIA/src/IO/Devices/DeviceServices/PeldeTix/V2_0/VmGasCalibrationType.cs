/*
 * Gas calibration kinds for V2_0 devices, numbered from zero, so VM_CALIBRATION_TYPE_NONE is the
 * default.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V2_0
{
    public enum VmGasCalibrationType
    {
        VM_CALIBRATION_TYPE_NONE,
        VM_CALIBRATION_TYPE_AMBIENT,
        VM_CALIBRATION_TYPE_SCRUBBER,
        VM_CALIBRATION_TYPE_TANK,
        VM_CALIBRATION_TYPE_MULTI
    }
}
