/*
 * Holds the options that choose which sections a generated report contains, along with the
 * averaging interval and the report language; most flags start true, while several content
 * switches start false.
 */
using System;

using CYMENIA.Common.Translation;


namespace CYMENIA.Common.Reporting.Model
{
    public class ReportSettings
    {
        /// <summary>
        /// No initializer, so this stays TimeSpan.Zero until assigned.
        /// </summary>
        public TimeSpan AverageInterval { get; set; }
        public bool ShortEmailContent { get; set; } = false;
        public bool IncludePlots { get; set; } = false;
        public bool IncludeFitFile { get; set; } = false;
        public bool IncludeSummary { get; set; } = true;
        public bool IncludeSessionDevices { get; set; } = true;
        /// <summary>
        /// No initializer, so this and IncludeSmoothData start false, like the explicitly false
        /// flags above.
        /// </summary>
        public bool IncludeReportMetricTables { get; set; }
        public bool IncludeProtocolDetails { get; set; } = true;
        public bool UseFormatedValues { get; set; } = true;
        public bool IncludeAnalysisReport { get; set; } = true;
        public bool IncludeAveragedMeasurementsTables { get; set; } = true;
        public bool IncludeRawMeasurementsTables { get; set; } = true;
        public bool IncludeSmoothData { get; set; }
        public bool IncludeProtocolDataTables { get; set; } = true;
        public bool IncludeDeviceDiagnosticsTables { get; set; } = true;
        public bool IncludeSessionDiagnosticsTables { get; set; } = true;
        public bool IncludeSessionMarksTables { get; set; } = true;
        /// <summary>
        /// Starts at the enum's zero value unless assigned.
        /// </summary>
        public TranslationLangID ReportLanguage { get; set; }
    }
}
