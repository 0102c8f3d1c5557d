/*
 * Immutable value types for the results of the calibration steps. The gas type holds a raw ADC
 * reading with ambient readings, the syringe type holds breath volume statistics for one venturi
 * size, and the tank type holds a validity flag. GasCalibration.Validate and
 * SyringeCalibration.Validate take the first two.
 */
namespace CYMENIA.IO.Devices.DeviceServices.PeldeTix
{
    using Data = CYMENIA.Common.Data;

    /// <summary>
    /// GasCalibration.Validate reads only AdcValue from this struct.
    /// </summary>
    public struct GasCalibrationMetrics
    {
        public GasCalibrationMetrics(double adcValue, double adcCoefficient, double pressure, double temperature, double o2Thermistor, double humidity)
        {
            AdcValue = adcValue;
            AdcCoefficient = adcCoefficient;
            Pressure = pressure;
            Temperature = temperature;
            O2Thermistor = o2Thermistor;
            Humidity = humidity;
        }

        public double AdcValue { get; }
        public double AdcCoefficient { get; }
        public double Pressure { get; }
        public double Temperature { get; }
        public double O2Thermistor { get; }
        public double Humidity { get; }
    }

    public struct SyringeCalibrationMetrics
    {
        /// <summary>
        /// SyringeCalibration compares GoalVolume directly with Max and Min, so these values must
        /// share one unit.
        /// </summary>
        public SyringeCalibrationMetrics(float goalVolume, float mean, float stdDev, float max, float min, ushort breathCount, Data.VO2VenturiSize venturiSize)
        {
            GoalVolume = goalVolume;
            Mean = mean;
            StdDev = stdDev;
            Max = max;
            Min = min;
            BreathCount = breathCount;
            VenturiSize = venturiSize;
        }

        public float GoalVolume { get; }
        public float Mean { get; }
        public float StdDev { get; }
        /// <summary>
        /// StdDev is converted as litres to millilitres, because the syringe limits are in
        /// millilitres; for example, 0.025 becomes 25.
        /// </summary>
        public float StdDevInMilliliters => Data.Units.MeasurementUnitConverter.Litre.ToMillilitre(StdDev);
        public float Max { get; }
        public float Min { get; }
        public ushort BreathCount { get; }
        public Data.VO2VenturiSize VenturiSize { get; }
    }

    /// <summary>
    /// default(TankCalibrationMetrics) has IsValid false.
    /// </summary>
    public struct TankCalibrationMetrics
    {
        public TankCalibrationMetrics(bool valid)
        {
            IsValid = valid;
        }

        public bool IsValid { get; }
    }
}
