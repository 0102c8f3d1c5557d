using CYMENIA.Common.Data.MaximalMetrics;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TrainingZones;
using CYMENIA.Common.Data.Units;
using System;
using System.Collections.Generic;

namespace CYMENIA.Common.Data
{
    /// <summary>
    /// Represents a session's metadata and measurement data for a set of measurements.
    ///
    /// A session may or may not have a protocol associated with it.
    /// </summary>
    public interface IMeasurementSession
    {
        /// <summary>
        /// The guid of the organization of which this session is a part.
        /// </summary>
        string OrganizationIdentification { get; }

        /// <summary>
        /// The cloud guid of the organization of which this session is a part.
        /// </summary>
        string CloudOrganizationIdentification { get; }

        /// <summary>
        /// The GUID for this measurement session.
        /// </summary>
        string Identification { get; }

        /// <summary>
        /// The cloud GUID for this measurement session.
        /// </summary>
        string CloudIdentification { get; }

        /// <summary>
        /// Name for this session.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Notes about this session.
        /// </summary>
        string Notes { get; }

        /// <summary>
        /// The time at which this measurement session began.
        /// </summary>
        DateTimeOffset? StartTime { get; }

        /// <summary>
        /// The time at which this measurement session ended.
        /// </summary>
        DateTimeOffset? EndTime { get; }

        /// <summary>
        /// The training zones associated with this session, if any.
        /// </summary>
        TrainingZoneContainer ThresholdZones { get; }

        /// <summary>
        /// The maximal metrics associated with this session, if any.
        /// </summary>
        MaximalMetricsContainer MaximalMetrics { get; }

        /// <summary>
        /// The time zone name, e.g. Eastern Daylight Time.
        ///
        /// Corresponds to TimeZone.LocalName.
        /// </summary>
        string TimeZoneName { get; }

        /// <summary>
        /// The time zone offset, e.g. 04.00:00.
        ///
        /// Corresponds to TimeZone.CurrentTimeZone.UTCOffset
        /// </summary>
        TimeSpan TimeZoneOffset { get; }

        /// <summary>
        /// True if the session has ended, for whatever reason.
        /// </summary>
        bool IsComplete { get; }

        /// <summary>
        /// The activity type associated with this session.
        /// </summary>
        ActivityType ActivityType { get; }

        /// <summary>
        /// The flags providded with the session.
        /// </summary>
        MeasurementSessionFlags SessionFlags { get; }

        /// <summary>
        /// The local identification for the athlete.
        /// </summary>
        string AthleteIdentification { get; }

        /// <summary>
        /// The cloud identification for the athlete.
        /// </summary>
        string CloudAthleteIdentification { get; }

        /// <summary>
        /// The name of the athlete.
        /// </summary>
        string AthleteName { get; }

        /// <summary>
        /// The athlete's sex.
        /// </summary>
        AthleteSex AthleteSex { get; }

        /// <summary>
        /// The athlete's age in years.
        /// </summary>
        int AthleteAge { get; }

        /// <summary>
        /// Athlete's birth date.
        /// </summary>
        DateTimeOffset AthleteBirthDate { get; }

        /// <summary>
        /// The athelte's weight.
        /// </summary>
        float AthleteWeight { get; }

        /// <summary>
        /// The units applied to the athletes weight value.
        /// </summary>
        WeightUnit AthleteWeightUnit { get; }

        /// <summary>
        /// The athlete's height.
        /// </summary>
        float AthleteHeight { get; }

        /// <summary>
        /// The units applied to the athlete's height.
        /// </summary>
        HeightUnit AthleteHeightUnit { get; }

        /// <summary>
        /// True if the session has a protocol defined.
        /// </summary>
        bool HasProtocolPlan { get; }

        /// <summary>
        /// The protocol plan applied to this measurement session, the plan will
        /// define the steps and phases which the device should apply.
        ///
        /// Can be null if there is no protocol plan attached to this measurement session.
        /// </summary>
        IProtocolPlan ProtocolPlan { get; }

        /// <summary>
        /// Data collected by the protocol's state machine throughout the protocol's lifetime.
        ///
        /// Can be null if there is no protocol plan attached to this measurement session.
        /// </summary>
        IEnumerable<IProtocolDataPoint> ProtocolData { get; }

        /// <summary>
        /// This sits next to ProtocolPlan and ProtocolData, which may be null when no plan is
        /// attached. Check HasProtocolPlan before reading any of the three. ProtocolData is a
        /// sequence of points, while this is a single object.
        /// </summary>
        IProtocolStateData ProtocolStateData { get; }

        /// <summary>
        /// The cannula size used during the measurement session.
        /// </summary>
        VO2VenturiSize? VO2VenturiSize { get; }

        /// <summary>
        /// The volume correction mode used during the session.
        /// </summary>
        VO2VolumeCorrectionMode? VO2VolumeCorrectionMode { get; }

        /// <summary>
        /// The mask type used during the session.
        /// </summary>
        VO2MaskSize? VO2MaskSize { get; }

        /// <summary>
        /// The version of the app used while the session was collected.
        /// </summary>
        string SystemAppVersion { get; }

        /// <summary>
        /// The name of the device which produced this data, as identified by its operating system, e.g. the user's iPhone.
        /// </summary>
        string SystemName { get; }

        /// <summary>
        /// The generic model name of the device which produced this data, e.g. Apple, Google Pixel.
        /// </summary>
        string SystemModel { get; }

        /// <summary>
        /// The operating system of the device which produced this data: Android or iPhone OS.
        /// </summary>
        string SystemPlatform { get; }

        /// <summary>
        /// The version of the operating system.
        /// </summary>
        string SystemPlatformVersion { get; }

        /// <summary>
        /// Information encapsulated from any enumerated BLE device.
        /// </summary>
        IEnumerable<IDeviceInfo> Devices { get; }

        /// <summary>
        /// The total time of the measurement session after applying the pause durations, if any.
        ///
        /// This is the total number of seconds for which the session was recording sensor information.
        /// </summary>
        TimeSpan ElapsedTime { get; }

        /// <summary>
        /// The collections of measurement data captured in this session.
        /// </summary>
        IEnumerable<IMeasurementData> Measurements { get; }

        /// <summary>
        /// Error logging for this data collection session.
        /// </summary>
        IEnumerable<IMeasurementRecord> LogData { get; }
    }
}
