// Stand-in for the Garmin/Dynastream FIT SDK (Dynastream.Fit): the profile messages and types the app writes, with FIT field numbers, base types and scales.
using System;

namespace Dynastream.Fit
{
    /// <summary>
    /// These enums hold only the values the app writes, while the SDK's profile enums define many
    /// more.
    /// </summary>
    public enum File : byte { Activity = 4 }
    public enum Gender : byte { Female = 0, Male = 1 }
    public enum Event : byte { Timer = 0 }
    public enum EventType : byte { Start = 0, StopAll = 4 }
    public enum Intensity : byte { Active = 0, Warmup = 2, Cooldown = 3 }
    public enum WktStepDuration : byte { Time = 0, Open = 5, Invalid = 255 }
    public enum Sport : byte { Generic = 0 }
    public enum SubSport : byte { Generic = 0 }

    public static class Manufacturer
    {
        public const ushort Development = 255;
    }

    /// <summary>
    /// Message classes here only take values through setters; the SDK's message classes also have
    /// getters for their fields.
    /// </summary>
    public class FileIdMesg : Mesg
    {
        public FileIdMesg() : base(0) { }
        public void SetType(File? v) => Set(0, FitBaseType.Enum, (byte?)v);
        public void SetManufacturer(ushort? v) => Set(1, FitBaseType.UInt16, v);
        public void SetProduct(ushort? v) => Set(2, FitBaseType.UInt16, v);
        public void SetTimeCreated(DateTime v) => SetTime(4, v);
    }

    public class UserProfileMesg : Mesg
    {
        public UserProfileMesg() : base(3) { }
        public void SetGender(Gender? v) => Set(1, FitBaseType.Enum, (byte?)v);
        public void SetAge(byte? v) => Set(2, FitBaseType.UInt8, v);
        /// <summary>Height in metres, stored in centimetres.</summary>
        public void SetHeight(float? v) => Set(3, FitBaseType.UInt8, v, 100);
        /// <summary>Weight in kilograms, stored in tenths.</summary>
        public void SetWeight(float? v) => Set(4, FitBaseType.UInt16, v, 10);
    }

    public class SessionMesg : Mesg
    {
        public SessionMesg() : base(18) { }
        public void SetMessageIndex(ushort? v) => Set(254, FitBaseType.UInt16, v);
        public void SetTimestamp(DateTime v) => SetTime(253, v);
        public void SetStartTime(DateTime v) => SetTime(2, v);
        public void SetSport(Sport? v) => Set(5, FitBaseType.Enum, (byte?)v);
        public void SetSubSport(SubSport? v) => Set(6, FitBaseType.Enum, (byte?)v);
        public void SetTotalElapsedTime(float? v) => Set(7, FitBaseType.UInt32, v, 1000);
        public void SetTotalTimerTime(float? v) => Set(8, FitBaseType.UInt32, v, 1000);
        public void SetFirstLapIndex(ushort? v) => Set(25, FitBaseType.UInt16, v);
        public void SetNumLaps(ushort? v) => Set(26, FitBaseType.UInt16, v);
    }

    public class LapMesg : Mesg
    {
        public LapMesg() : base(19) { }
        public void SetMessageIndex(ushort? v) => Set(254, FitBaseType.UInt16, v);
        public void SetTimestamp(DateTime v) => SetTime(253, v);
        public void SetStartTime(DateTime v) => SetTime(2, v);
        public void SetTotalElapsedTime(float? v) => Set(7, FitBaseType.UInt32, v, 1000);
        public void SetTotalTimerTime(float? v) => Set(8, FitBaseType.UInt32, v, 1000);
    }

    public class RecordMesg : Mesg
    {
        public RecordMesg() : base(MesgNum.Record) { }
        public void SetTimestamp(DateTime v) => SetTime(253, v);
        public void SetHeartRate(byte? v) => Set(3, FitBaseType.UInt8, v);
        public void SetCadence(byte? v) => Set(4, FitBaseType.UInt8, v);
        /// <summary>Speed in m/s, stored in mm/s.</summary>
        public void SetSpeed(float? v) => Set(6, FitBaseType.UInt16, v, 1000);
        public void SetPower(ushort? v) => Set(7, FitBaseType.UInt16, v);
        /// <summary>
        /// Only RecordMesg takes developer fields here, while in the SDK this method belongs to
        /// every Mesg. Fields are keyed by developer data index and field number, so index 1 with
        /// field 2 gives key 258, and setting the same pair again replaces the earlier field.
        /// </summary>
        public void SetDeveloperField(DeveloperField field) => DeveloperFields[field.DeveloperDataIndex << 8 | field.Num] = field;
    }

