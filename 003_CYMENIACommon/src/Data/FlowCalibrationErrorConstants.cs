/*
 * Defines three fixed integer codes for flow calibration failures: goal volume, standard deviation
 * and Rf.
 */
namespace CYMENIA.Common.Data
{
    public static class FlowCalibrationErrorConstants
    {
        public const int GoalVolumeOutOfRange = 204;
        public const int StandardDeviationTooHigh = 205;
        public const int RfOutOfRange = 211;
    }
}
