/*
 * Enumerates the measurement kinds the program handles. Each member carries an explicit integer
 * value, a display label in its Description attribute, and the device type or types that produce
 * it in its DeviceTypes attribute. The numbers are set by hand, not by position, so members from
 * one device are not contiguous. PeldeTixUnit readings, for example, sit at 1–16 and again at 46,
 * 47, 49 and 51–56. The enum holds no logic of its own, and everything beyond the name and number
 * lives in the two attributes.
 */
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data {
    public enum MeasurementType {
        /// <summary>
        /// None is 0, so it is the value of any unset or default-initialized MeasurementType. It is
        /// tagged DeviceType.Unknown rather than a real device.
        /// </summary>
        [Description("None")]
        [DeviceTypes(DeviceType.Unknown)]
        None = 0,
        /// <summary>
        /// Members 1 through 16 all name PeldeTixUnit. More PeldeTixUnit members appear further
        /// down with higher numbers, so a check on the integer range cannot select all of one
        /// device's measurements.
        /// </summary>
        [Description("Respiratory Frequency (Rf)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        RespiratoryFrequency = 1,
        [Description("Tidal Volume (Tv)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        TidalVolume = 2,
        [Description("Ventilation (Ve)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        Ventilation = 3,
        [Description("VO2 (Oxygen Consumption)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        OxygenConsumption = 4,
        [Description("VO2/kg (Oxygen Consumption by Weight)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        OxygenConsumptionByWeight = 5,
        [Description("VCO2 (Carbon Dioxide Production)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        CarbonDioxideProduction = 6,
        [Description("VCO2/kg (Carbon Dioxide Production by Weight)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        CarbonDioxideProductionByWeight = 7,
        [Description("RER (Respiratory Exchange Ratio)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        RespiratoryExchangeRatio = 8,
        [Description("Fraction of Expired Oxygen (FeO2)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        FractionOfExpiredOxygen = 9,
        [Description("Fracton of Expired CO2 (FeCO2)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        FractionOfExpiredCO2 = 10,
        [Description("Ambient Pressure (hPa)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        AmbientPressure = 11,
        [Description("Device Temperature (DevTemp)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        FlowSensorTemp = 12,
        [Description("Oxygen Sensor Humidity (O2H)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        OxygenSensorHumidity = 13,
        [Description("Ambient Oxygen Concentration (O2%)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        AmbientO2 = 14,
        [Description("Ambient Carbon Dioxide Concentration (ppm)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        AmbientCO2 = 15,
        [Description("Ventilation by VO2 (Ve/VO2)")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        VentilationVO2 = 16,
        /// <summary>
        /// A member may list several device types. Heart rate here can come from a heart rate
        /// monitor or a fitness machine, so a lookup by device type must test whether the type is
        /// in the list, not compare against a single value.
        /// </summary>
        [Description("Heart Rate (HR)")]
        [DeviceTypes(DeviceType.HeartRateMonitor, DeviceType.FitnessMachine)]
        HeartRate = 17,
        [Description("Heart RR Interval")]
        [DeviceTypes(DeviceType.HeartRateMonitor)]
        HeartRRInterval = 18,
        [Description("SpO2")]
        [DeviceTypes(DeviceType.PulseOximeter)]
        SpO2 = 19,
        /// <summary>
        /// Cadence, Speed and CyclingPower likewise each pair a dedicated sensor type with
        /// FitnessMachine.
        /// </summary>
        [Description("Cadence")]
        [DeviceTypes(DeviceType.SpeedCadenceUnit, DeviceType.FitnessMachine)]
        Cadence = 20,
        [Description("Speed")]
        [DeviceTypes(DeviceType.SpeedCadenceUnit, DeviceType.FitnessMachine)]
        Speed = 21,
        [Description("CyclingPower")]
        [DeviceTypes(DeviceType.CyclingPowerUnit, DeviceType.FitnessMachine)]
        CyclingPower = 22,
        [Description("SmO2")]
        [DeviceTypes(DeviceType.MoxyUnit)]
        SmO2 = 23,
        [Description("THb")]
        [DeviceTypes(DeviceType.MoxyUnit)]
        THb = 24,
        /// <summary>
        /// Members tagged Generic (25, 30–38, 57 and 58) are not bound to one sensor type. Besides
        /// elapsed time, they cover remaining step time, phase type, current and future step
        /// intensities and inclination, lactate, RPE and a user-defined value.
        /// </summary>
        [Description("Elapsed Time")]
        [DeviceTypes(DeviceType.Generic)]
        Elapsed = 25,
        /// <summary>
        /// Distance, Elevation, Longitude and Latitude (26–29) are the GeoLocation members.
        /// </summary>
        [Description("Distance")]
        [DeviceTypes(DeviceType.GeoLocation)]
        Distance = 26,
        [Description("Elevation")]
        [DeviceTypes(DeviceType.GeoLocation)]
        Elevation = 27,
        [Description("Longitude")]
        [DeviceTypes(DeviceType.GeoLocation)]
        Longitude = 28,
        [Description("Latitude")]
        [DeviceTypes(DeviceType.GeoLocation)]
        Latitude = 29,
        [Description("Remaining Time")]
        [DeviceTypes(DeviceType.Generic)]
        RemainingStepTime = 30,
        [Description("Phase Type")]
        [DeviceTypes(DeviceType.Generic)]
        PhaseType = 31,
        [Description("Step Speed Intensity")]
        [DeviceTypes(DeviceType.Generic)]
        StepSpeedIntensity = 32,
        [Description("Step Power Intensity")]
        [DeviceTypes(DeviceType.Generic)]
        StepPowerIntensity = 33,
        [Description("Future Step Speed Intensity")]
        [DeviceTypes(DeviceType.Generic)]
        FutureStepSpeedIntensity = 34,
        [Description("Future Step Power Intensity")]
        [DeviceTypes(DeviceType.Generic)]
        FutureStepPowerIntensity = 35,
        [Description("Lactate")]
        [DeviceTypes(DeviceType.Generic)]
        Lactate = 36,
        [Description("RPE")]
        [DeviceTypes(DeviceType.Generic)]
        RPE = 37,
        [Description("UserDefined")]
        [DeviceTypes(DeviceType.Generic)]
        UserDefined = 38,
        [Description("Temperature")]
        [DeviceTypes(DeviceType.ThermometerUnit)]
        Temperature = 39,
        /// <summary>
        /// Members 40–42 are the Sportamon group.
        /// </summary>
        [Description("Tissue Saturation")]
        [DeviceTypes(DeviceType.Sportamon)]
        TSI = 40,
        [Description("HbDiff")]
        [DeviceTypes(DeviceType.Sportamon)]
        HbDiff = 41,
        [Description("MuscleState")]
        [DeviceTypes(DeviceType.Sportamon)]
        MuscleState = 42,
        /// <summary>
        /// The COREBody members are 43–45, plus 59 at the end.
        /// </summary>
        [Description("Body Temperature")]
        [DeviceTypes(DeviceType.COREBody)]
        BodyTemperature = 43,
        [Description("Skin Temperature")]
        [DeviceTypes(DeviceType.COREBody)]
        SkinTemperature = 44,
        [Description("CORE Data")]
        [DeviceTypes(DeviceType.COREBody)]
        CoreData = 45,
        /// <summary>
        /// The numbering resumes here with further PeldeTixUnit values, interleaved with others
        /// such as HeartRateVariability (48) and Inclination (50). Declaration order is therefore
        /// not grouped by device.
        /// </summary>
        [Description("Ventilatory Equivalents for Oxygen")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        EqO2 = 46,
        [Description("Calorie")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        OxygenConsumptionCalorie = 47,
        [Description("Heart Rate Variability")]
        [DeviceTypes(DeviceType.HeartRateMonitor)]
        HeartRateVariability = 48,
        [Description("Ventilatory Equivalents for CO2")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        EqCO2 = 49,
        [Description("Inclination")]
        [DeviceTypes(DeviceType.FitnessMachine)]
        Inclination = 50,
        [Description("Carbohydrate Oxidation")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        CarbohydrateOxidation = 51,
        [Description("Fat Oxidation")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        FatOxidation = 52,
        [Description("Carbohydrate Oxidation Energy")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        CarbohydrateOxidationEnergy = 53,
        [Description("Fat Oxidation Energy")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        FatOxidationEnergy = 54,
        [Description("% Carbohydrate Oxidation")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        PercentageCarbohydrateOxidation = 55,
        [Description("% Fat Oxidation")]
        [DeviceTypes(DeviceType.PeldeTixUnit)]
        PercentageFatOxidation = 56,
        [Description("Future Step Inclination")]
        [DeviceTypes(DeviceType.Generic)]
        FutureStepInclination = 57,
        [Description("Step Inclination")]
        [DeviceTypes(DeviceType.Generic)]
        StepInclination = 58,
        /// <summary>
        /// CoreHSI holds the highest value, 59. A new member needs an unused number, because
        /// reusing or shifting one changes which member an existing integer maps to.
        /// </summary>
        [Description("CORE Heat Strain Index")]
        [DeviceTypes(DeviceType.COREBody)]
        CoreHSI = 59,
    }
}
