/*
 * Contract for a device service handler that drives a fitness machine: it reports the measurements
 * and value ranges the machine offers, which targets it accepts, and whether control was obtained.
 */
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.IO.Devices.DeviceServices.FitnessMachine;

namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    public interface IFitnessMachineHandler : IDeviceServiceHandler
    {
        MeasurementType[] AvailableMeasurementTypes { get; }
        RangeValue PowerRange { get; }
        RangeValue SpeedRange { get; }
        RangeValue InclinationRange { get; }
        RangeValue ResistanceLevelRange { get; }

        bool HasPowerMeasurement { get; }
        bool HasSpeedMeasurement { get; }
        bool HasCadenceMeasurement { get; }
        bool HasInclinationMeasurement { get; }

        bool CanSetTargetPower { get; }
        bool CanSetTargetSpeed { get; }
        bool CanSetTargetInclination { get; }

        float TargetPower { get; }
        float TargetSpeed { get; }
        
        /// <summary>
        /// An FTMSControlState rather than a bool, so Uninitialized and Failed can be told apart.
        /// </summary>
        FTMSControlState HasControl { get; }

        Task<bool> SetTargetPowerAsync(float power);
    }
}
