/*
 * Turns raw fitness machine byte payloads into typed values and holds the recording settings for
 * this device service. Each measurement and range class has a static Parse that hands the bytes to
 * a private constructor. That constructor reads fields one after another from a BitConverterBuffer
 * starting at offset 0, and because no read takes an offset, the order of calls fixes the byte
 * layout. Measurement classes read a 16-bit flags word first, then read each optional field only
 * when its Has property, computed from those flags, is true. Reading one field too many or too few
 * shifts every later value. Two small status classes tag the base status data with a fixed code
 * and a payload value.
 */
using System;
using Newtonsoft.Json;
using CYMENIA.Util.IO;

namespace CYMENIA.IO.Devices.DeviceServices.FitnessMachine
{
    /// <summary>
    /// Status data whose code is fixed to StopPauseByUser. The caller supplies only the stop/pause
    /// type, which ToString appends after the base text.
    /// </summary>
    public class FitnessMachineStatusStopPause : FitnessMachineStatusData
    {
        public FitnessMachineStatusStopPause(FitnessMachineStopPauseType type) :
            base(FitnessMachineStatusCode.StopPauseByUser)
        {
            Type = type;
        }

        public FitnessMachineStopPauseType Type { get; }

        public override string ToString() => base.ToString() + $" Value: {Type}";
    }

    /// <summary>
    /// Status data whose code is fixed to SpinDownStatus. The spin-down status passed in is kept
    /// and appended by ToString.
    /// </summary>
    public class FitnessMachineStatusSpinDown : FitnessMachineStatusData
    {
        public FitnessMachineStatusSpinDown(FitnessMachineSpinDownStatus status) :
            base(FitnessMachineStatusCode.SpinDownStatus)
        {
            Status = status;
        }

        public FitnessMachineSpinDownStatus Status { get; }

        public override string ToString() => base.ToString() + $" Value: {Status}";
    }

    /// <summary>
    /// Serialized with Newtonsoft.Json under the camelCase keys named on each property.
    /// </summary>
    [JsonObject]
    public class FitnessMachineSettings : BaseDeviceServiceSettings
    {
        /// <summary>
        /// Newtonsoft.Json runs this parameterless constructor before applying stored keys. Any key
        /// missing from saved JSON therefore keeps the default set here, which records everything
        /// except heart rate.
        /// </summary>
        public FitnessMachineSettings()
        {
            RecordPower = true;
            RecordCadence = true;
            RecordSpeed = true;
            RecordInclination = true;
            RecordHeartRate = false;
        }

        [JsonProperty("recordPower")] 
        public bool RecordPower { get; set; }

        [JsonProperty("recordCadence")]
        public bool RecordCadence { get; set; }

        [JsonProperty("recordSpeed")]
        public bool RecordSpeed { get; set; }

        [JsonProperty("recordHeartRate")]
        public bool RecordHeartRate { get; set; }

        [JsonProperty("recordInclination")]
        public bool RecordInclination { get; set; }
    }

    /// <summary>
    /// Parses an indoor bike data payload. Any value whose field is not read keeps its zero, so
    /// callers should check the matching Has property before relying on a value.
    /// </summary>
    class IndoorBikeMeasurementData
    {
        public static IndoorBikeMeasurementData Parse(byte[] bytes)
        {
            return new IndoorBikeMeasurementData(bytes);
        }

