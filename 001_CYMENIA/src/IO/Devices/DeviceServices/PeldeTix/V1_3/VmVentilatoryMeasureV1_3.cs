namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V1_3
{
    /// <summary>
    /// Breathing values of one breath as firmware 1.3 sends them (the same record in 1.3, 1.4 and 1.5).
    /// </summary>
    public class VmVentilatoryMeasureV1_3 : VmVentilatoryMeasure<VmVentilatoryMeasureV1_3>
    {
    }
}
