/*
 * Names raw FIT field values in the Dynastream.Fit namespace: byte-backed enums for fixed choices,
 * plus static classes of ushort or uint constants where a field is a plain number or a bit mask.
 * Each type reserves a value called Invalid. In every type but WorkoutCapabilities it is the
 * largest value of the underlying type (255, 65535 or 4294967295); there it is 0. Nothing here
 * holds state or calls other code.
 */
namespace Dynastream.Fit
{
    /// <summary>
    /// Values 3 to 254 have no name; casting such a byte still succeeds but yields an unnamed
    /// TimerTrigger.
    /// </summary>
    public enum TimerTrigger : byte
    {
        Manual = 0,
        Auto = 1,
        FitnessEquipment = 2,
        Invalid = 255,
    }

    public enum TissueModelType : byte
    {
        Zhl16c = 0,
        Invalid = 255,
    }

    public enum Tone : byte
    {
        Off = 0,
        Tone = 1,
        Vibrate = 2,
        ToneAndVibrate = 3,
        Invalid = 255,
    }

    public enum TurnType : byte
    {
        ArrivingIdx = 0,
        ArrivingLeftIdx = 1,
        ArrivingRightIdx = 2,
        ArrivingViaIdx = 3,
        ArrivingViaLeftIdx = 4,
        ArrivingViaRightIdx = 5,
        BearKeepLeftIdx = 6,
        BearKeepRightIdx = 7,
        ContinueIdx = 8,
        ExitLeftIdx = 9,
        ExitRightIdx = 10,
        FerryIdx = 11,
        Roundabout45Idx = 12,
        Roundabout90Idx = 13,
        Roundabout135Idx = 14,
        Roundabout180Idx = 15,
        Roundabout225Idx = 16,
        Roundabout270Idx = 17,
        Roundabout315Idx = 18,
        Roundabout360Idx = 19,
        RoundaboutNeg45Idx = 20,
        RoundaboutNeg90Idx = 21,
        RoundaboutNeg135Idx = 22,
        RoundaboutNeg180Idx = 23,
        RoundaboutNeg225Idx = 24,
        RoundaboutNeg270Idx = 25,
        RoundaboutNeg315Idx = 26,
        RoundaboutNeg360Idx = 27,
        RoundaboutGenericIdx = 28,
        RoundaboutNegGenericIdx = 29,
        SharpTurnLeftIdx = 30,
        SharpTurnRightIdx = 31,
        TurnLeftIdx = 32,
        TurnRightIdx = 33,
        UturnLeftIdx = 34,
        UturnRightIdx = 35,
        IconInvIdx = 36,
        /// <summary>
        /// IconIdxCnt is 37, one past IconInvIdx and equal to the number of members from 0 to 36.
        /// </summary>
        IconIdxCnt = 37,
        Invalid = 255,
    }

    /// <summary>
    /// Splits the ushort range into contiguous bands, each Min one above the previous Max: local 0
    /// to 15, stationary 16 to 255, portable 256 to 65534, with 65535 left as Invalid.
    /// </summary>
    public static class UserLocalId
    {
        public const ushort LocalMin = 0;
        public const ushort LocalMax = 15;
        public const ushort StationaryMin = 16;
        public const ushort StationaryMax = 255;
        public const ushort PortableMin = 256;
        public const ushort PortableMax = 65534;
        public const ushort Invalid = 65535;
    }

    public enum WatchfaceMode : byte
    {
        Digital = 0,
        Analog = 1,
        ConnectIq = 2,
        Disabled = 3,
        Invalid = 255,
    }

    public enum WaterType : byte
    {
        Fresh = 0,
        Salt = 1,
        En13319 = 2,
        Custom = 3,
        Invalid = 255,
    }

    public enum WeatherReport : byte
    {
        Current = 0,
        Forecast = 1,
        /// <summary>
        /// HourlyForecast shares the value 1 with Forecast, so the two names compare equal and a
        /// stored 1 cannot tell them apart.
        /// </summary>
        HourlyForecast = 1,
        DailyForecast = 2,
        Invalid = 255,
    }

    public enum WeatherSeverity : byte
    {
        Unknown = 0,
        Warning = 1,
        Watch = 2,
        Advisory = 3,
        Statement = 4,
        Invalid = 255,
    }

    public enum WeatherStatus : byte
    {
        Clear = 0,
        PartlyCloudy = 1,
        MostlyCloudy = 2,
        Rain = 3,
        Snow = 4,
        Windy = 5,
        Thunderstorms = 6,
        WintryMix = 7,
        Fog = 8,
        /// <summary>
        /// No member uses 9 or 10, so those bytes cast to an unnamed WeatherStatus.
        /// </summary>
        Hazy = 11,
        Hail = 12,
        ScatteredShowers = 13,
        ScatteredThunderstorms = 14,
        UnknownPrecipitation = 15,
        LightRain = 16,
        HeavyRain = 17,
        LightSnow = 18,
        HeavySnow = 19,
        LightRainSnow = 20,
        HeavyRainSnow = 21,
        Cloudy = 22,
        Invalid = 255,
    }

    /// <summary>
    /// Uses the two top ushort values as markers: 65534 for Calculating and 65535 for Invalid.
    /// </summary>
    public static class Weight
    {
        public const ushort Calculating = 65534;
        public const ushort Invalid = 65535;
    }

    public enum WktStepTarget : byte
    {
        Speed = 0,
        HeartRate = 1,
        Open = 2,
        Cadence = 3,
        Power = 4,
        Grade = 5,
        Resistance = 6,
        Power3s = 7,
        Power10s = 8,
        Power30s = 9,
        PowerLap = 10,
        SwimStroke = 11,
        SpeedLap = 12,
        HeartRateLap = 13,
        Invalid = 255,
    }

    /// <summary>
    /// Each constant except Invalid is a single bit, so capabilities combine with bitwise OR, e.g.
    /// Speed | HeartRate = 384; Invalid is 0, the value with no bits set.
    /// </summary>
    public static class WorkoutCapabilities
    {
        public const uint Interval = 1u;
        public const uint Custom = 2u;
        public const uint FitnessEquipment = 4u;
        public const uint Firstbeat = 8u;
        public const uint NewLeaf = 16u;
        public const uint Tcx = 32u;
        public const uint Speed = 128u;
        public const uint HeartRate = 256u;
        public const uint Distance = 512u;
        public const uint Cadence = 1024u;
        public const uint Power = 2048u;
        public const uint Grade = 4096u;
        public const uint Resistance = 8192u;
        public const uint Protected = 16384u;
        public const uint Invalid = 0u;
    }

    public enum WorkoutEquipment : byte
    {
        None = 0,
        SwimFins = 1,
        SwimKickboard = 2,
        SwimPaddles = 3,
        SwimPullBuoy = 4,
        SwimSnorkel = 5,
        Invalid = 255,
    }

    /// <summary>
    /// WorkoutHr and WorkoutPower both use uint.MaxValue (4294967295) as Invalid, each beside its
    /// own offset: 100 for BpmOffset and 1000 for WattsOffset.
    /// </summary>
    public static class WorkoutHr
    {
        public const uint BpmOffset = 100u;
        public const uint Invalid = 4294967295u;
    }

    public static class WorkoutPower
    {
        public const uint WattsOffset = 1000u;
        public const uint Invalid = 4294967295u;
    }
}