        private IndoorBikeMeasurementData(byte[] bytes)
        {
            var buffer = new BitConverterBuffer(bytes, 0, "IndoorBikeMeasurementData");

            // Flags must be read first: every Has property below is computed from this value, so
            // none of the later conditions means anything until it is set.
            Flags = (IndoorBikeMeasurementFlags) buffer.ToUInt16(context: "Flags");
                InstantSpeed = 0.0f;
            // HasInstantSpeed is true when the MoreDataNotPresent bit is clear, the reverse of the
            // other checks. Speed arrives in hundredths, so a raw 2550 becomes 25.5.
            if (HasInstantSpeed)
                InstantSpeed = buffer.ToUInt16(context: "InstantSpeed") * 0.01f;
                AverageSpeed = 0.0f;
            if (HasAverageSpeed)
                AverageSpeed = buffer.ToUInt16(context: "AverageSpeed") * 0.01f;
                InstantCadence = 0.0f;
            // Cadence arrives in half units, so a raw 180 gives 90.
            if (HasInstantCadence)
                InstantCadence = buffer.ToUInt16(context: "InstantCadence") * 0.5f;
                AverageCadence = 0.0f;
            if (HasAverageCadence)
                AverageCadence = buffer.ToUInt16(context: "AverageCadence") * 0.5f;
                TotalDistance = 0;
            // Distance is a 24-bit value sent as the low 16 bits followed by the top byte. With
            // total 16 and msb 2, the result is (2 << 16) + 16 = 131088.
            if (HasTotalDistance)
            {
                var total = buffer.ToUInt16(context: "TotalDistance");
                byte msb = buffer.ToByte();
                TotalDistance = ((uint) msb << 16) + total;
            }

            ResistanceLevel = 0;
            // In this payload the resistance level sits before the power fields, so the order of
            // these two blocks must match the incoming bytes.
            if (HasResistanceLevel)
                ResistanceLevel = buffer.ToUInt16(context: "ResistanceLevel");
                InstantPower = 0.0f;
            // Power is read as a signed value, so raw bytes 0xFFFF yield -1 rather than 65535. It
            // is stored without scaling.
            if (HasInstantPower)
                InstantPower = buffer.ToInt16(context: "InstantPower");
                AveragePower = 0.0f;
            if (HasAveragePower)
                AveragePower = buffer.ToInt16(context: "AveragePower");
            // No bytes are consumed for energy, heart rate, metabolic equivalent or time. These
            // stay zero whatever their Has properties report.
            TotalEnergy = 0.0f;
            EnergyPerHour = 0.0f;
            EnergyPerMinute = 0.0f;
            HeartRate = 0;
            MetabolicEquivalent = 0.0f;
            ElapsedTime = 0;
            RemainingTime = 0;
        }

        public IndoorBikeMeasurementFlags Flags { get; }

        public float InstantSpeed { get; }
        public bool HasInstantSpeed => !Flags.HasFlag(IndoorBikeMeasurementFlags.MoreDataNotPresent);
        public float AverageSpeed { get; }
        public bool HasAverageSpeed => Flags.HasFlag(IndoorBikeMeasurementFlags.AverageSpeed);
        public float InstantCadence { get; }
        public bool HasInstantCadence => Flags.HasFlag(IndoorBikeMeasurementFlags.InstantCadence);
        public float AverageCadence { get; }
        public bool HasAverageCadence => Flags.HasFlag(IndoorBikeMeasurementFlags.AverageCadence);
        public uint TotalDistance { get; }
        
        public bool HasTotalDistance => Flags.HasFlag(IndoorBikeMeasurementFlags.TotalDistance);
        public ushort ResistanceLevel { get; }

        public bool HasResistanceLevel => Flags.HasFlag(IndoorBikeMeasurementFlags.ResistanceLevel);
        public float InstantPower { get; }
        public bool HasInstantPower => Flags.HasFlag(IndoorBikeMeasurementFlags.InstantPower);
        public float AveragePower { get; }
        public bool HasAveragePower => Flags.HasFlag(IndoorBikeMeasurementFlags.AveragePower);
        public bool HasEnergy => Flags.HasFlag(IndoorBikeMeasurementFlags.ExpendedEnergy);
        public float TotalEnergy { get; }
        public float EnergyPerHour { get; }
        public float EnergyPerMinute { get; }
        public int HeartRate { get; }
        public bool HasHeartRate => Flags.HasFlag(IndoorBikeMeasurementFlags.HeartRate);
        public float MetabolicEquivalent { get; }
        public bool HasMetabolicEquivalent => Flags.HasFlag(IndoorBikeMeasurementFlags.MetabolicEquivalent);
        public ushort ElapsedTime { get; }
        public bool HasElapsedTime => Flags.HasFlag(IndoorBikeMeasurementFlags.ElapsedTime);
        public ushort RemainingTime { get; }
        public bool HasRemainingTime => Flags.HasFlag(IndoorBikeMeasurementFlags.RemainingTime);
    }

