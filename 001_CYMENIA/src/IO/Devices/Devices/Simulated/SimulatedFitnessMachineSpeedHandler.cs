/*
 * Speed variant of the simulated fitness machine handler, declaring power, cadence and
 * inclination. Power and cadence come from random sources and inclination from a sine-wave source.
 * The control side reports no targets or ranges and accepts power settings without effect.
 */
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;

namespace CYMENIA.IO.Devices.Devices.Simulated
{
    public class SimulatedFitnessMachineSpeedHandler : SimulatedServiceHandler, IFitnessMachineHandler
    {
        public SimulatedFitnessMachineSpeedHandler(IDevice device) :
            base("Fitness Machine (Speed)", new[] { MeasurementType.CyclingPower, MeasurementType.Cadence, MeasurementType.Inclination }, device)
        {
            AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.CyclingPower, 20, 40));
            AddMeasurementSource(new RandomSimulatedMeasurementSource(MeasurementType.Cadence, 20, 50));
            // Unlike the other two measurements, inclination uses a sine-wave source, configured
            // here with six numeric arguments.
            AddMeasurementSource(new SinWaveSimulatedMeasurementSource(MeasurementType.Inclination,0,0.2,5,0.1,180,2));
        }

        public float TargetPower => float.NaN;
        public float TargetSpeed => float.NaN;
        public RangeValue PowerRange => RangeValue.InValid;
        public RangeValue SpeedRange => RangeValue.InValid;
        public RangeValue InclinationRange => RangeValue.InValid;
        public RangeValue ResistanceLevelRange => RangeValue.InValid;
        public FTMSControlState HasControl => FTMSControlState.Success;
        public MeasurementType[] AvailableMeasurementTypes => MeasurementTypes;

        /// <summary>
        /// Completes with true for any input and stores nothing, so TargetPower stays NaN.
        /// </summary>
        public async Task<bool> SetTargetPowerAsync(float power)
        {
            return await Task.FromResult(true);
        }

        /// <summary>
        /// These flags are fixed constants set independently of the types passed to the base
        /// constructor, so adding or removing a measurement source does not change them.
        /// </summary>
        public bool HasPowerMeasurement => false;
        public bool HasSpeedMeasurement => true;
        public bool HasCadenceMeasurement => true;
        public bool HasInclinationMeasurement => true;
        public bool CanSetTargetPower => false;
        public bool CanSetTargetSpeed => true;
        public bool CanSetTargetInclination => false;
    }
}
