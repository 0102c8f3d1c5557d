using System;

namespace CYMENIA.Common.Data
{
    /// <summary>
    /// These are bits that combine, so a session can carry both flags at once. Test them with a
    /// mask or HasFlag, not with equality.
    /// </summary>
    [Flags]
    public enum MeasurementSessionFlags : uint
    {
        None = 0,
        CalibratorReportingMode = (1u << 0), // the session was recorded in Calbirator

        /// <summary>
        /// This flag is set, when the session has Haldane transformation applied during the recording.
        /// </summary>
        HaldaneTransformApplied = (1u << 1), // Haldane transformation has been applied
    }
}
