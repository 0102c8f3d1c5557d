/*
 * Lists the kinds of session log records: general entries and device errors, recording and pause
 * changes, device scans and bindings, protocol step changes, marks and trainer sync.
 */
namespace CYMENIA.Common.Data
{
    public enum MeasurementRecordType
    {
        General,
        DeviceError,

        SessionRecording,
        SessionPause,
        SessionAutoPause,
        SessionComplete,
        SessionDevicesChanged,
        SessionScanStart,
        SessionScanStop,
        SessionBindDevice,
        SessionUnBindDevice,
        SessionMark,
        ProtocolStepChanged,
        SessionMarkNumber,
        SessionMarkLactate,
        SessionMarkRPE,
        SessionMarkSPO2,
        TrainerAutoSync,


    }
}
