/*
 * Defines ascending integer offsets 0, 50, 100 and 120, named for fatal, warning, O2 calibration
 * and diagnostic device errors, plus a separate code 999.
 */
namespace CYMENIA.Common.Data
{
    public static class DeviceErrorConstants
    {
        public const int FatalErrorOffset = 0;
        public const int WarningErrorOffset = 50;
        public const int O2CalibrationErrorOffset = 100;
        public const int DiagnosticErrorOffset = 120;
        public const int DiagnositicError = 999;
    }
}
