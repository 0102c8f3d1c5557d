namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V1_3
{
    /// <summary>
    /// Sensor surroundings as firmware 1.3 sends them (the same record in 1.3, 1.4 and 1.5).
    /// </summary>
    public class VmEnvironmentMeasureV1_3 : VmEnvironmentMeasure<VmEnvironmentMeasureV1_3>
    {
    }
}