    /// <summary>
    /// Parses a rower data payload using the same scheme of flags followed by optional fields, with
    /// the stroke fields leading.
    /// </summary>
    public class RowerMeasurementData
    {
        public static RowerMeasurementData Parse(byte[] bytes)
        {
            return new RowerMeasurementData(bytes);
        }

        private RowerMeasurementData(byte[] bytes)
        {
            var buffer = new BitConverterBuffer(bytes, 0, "RowerMeasurementData");

            Flags = (RowerMeasurementDataFlags)buffer.ToUInt16(context: "Flags");
            StrokeRate = 0.0f;
            // Stroke rate is a single byte in half units, so a raw 57 gives 28.5. This field and
            // the stroke count both depend on the same inverted MoreDataNotPresent check, so they
            // are read together or not at all.
            if (HasStrokeRate)
                StrokeRate = buffer.ToByte(context: "StrokeRate")*0.5f;
            StrokeCount = 0;
            if (HasStrokeCount)
                StrokeCount = buffer.ToUInt16(context: "StrokeCount");
            AverageStrokeRate = 0.0f;
            // Average stroke rate is also a single byte in half units, unlike the two-byte cadence
            // fields of the bike parser.
            if (HasAverageStrokeRate)
                AverageStrokeRate = buffer.ToByte(context: "AverageStrokeRate") * 0.5f;
            TotalDistance = 0;
            if (HasTotalDistance)
            {
                var total = buffer.ToUInt16(context: "TotalDistance");
                byte msb = buffer.ToByte();
                // Same 24-bit layout as the bike distance: low 16 bits, then the high byte shifted
                // left by 16.
                TotalDistance = ((uint) msb << 16) + total;
            }
            InstantPace = 0.0f;
            // Pace is kept as the raw unsigned 16-bit number, with no scaling, unlike speed.
            if (HasInstantPace) 
                InstantPace = buffer.ToUInt16(context: "InstantPace");
            AveragePace = 0.0f;
            if (HasAveragePace) 
                AveragePace = buffer.ToUInt16(context: "AveragePace");
            InstantPower = 0.0f;
            // Here the power fields come before the resistance level, which is the opposite of the
            // bike order, and the reads follow that layout.
            if (HasInstantPower)
                InstantPower = buffer.ToInt16(context: "InstantPower");
            AveragePower = 0.0f;
            if (HasAveragePower)
                AveragePower = buffer.ToInt16(context: "AveragePower");
            ResistanceLevel = 0;
            if (HasResistanceLevel)
                ResistanceLevel = buffer.ToUInt16(context: "ResistanceLevel");
            // As with the bike parser, nothing is read for these fields, so they remain zero
            // regardless of the flags.
            TotalEnergy = 0.0f;
            EnergyPerHour = 0.0f;
            EnergyPerMinute = 0.0f;
            HeartRate = 0;
            MetabolicEquivalent = 0.0f;
            ElapsedTime = 0;
            RemainingTime = 0;
        }

        public RowerMeasurementDataFlags Flags { get; }

        public float StrokeRate { get; }
        public bool HasStrokeRate => !Flags.HasFlag(RowerMeasurementDataFlags.MoreDataNotPresent);
        public int StrokeCount { get; }
        public bool HasStrokeCount => !Flags.HasFlag(RowerMeasurementDataFlags.MoreDataNotPresent);
        public float AverageStrokeRate { get; }
        public bool HasAverageStrokeRate => Flags.HasFlag(RowerMeasurementDataFlags.AverageStrokeRate);
        public float InstantPace { get; }
        public bool HasInstantPace => Flags.HasFlag(RowerMeasurementDataFlags.InstantPace);
        public float AveragePace { get; }
        public bool HasAveragePace => Flags.HasFlag(RowerMeasurementDataFlags.AveragePace);
        public uint TotalDistance { get; }
        public bool HasTotalDistance => Flags.HasFlag(RowerMeasurementDataFlags.TotalDistance);
        public ushort ResistanceLevel { get; }
        public bool HasResistanceLevel => Flags.HasFlag(RowerMeasurementDataFlags.ResistanceLevel);
        public float InstantPower { get; }
        public bool HasInstantPower => Flags.HasFlag(RowerMeasurementDataFlags.InstantPower);
        public float AveragePower { get; }
        public bool HasAveragePower => Flags.HasFlag(RowerMeasurementDataFlags.AveragePower);
        public bool HasEnergy => Flags.HasFlag(RowerMeasurementDataFlags.ExpendedEnergy);
        public float TotalEnergy { get; }
        public float EnergyPerHour { get; }
        public float EnergyPerMinute { get; }
        public int HeartRate { get; }
        public bool HasHeartRate => Flags.HasFlag(RowerMeasurementDataFlags.HeartRate);
        public float MetabolicEquivalent { get; }
        public bool HasMetabolicEquivalent => Flags.HasFlag(RowerMeasurementDataFlags.MetabolicEquivalent);
        public ushort ElapsedTime { get; }
        public bool HasElapsedTime => Flags.HasFlag(RowerMeasurementDataFlags.ElapsedTime);
        public ushort RemainingTime { get; }
        public bool HasRemainingTime => Flags.HasFlag(RowerMeasurementDataFlags.RemainingTime);
    }

