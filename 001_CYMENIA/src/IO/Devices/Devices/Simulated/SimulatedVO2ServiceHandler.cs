using CYMENIA.Common.Data;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
    /// <summary>
    /// Simulated analyzer handler: the breathing and gas values an analyzer reports, each from the
    /// source the device adds for it.
    /// </summary>
    public class SimulatedVO2ServiceHandler : SimulatedServiceHandler
    {
        public SimulatedVO2ServiceHandler(IDevice device)
            : base("VO2", new[]
            {
                MeasurementType.RespiratoryFrequency,
                MeasurementType.TidalVolume,
                MeasurementType.Ventilation,
                MeasurementType.FractionOfExpiredOxygen,
                MeasurementType.FractionOfExpiredCO2,
                MeasurementType.OxygenConsumption,
                MeasurementType.CarbonDioxideProduction,
                MeasurementType.EqO2,
                MeasurementType.EqCO2,
                MeasurementType.FlowSensorTemp
            }, device)
        {
        }
    }
}
