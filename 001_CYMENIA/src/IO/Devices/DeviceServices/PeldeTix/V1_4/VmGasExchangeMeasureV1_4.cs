namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix.V1_4
{
    /// <summary>
    /// Oxygen values of one breath as firmware 1.4 sends them (the same record in 1.3, 1.4 and 1.5).
    /// </summary>
    public class VmGasExchangeMeasureV1_4 : VmGasExchangeMeasure<VmGasExchangeMeasureV1_4>
    {
    }
}
