/*
 * Turns numeric analyzer error codes into user-facing text. GetErrorHeader and IsDiagnosticError
 * classify a code by comparing it with the range offsets in DeviceErrorConstants, while
 * GetErrorDescription looks up a fixed message for each known code.
 * GetErrorDescriptionWithoutNewline calls GetErrorDescription and flattens its two-line messages
 * into one line. The methods are static and change no shared state, so they can be called in any
 * order.
 */
using System.Collections.Generic;

namespace CYMENIA.Common.Data
{
    public static class DeviceErrorToString
    {
        private static readonly List<int> ErrorsToIgnore = new List<int> { 53, 62, 63, 12, 13 };

        public static string GetErrorHeader(int errorCode)
        {
            // Ranges are half-open: a code equal to an offset belongs to the range that starts
            // there, so a code equal to O2CalibrationErrorOffset reads as re-calibrating rather
            // than as a warning.
            if (errorCode >= DeviceErrorConstants.WarningErrorOffset && errorCode < DeviceErrorConstants.O2CalibrationErrorOffset) { return "Analyzer Warning"; }
            if (errorCode >= DeviceErrorConstants.O2CalibrationErrorOffset && errorCode < DeviceErrorConstants.DiagnosticErrorOffset) { return "Analyzer Re-Calibrating"; }
            // Everything from DiagnosticErrorOffset upward is diagnostic, the same threshold
            // IsDiagnosticError uses, so this header and that check agree for every code.
            if (errorCode >= DeviceErrorConstants.DiagnosticErrorOffset) { return "Diagnostic Error"; }

            // Codes below WarningErrorOffset, including negative ones, fall through to the fatal
            // header.
            return "Fatal Analyzer Error";
        }

        public static bool IsDiagnosticError(int errorCode)
        {
            if (errorCode >= DeviceErrorConstants.DiagnosticErrorOffset) { return true; }
            return false;
        }

        public static string GetErrorDescriptionWithoutNewline(int errorCode)
        {
            string desc = GetErrorDescription(errorCode);
            if (string.IsNullOrEmpty(desc))
            {
                return desc;
            }
            // Only the newline character is removed, and the messages put a space after it, so
            // "sensor." then a newline then " Send unit in for service." becomes "sensor. Send
            // unit in for service.".
            return desc.Replace("\n", "");
        }

        public static string GetErrorDescription(int errorCode)
        {
            // Codes with no case, such as 18 or 65, fall through to the generic text after the
            // switch.
            switch (errorCode)
            {
                // Fatal errors.
                case 0: return "No Error.";
                case 1: return "Initialization error, shutting off.";
                case 2: return "Too hot, shutting off.";
                case 3: return "Too cold, shutting off.";
                case 4: return "Sat idle too long, shutting off.";
                // Codes 5, 6 and 7 share one message, so the text alone cannot tell them apart and
                // a caller that needs the difference must keep the code.
                case 5: return "Battery is out of charge, shutting off.";
                case 6: return "Battery is out of charge, shutting off.";
                case 7: return "Battery is out of charge, shutting off.";
                // Messages from here on may hold an embedded newline that puts the advice on a
                // second line; GetErrorDescriptionWithoutNewline joins the two lines.
                case 8: return "Failed to initialize environmental sensor.\n Send unit in for service.";
                case 9: return "Failed to initialize oxygen sensor.\n Send unit in for service.";
                case 10: return "Failed to initialize flow sensor.\n Send unit in for service.";
                case 11: return "Failed to initialize sensor communication.\n Send unit in for service.";
                case 12: return "Failed to write a page to flash memory.\n Send unit in for service.";
                case 13: return "Failed to erase a page from flash memory.\n Send unit in for service.";
                case 14: return "Failed to Communicate with Co2 Sensor.\n Send unit in for service.";
                case 15: return "Unit test failed.\n Send unit in for service.";
                case 16: return "Failed to initalize o2 thermistor adc.\n Send unit in for service.";
                case 17: return "Failed to poll o2 thermistor adc after initalization.\n Send unit in for service.";
                case 50: return "No warning.";
                // Device warnings.
                case 51: return "Mask leak detected.";
                case 52: return "User piece too small.";
                case 53: return "User piece too big.";
                case 54: return "Device very hot.";
                case 55: return "Device very cold.";
                case 56: return "Breathing less than valve trigger.";
                case 57: return "Oxygen sensor too humid.";
                case 58: return "Oxygen sensor dried.";
                case 59: return "Breathing during ambient calibration.\n Hold your breath for 5 seconds.";
                case 60: return "Many breaths rejected.";
                case 61: return "Low battery.";
                case 62: return "Thermal change occurring.";
                case 63: return "Thermal change slowed.";
                case 64: return "Ventilation out of range.";
                // Calibration messages.
                case 100: return "No calibration message.";
                case 101: return "O2 sensor signal drifted.";
                case 102: return "Ambient pressure changed a lot.";
                case 103: return "Temperature changed a lot.";
                case 104: return "Maximum time between calibrations reached.";
                case 105: return "5 minute recalibration.";
                case 106: return "Post-thermal shock calibration.";
                // Diagnostics: calibration messages.
                case 120: return "Calibration: waiting for user to start breathing.";
                case 121: return "Breath rejected; too jittery.";
                case 122: return "Breath rejected; segment too short.";
                case 123: return "Breath rejected; breath too short.";
                case 124: return "Breath rejected; breath too small.";
                case 125: return "Breath rejected; Rf out of range.";
                case 126: return "Breath rejected; Tv out of range.";
                case 127: return "Breath rejected; Ve out of range.";
                case 128: return "Breath rejected; FeO2 out of range.";
                case 129: return "Breath rejected; VO2 out of range.";
                // Diagnostics: operation.
                case 130: return "Device initialized.";
                case 131: return "Device attempted to enter Record mode\n before completing calibration.";
                // Diagnostics: DSP.
                case 132: return "Oxygen sensor calibration waveform is volatile.";
                case 133: return "Oxygen sensor reading clipped at its maximum value.";
                // Diagnostics: valve messages.
                case 137: return "Valve opened.";
                case 138: return "Valve closed.";
                case 139: return "Calib diff: minimum.";
                case 140: return "Calib diff: small.";
                case 141: return "Calib diff: medium.";
                case 142: return "Calib diff: large.";

                // This label is a constant from DeviceErrorConstants, and C# requires it to differ
                // from every literal case above; it yields only a bare prefix with nothing after
                // it.
                case DeviceErrorConstants.DiagnositicError: return "Info: ";
            }

            // For example, code 18 gives "Error Code: 18", so every path in this method returns a
            // non-empty string.
            return "Error Code: " + errorCode;
        }
    }
}
