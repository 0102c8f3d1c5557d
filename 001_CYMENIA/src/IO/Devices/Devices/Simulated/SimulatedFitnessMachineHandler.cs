/*
 * Simulated fitness machine handler that declares power, cadence and speed, each fed by one random
 * measurement source. Its control side reports no targets and no ranges, a successful control
 * state, and a power setter that accepts any value.
 */
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
    public class SimulatedFitnessMachineHandler : SimulatedServiceHandler, IFitnessMachineHandler
    {
        public SimulatedFitnessMachineHandler(IDevice device) :
            base("Fitness Machine", new[] {MeasurementType.CyclingPower, MeasurementType.Cadence, MeasurementType.Speed}, device)
        {
            // One source per declared type, in the same order as the array passed to the base:
            // cycling power is configured with 20 and 40, cadence with 20 and 50, and speed with
            // 25 and 35.
            AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.CyclingPower, 20, 40));
            AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.Cadence, 20, 50));
            AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.Speed, 25, 35));
        }

        /// <summary>
        /// NaN compares unequal to everything, including itself, so callers need float.IsNaN rather
        /// than equality to detect these unset targets.
        /// </summary>
        public float TargetPower => float.NaN;
        public float TargetSpeed => float.NaN;
        public RangeValue PowerRange => RangeValue.InValid;
        public RangeValue SpeedRange => RangeValue.InValid;
        public RangeValue InclinationRange => RangeValue.InValid;
        public RangeValue ResistanceLevelRange => RangeValue.InValid;
        public FTMSControlState HasControl => FTMSControlState.Success;
        public MeasurementType[] AvailableMeasurementTypes => MeasurementTypes;

        /// <summary>
        /// Ignores the requested power and completes with true; nothing is stored, so TargetPower
        /// stays NaN afterwards.
        /// </summary>
        public async Task<bool> SetTargetPowerAsync(float power)
        {
            return await Task.FromResult(true);
        }

        public bool HasPowerMeasurement => true;
        public bool HasSpeedMeasurement => true;
        public bool HasCadenceMeasurement => true;
        public bool HasInclinationMeasurement => false;
        public bool CanSetTargetPower => true;
        public bool CanSetTargetSpeed => false;
        public bool CanSetTargetInclination => false;
    }
}