    /// <summary>
    /// Reads three consecutive 16-bit values: a signed minimum, a signed maximum and an unsigned
    /// increment. Each is widened to int and kept unscaled.
    /// </summary>
    class SupportedInclinationRangeData
    {
        public static SupportedInclinationRangeData Parse(byte[] bytes)
        {
            return new SupportedInclinationRangeData(bytes);
        }

        private SupportedInclinationRangeData(byte[] bytes)
        {
            var buffer = new BitConverterBuffer(bytes, 0, "SupportedInclinationRangeData");

            // Each call advances the buffer, so swapping these lines would assign the bytes to the
            // wrong properties.
            Minimum = buffer.ToInt16();
            Maximum = buffer.ToInt16();
            Increment = buffer.ToUInt16();
        }
        public int Minimum { get; }

        public int Maximum { get; }

        public int Increment { get; }

        public override string ToString() =>
            $"Inclination Range: Min:{Minimum} Max:{Maximum} Inc:{Increment}";
    }

    /// <summary>
    /// Same six-byte layout as the inclination range, with signed limits and an unsigned increment.
    /// These reads pass no context labels.
    /// </summary>
    class SupportedPowerRangeData
    {
        public static SupportedPowerRangeData Parse(byte[] bytes)
        {
            return new SupportedPowerRangeData(bytes);
        }

        private SupportedPowerRangeData(byte[] bytes)
        {
            var buffer = new BitConverterBuffer(bytes, 0, "SupportedPowerRangeData");

            Minimum = buffer.ToInt16();
            Maximum = buffer.ToInt16();
            Increment = buffer.ToUInt16();
        }
        public int Minimum { get; }

        public int Maximum { get; }

        public int Increment { get; }

        public override string ToString() =>
            $"Power Range: Min:{Minimum} Max:{Maximum} Inc:{Increment}";
    }

    class SupportedResistanceLevelRangeData
    {
        /// <summary>
        /// The optional context is forwarded to the constructor and only affects the labels given
        /// to each read.
        /// </summary>
        public static SupportedResistanceLevelRangeData Parse(byte[] bytes, string context = "")
        {
            return new SupportedResistanceLevelRangeData(bytes, context);
        }

        private SupportedResistanceLevelRangeData(byte[] bytes, string context = "")
        {
            var buffer = new BitConverterBuffer(bytes, 0, "SupportedResistanceLevelRangeData");

            // Each label is the context plus a suffix, so with the default empty context the
            // labels are just " min", " max" and " inc".
            Minimum = buffer.ToInt16(context: context +" min");
            Maximum = buffer.ToInt16(context: context +" max");
            Increment = buffer.ToUInt16(context: context +" inc");
        }
        public int Minimum { get; }

        public int Maximum { get; }

        public int Increment { get; }

        public override string ToString() =>
            $"Resistance Range: Min:{Minimum} Max:{Maximum} Inc:{Increment}";
    }

    /// <summary>
    /// Same layout as the other ranges, except that minimum and maximum are read unsigned. They can
    /// never be negative and can reach 65535.
    /// </summary>
    class SupportedSpeedRangeData
    {
        public static SupportedSpeedRangeData Parse(byte[] bytes, string context = "")
        {
            return new SupportedSpeedRangeData(bytes, context);
        }

