namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V1_5
{
    /// <summary>
    /// Breathing values of one breath as firmware 1.5 sends them (the same record in 1.3, 1.4 and 1.5).
    /// </summary>
    public class VmVentilatoryMeasureV1_5 : VmVentilatoryMeasure<VmVentilatoryMeasureV1_5>
    {
    }
}
