namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V1_5
{
    /// <summary>
    /// Sensor surroundings as firmware 1.5 sends them (the same record in 1.3, 1.4 and 1.5).
    /// </summary>
    public class VmEnvironmentMeasureV1_5 : VmEnvironmentMeasure<VmEnvironmentMeasureV1_5>
    {
    }
}