    public class EventMesg : Mesg
    {
        public EventMesg() : base(21) { }
        public void SetTimestamp(DateTime v) => SetTime(253, v);
        public void SetEvent(Event? v) => Set(0, FitBaseType.Enum, (byte?)v);
        public void SetEventType(EventType? v) => Set(1, FitBaseType.Enum, (byte?)v);
    }

    public class DeviceInfoMesg : Mesg
    {
        public DeviceInfoMesg() : base(23) { }
        public void SetTimestamp(DateTime v) => SetTime(253, v);
        public void SetDeviceIndex(byte? v) => Set(0, FitBaseType.UInt8, v);
        public void SetProductName(string v) => Set(27, FitBaseType.String, v);
    }

    public class WorkoutMesg : Mesg
    {
        public WorkoutMesg() : base(26) { }
        public void SetSport(Sport? v) => Set(4, FitBaseType.Enum, (byte?)v);
        public void SetNumValidSteps(ushort? v) => Set(6, FitBaseType.UInt16, v);
        public void SetWktName(string v) => Set(8, FitBaseType.String, v);
        public void SetSubSport(SubSport? v) => Set(11, FitBaseType.Enum, (byte?)v);
    }

    public class WorkoutStepMesg : Mesg
    {
        public WorkoutStepMesg() : base(27) { }
        public void SetMessageIndex(ushort? v) => Set(254, FitBaseType.UInt16, v);
        public void SetDurationType(WktStepDuration? v) => Set(1, FitBaseType.Enum, (byte?)v);
        public void SetDurationValue(uint? v) => Set(2, FitBaseType.UInt32, v);
        /// <summary>Takes the WktStepTarget enum, which CYMENIA.Common defines in this namespace.</summary>
        public void SetTargetType(Enum v) => Set(3, FitBaseType.Enum, v == null ? null : (object)Convert.ToByte(v));
        public void SetTargetValue(uint? v) => Set(4, FitBaseType.UInt32, v);
        public void SetCustomTargetValueLow(uint? v) => Set(5, FitBaseType.UInt32, v);
        public void SetCustomTargetValueHigh(uint? v) => Set(6, FitBaseType.UInt32, v);
        public void SetIntensity(Intensity? v) => Set(7, FitBaseType.Enum, (byte?)v);
    }

    public class ActivityMesg : Mesg
    {
        public ActivityMesg() : base(34) { }
        public void SetTimestamp(DateTime v) => SetTime(253, v);
        public void SetTotalTimerTime(float? v) => Set(0, FitBaseType.UInt32, v, 1000);
        public void SetNumSessions(ushort? v) => Set(1, FitBaseType.UInt16, v);
        public void SetLocalTimestamp(uint? v) => Set(5, FitBaseType.UInt32, v);
    }

    public class FieldDescriptionMesg : Mesg
    {
        public FieldDescriptionMesg() : base(206) { }
        public void SetDeveloperDataIndex(byte? v) => Set(0, FitBaseType.UInt8, v);
        public void SetFieldDefinitionNumber(byte? v) => Set(1, FitBaseType.UInt8, v);
        public void SetFitBaseTypeId(byte? v) => Set(2, FitBaseType.UInt8, v);
        public void SetFieldName(int index, string v) => Set(3, FitBaseType.String, v, 1, index);
        public void SetUnits(int index, string v) => Set(8, FitBaseType.String, v, 1, index);
        public void SetNativeMesgNum(ushort? v) => Set(14, FitBaseType.UInt16, v);
    }

    public class DeveloperDataIdMesg : Mesg
    {
        public DeveloperDataIdMesg() : base(207) { }
        public void SetApplicationId(int index, byte? v) => Set(1, FitBaseType.Byte, v, 1, index);
        public void SetDeveloperDataIndex(byte? v) => Set(3, FitBaseType.UInt8, v);
        public void SetApplicationVersion(uint? v) => Set(4, FitBaseType.UInt32, v);
    }
}