        private SupportedSpeedRangeData(byte[] bytes, string context = "")
        {
            var buffer = new BitConverterBuffer(bytes, 0, "SupportedSpeedRangeData");

            Minimum = buffer.ToUInt16(context: context +" min");
            Maximum = buffer.ToUInt16(context: context +" max");
            Increment = buffer.ToUInt16(context: context +" inc");
        }
        public int Minimum { get; }

        public int Maximum { get; }

        public int Increment { get; }

        public override string ToString() =>
            $"Speed Range: Min:{Minimum} Max:{Maximum} Inc:{Increment}";
    }

    /// <summary>
    /// Parses a treadmill data payload. Only speed, distance and inclination are kept; the ramp
    /// angle and elevation gains are read only to step past their bytes.
    /// </summary>
    public class TreadmillMeasurementData
    {
        public static TreadmillMeasurementData Parse(byte[] bytes)
        {
            return new TreadmillMeasurementData(bytes);
        }

        private TreadmillMeasurementData(byte[] bytes)
        {
            var buffer = new BitConverterBuffer(bytes, 0, "TreadmillMeasurementData");

            Flags = (TreadMillMeasurementDataFlags)buffer.ToUInt16(context: "Flags");
            InstantSpeed = 0.0f;
            // As in the bike parser, instant speed is present when MoreDataNotPresent is clear,
            // and is scaled from hundredths, so 150 becomes 1.5.
            if (HasInstantSpeed)
                InstantSpeed = buffer.ToUInt16(context: "InstantSpeed") * 0.01f;
            AverageSpeed = 0.0f;
            if (HasAverageSpeed)
                AverageSpeed = buffer.ToUInt16(context: "AverageSpeed") * 0.01f;
            TotalDistance = 0;
            if (HasTotalDistance)
            {
                // The low 16 bits come first, then the top byte. For example, 0x1000 and 1 combine
                // to 65536 + 4096 = 69632.
                var total = buffer.ToUInt16(context: "TotalDistanceRemainder");
                byte msb = buffer.ToByte(context: "TotalDistance");
                TotalDistance = ((uint) msb << 16) + total;
            }
            Inclination = 0;
            // Inclination is a signed 16-bit value stored unscaled, so it can be negative.
            if (HasInclination)
                Inclination = buffer.ToInt16(context: "Inclination");
            // HasRampAngle tests the same InclinationSetting flag as HasInclination. Whenever
            // inclination is read, a second signed 16-bit value is consumed here and then
            // discarded.
            if (HasRampAngle)
                buffer.ToInt16(context: "RampAngle");
            // Both elevation gains share the ElevationGain flag, so they are consumed as a pair of
            // unsigned 16-bit values, and neither is stored.
            if (HasPositiveElevationGain)
                buffer.ToUInt16(context: "PositiveElevationGain");
            if (HasNegativeElevationGain)
                buffer.ToUInt16(context: "NegativeElevationGain");
        }

        /// <summary>
        /// The raw flags word is exposed so callers can test bits that have no Has property of
        /// their own.
        /// </summary>
        public TreadMillMeasurementDataFlags Flags { get; }

        public float InstantSpeed { get; }
        public bool HasInstantSpeed => !Flags.HasFlag(TreadMillMeasurementDataFlags.MoreDataNotPresent);
        public float AverageSpeed { get; }
        public bool HasAverageSpeed => Flags.HasFlag(TreadMillMeasurementDataFlags.AverageSpeed);
        public uint TotalDistance { get; }
        
        public bool HasTotalDistance => Flags.HasFlag(TreadMillMeasurementDataFlags.TotalDistance);
        public int Inclination { get; }

        public bool HasInclination => Flags.HasFlag(TreadMillMeasurementDataFlags.InclinationSetting);

        public bool HasRampAngle => Flags.HasFlag(TreadMillMeasurementDataFlags.InclinationSetting);

        public bool HasPositiveElevationGain => Flags.HasFlag(TreadMillMeasurementDataFlags.ElevationGain);

        public bool HasNegativeElevationGain => Flags.HasFlag(TreadMillMeasurementDataFlags.ElevationGain);
    }
}
