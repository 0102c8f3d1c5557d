namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V1_4
{
    /// <summary>
    /// Breathing values of one breath as firmware 1.4 sends them (the same record in 1.3, 1.4 and 1.5).
    /// </summary>
    public class VmVentilatoryMeasureV1_4 : VmVentilatoryMeasure<VmVentilatoryMeasureV1_4>
    {
    }
}
