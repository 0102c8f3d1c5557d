/*
 * Turns a measurement session and its analysis results into plain-text summary reports.
 * CreateShort and Create both write the workout header, elapsed time, notes, athlete details,
 * caller-supplied detail text, cloud id and recording system. Create also adds analyzer piece
 * sizes and the averaging period, and, depending on the report settings, the protocol plan, the
 * step-test metrics section and the device list. Every section appends to one StringBuilder that
 * is passed down through the private helpers, so the order of the calls is the order of the text.
 * Labelled lines go through AppendLabelWithValue, which writes one "Label: value" line per call.
 */
using System;
using System.Linq;
using System.Text;
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Analysis.Studies.MaximalMetrics;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Analysis.Studies.Smooth;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Analysis.Studies.TrainingZones;
using CYMENIA.Common.Analysis.Studies.VentilatoryThreshold;
using CYMENIA.Common.Data.TrainingZones;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Reporting.Reports.BasicMeasurementReport
{
    /// <summary>
    /// Holds no state: every method works only on its arguments and on the StringBuilder it creates
    /// or is given.
    /// </summary>
    public static class SessionSummaryBuilder
    {
        /// <summary>
        /// Builds the compact summary: the same opening sections as Create, but without the
        /// analyzer, averaging, protocol, metric and device sections.
        /// </summary>
        public static string CreateShort(
            ReportSettings settings,
            AnalysisPackage package,
            IMeasurementSession session,
            MeasurementUnitConvertTable convertTable,
            string applicationDetails,
            string reportingDetails)
        {
            var stringBuilder = new StringBuilder();
            // A null name is written as an empty value, so the label line is still present.
            AppendLabelWithValue(stringBuilder, "Workout Name", session.Name ?? "");

            // Sessions with an Unknown activity get no activity line; any other value is written
            // as the enum's description text.
            if (session.ActivityType != ActivityType.Unknown)
            {
                AppendLabelWithValue(stringBuilder, "Workout Activity", DescriptionHelper.GetEnumDescription(session.ActivityType));
            }

            // The time zone, date and start time lines appear only when a start time exists. The
            // start time is converted with the session's own offset and zone name, then printed
            // with the culture's short date ("d") and long time ("T") patterns.
            if (session.StartTime.HasValue)
            {
                var date = session.StartTime.Value.Convert(session.TimeZoneOffset, session.TimeZoneName);
                AppendLabelWithValue(stringBuilder, "Time Zone", session.TimeZoneName);
                AppendLabelWithValue(stringBuilder, "Workout Date", date.ToString("d"));
                AppendLabelWithValue(stringBuilder, "Start Time", date.ToString("T"));

            }
            // Whole hours are printed before the minutes and seconds, so a 1 h 5 min session prints as 1:05:00.
            AppendLabelWithValue(stringBuilder, "Elapsed Time", ((int)session.ElapsedTime.TotalHours).ToString() + session.ElapsedTime.ToString("\\:mm\\:ss"));
            // The Notes label sits on its own line. The notes text (empty when null) follows, then
            // a blank line that separates it from the athlete block.
            stringBuilder.Append("Notes: ");
            stringBuilder.AppendLine();
            stringBuilder.Append(session.Notes ?? "");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine();
            AppendAthleteDetails(stringBuilder, session, convertTable);
            stringBuilder.AppendLine();

            // Caller-supplied detail blocks are appended exactly as given and are skipped when
            // null or empty, so they add no stray blank lines.
            if (!string.IsNullOrEmpty(applicationDetails))
            {
                stringBuilder.Append(applicationDetails);
                stringBuilder.AppendLine();
            }

            if (!string.IsNullOrEmpty(reportingDetails))
            {
                stringBuilder.Append(reportingDetails);
                stringBuilder.AppendLine();
            }

            if (!string.IsNullOrEmpty(session.CloudIdentification))
            {
                // The label already ends in a colon, so AppendLabelWithValue adds none and the
                // line reads "Cloud Id: <id>".
                AppendLabelWithValue(stringBuilder, "Cloud Id:", session.CloudIdentification);
            }

            // The app version gates the whole system block. Platform, platform version and model
            // are joined as "platform version, model", and any of them that is null adds an empty
            // string to the concatenation.
            if (session.SystemAppVersion != null)
            {
                stringBuilder.AppendLine();
                AppendLabelWithValue(stringBuilder, "Recorded With App Version", session.SystemAppVersion);
                AppendLabelWithValue(stringBuilder, "System", session.SystemPlatform + " " + session.SystemPlatformVersion + ", " + session.SystemModel);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Builds the full summary. The opening sections match CreateShort; then come the analyzer
        /// and averaging lines, the caller details, the cloud id and the system block, and finally
        /// the optional protocol, metrics and device sections.
        /// </summary>
        public static string Create(
            ReportSettings settings,
            AnalysisPackage package,
            IMeasurementSession session,
            MeasurementUnitConvertTable convertTable,
            string applicationDetails,
            string reportingDetails)
        {
            var stringBuilder = new StringBuilder();
            AppendLabelWithValue(stringBuilder, "Workout Name", session.Name ?? "");
            if (session.ActivityType != ActivityType.Unknown)
            {
                AppendLabelWithValue(stringBuilder, "Workout Activity", DescriptionHelper.GetEnumDescription(session.ActivityType));
            }

            if (session.StartTime.HasValue)
            {
                var date = session.StartTime.Value.Convert(session.TimeZoneOffset, session.TimeZoneName);
                AppendLabelWithValue(stringBuilder, "Time Zone", session.TimeZoneName);
                AppendLabelWithValue(stringBuilder, "Workout Date", date.ToString("d"));
                AppendLabelWithValue(stringBuilder, "Start Time", date.ToString("T"));
            }
            // The hour count is the truncated TotalHours, while mm and ss are the minute and
            // second components. So 1 day 2 h 3 min 4 s prints as 26:03:04 instead of wrapping at
            // 24 hours.
            AppendLabelWithValue(stringBuilder, "Elapsed Time", ((int)session.ElapsedTime.TotalHours).ToString() + session.ElapsedTime.ToString("\\:mm\\:ss"));
            stringBuilder.Append("Notes: ");
            stringBuilder.AppendLine();
            stringBuilder.Append(session.Notes ?? "");
            stringBuilder.AppendLine();
            stringBuilder.AppendLine();
            AppendAthleteDetails(stringBuilder, session, convertTable);
            stringBuilder.AppendLine();
            // Venturi and mask sizes are nullable, and each gets a line only when it has a value.
            if (session.VO2VenturiSize != null)
            {
                AppendLabelWithValue(stringBuilder, "Analyzer User Piece", session.VO2VenturiSize.Value.ToString());
            }

            if (session.VO2MaskSize != null)
            {
                AppendLabelWithValue(stringBuilder, "Analyzer Mask Size", session.VO2MaskSize.Value.ToString());
            }


            // TotalSeconds is a double, so a 2.5 s averaging interval prints as "2.5s" and a 5 s
            // interval as "5s".
            AppendLabelWithValue(stringBuilder, "Data Average Period", settings.AverageInterval.TotalSeconds + "s");

            stringBuilder.AppendLine();

            if (!string.IsNullOrEmpty(applicationDetails))
            {
                stringBuilder.Append(applicationDetails);
                stringBuilder.AppendLine();
            }

            if (!string.IsNullOrEmpty(reportingDetails))
            {
                stringBuilder.Append(reportingDetails);
                stringBuilder.AppendLine();
            }

            if (!string.IsNullOrEmpty(session.CloudIdentification))
            {
                AppendLabelWithValue(stringBuilder, "Cloud Id:", session.CloudIdentification);
            }

            if (session.SystemAppVersion != null)
            {
                stringBuilder.AppendLine();
                AppendLabelWithValue(stringBuilder, "Recorded With App Version", session.SystemAppVersion);
                AppendLabelWithValue(stringBuilder, "System", session.SystemPlatform + " " + session.SystemPlatformVersion + ", " + session.SystemModel);
            }


            // The protocol section is opt-in through the report settings and is preceded by a
            // blank line.
            if (settings.IncludeProtocolDetails)
            {
                stringBuilder.AppendLine();
                AppendProtocolDetails(stringBuilder, session, convertTable);
            }

            // A failure while writing the metrics is logged and swallowed, so the summary is still
            // returned. Any metric text appended before the exception stays in the output, and the
            // device section still follows.
            try
            {
                AppendSessionMetrics(stringBuilder, package, session, convertTable);
            }
            catch (Exception e)
            {
                Log.Error("Failed AppendSessionMetrics", e);
            }

            // The device list is opt-in and is the last section written.
            if (settings.IncludeSessionDevices)
            {
                AppendDeviceDetails(stringBuilder, session, convertTable);
            }

            return stringBuilder.ToString();
        }

        /// <summary>
        /// Writes six labelled athlete lines. The birth date uses a custom date pattern, the height
        /// is followed by the short height unit, and the weight unit helper also receives the
        /// weight value.
        /// </summary>
        private static void AppendAthleteDetails(StringBuilder stringBuilder, IMeasurementSession session, MeasurementUnitConvertTable convertTable)
        {
            AppendLabelWithValue(stringBuilder, "Athlete Name", session.AthleteName);
            AppendLabelWithValue(stringBuilder, "Date of Birth",
                                    session.AthleteBirthDate.ToString("yyyy MMMMM dd "));
            AppendLabelWithValue(stringBuilder, "Age", session.AthleteAge.ToString());
            AppendLabelWithValue(stringBuilder, "Height",
                                    session.AthleteHeight + " " + HeightUnitHelper.ToShortString(session.AthleteHeightUnit));
            AppendLabelWithValue(stringBuilder, "Weight",
                                    session.AthleteWeight + " " + WeightUnitHelper.ToShortString(session.AthleteWeightUnit, session.AthleteWeight));
            AppendLabelWithValue(stringBuilder, "Sex", session.AthleteSex.ToString());
        }

        /// <summary>
        /// Writes the protocol name, then its description when that is not blank. When the session
        /// has a plan, it adds the intensity type (only if the plan has an intensity value), then
        /// each phase indented five spaces and each phase setting indented ten spaces as "name:
        /// value". Setting values are formatted through the plan's intensity type and the unit
        /// convert table.
        /// </summary>
        private static void AppendProtocolDetails(StringBuilder stringBuilder, IMeasurementSession session, MeasurementUnitConvertTable convertTable)
        {
            var protocol = session.ProtocolPlan;

            AppendLabelWithValue(stringBuilder, "Testing Protocol", protocol.DisplayName());
            if (protocol != null && !string.IsNullOrWhiteSpace(protocol.Description))
            {
                AppendLabelWithValue(stringBuilder, "Description", protocol.Description);
            }
            if (session.HasProtocolPlan)
            {
                var intensityType = session.ProtocolPlan.IntensityType;

                if (session.ProtocolPlan.HasIntensityValue)
                {
                    AppendLabelWithValue(stringBuilder, "Intensity Type", intensityType.ToString());
                }

                foreach (var phase in session.ProtocolPlan.Phases)
                {
                    stringBuilder.Append("     ");
                    stringBuilder.Append(phase.PhaseType.DisplayName());
                    stringBuilder.AppendLine();
                    foreach (var setting in phase.Settings)
                    {
                        var name = setting.Type.DisplayName();
                        var value = setting.GetFormattedDisplayValue(intensityType, convertTable);
                        stringBuilder.Append("          " + name + ": ");
                        stringBuilder.Append(value);
                        stringBuilder.AppendLine();
                    }
                }
            }
        }

        /// <summary>
        /// Lists each device as a numbered entry starting at 1. An entry holds the name with the
        /// serial in parentheses when present, an indented line with model number, system id,
        /// manufacturer and any extra text, the user description on its own line, and finally the
        /// measurements recorded by that device. Nothing is written when the device list is null.
        /// </summary>
        private static void AppendDeviceDetails(StringBuilder stringBuilder, IMeasurementSession session, MeasurementUnitConvertTable convertTable)
        {
            if (session.Devices != null)
            {
                stringBuilder.AppendLine();
                stringBuilder.Append("Devices:");

                stringBuilder.AppendLine();

                var index = 1;
                foreach (var device in session.Devices)
                {
                    stringBuilder.Append(string.Format("{0}. {1}", index, device.DisplayName));
                    if (!string.IsNullOrEmpty(device.SerialNumber))
                    {
                        stringBuilder.Append(" (" + device.SerialNumber + ")");
                    }
                    stringBuilder.AppendLine();
                    stringBuilder.Append("     (" + device.ModelNumber + " " + device.SystemID + " " + device.ManufacturerName + ")");
                    if (!string.IsNullOrEmpty(device.Extra))
                    {
                        stringBuilder.Append("   " + device.Extra);
                    }
                    if (!string.IsNullOrEmpty(device.UserDescription))
                    {

                        stringBuilder.AppendLine();
                        stringBuilder.Append(" - " + device.UserDescription);

                    }
                    stringBuilder.AppendLine();
                    bool containsData = false;

                    // A null device identifier is compared as an empty string and is printed that
                    // way in the no-data line.
                    var identifier = device.Identifier ?? "";
                    foreach (var measurementData in session.Measurements)
                    {
                        if (measurementData.DeviceIdentifiers != null)
                        {
                            // Matching is ordinal and case-insensitive, so a device id "abc"
                            // matches a measurement listing "ABC". Each matched measurement's
                            // short name is followed by a comma, including the last one.
                            if (measurementData.DeviceIdentifiers.Where(x => StringComparer.OrdinalIgnoreCase.Compare(identifier, x) == 0).Any())
                            {
                                stringBuilder.Append(" " + measurementData.MeasurementIdentifier.ShortDisplayName() + ",");
                                containsData = true;
                            }
                        }

                    }
                    // When no measurement refers to the device, a note naming its identifier is
                    // written in place of the measurement list.
                    if (!containsData)
                    {
                        stringBuilder.Append("     - No Data Recorded For Device Id " + identifier);
                    }

                    stringBuilder.AppendLine();
                    index++;
                }
            }
        }

        /// <summary>
        /// Writes the maximal metrics, ventilatory thresholds and training zones, but only when the
        /// package holds step-test metrics; otherwise nothing is appended. The ventilatory
        /// threshold metrics may be absent; they are handed to TrainingZoneDataSelector as found,
        /// together with the selected maximal values.
        /// </summary>
        private static void AppendSessionMetrics(StringBuilder stringBuilder, AnalysisPackage package, IMeasurementSession session, MeasurementUnitConvertTable convertTable)
        {
            var stepTestMetrics = package.FindByType<StepTestMetrics>();
            var vtMetrics = package.FindByType<VentilatoryThresholdMetrics>();
            if (stepTestMetrics != null)
            {
                var maximalData = new MaximalMetricsDataSelector(session, stepTestMetrics);
                var trainingZoneData = new TrainingZoneDataSelector(session, stepTestMetrics, vtMetrics, maximalData.Values);

                stringBuilder.AppendLine();
                // The heading gains a "(User Edited)" marker when the maximal values were edited.
                if (maximalData.Values.IsEdited)
                {
                    stringBuilder.Append("Maximal Metrics: (User Edited)");
                }
                else
                {
                    stringBuilder.Append("Maximal Metrics:");
                }
                stringBuilder.AppendLine();

                // Maximal values are printed as two lines, each with three space-separated "name:
                // value [unit]" entries.
                stringBuilder.Append(MetricTextValue(maximalData.Values.Vo2) + " " +
                                 MetricTextValue(maximalData.Values.Intensity) + " " +
                                 MetricTextValue(maximalData.Values.Hr));

                stringBuilder.AppendLine();
                stringBuilder.Append(MetricTextValue(maximalData.Values.Ve) + " " +
                                    MetricTextValue(maximalData.Values.Tv) + " " +
                                    MetricTextValue(maximalData.Values.Rf));
                stringBuilder.AppendLine();

                // Both threshold lines and the zone table share these labels for the intensity
                // quantity and its unit.
                var intensityTypeShortLabel = trainingZoneData.ThresholdMetrics.IntensityType.GetShortLabel();
                var intensityUnitLabel = trainingZoneData.ThresholdMetrics.IntensityUnit.GetShortLabel();

                stringBuilder.AppendLine();
                if (trainingZoneData.TrainingZones.IsEdited)
                {
                    stringBuilder.Append("Ventilatory Thresholds: (User Edited)");
                }
                else
                {
                    stringBuilder.Append("Ventilatory Thresholds:");
                }

                var thresholdOne = trainingZoneData.VT1;
                var thresholdTwo = trainingZoneData.VT2;

                // A threshold shows its heart rate and intensity only when it exists and its heart
                // rate is non-zero. Otherwise the line shows dashes, e.g. "VT1 HR: - <intensity
                // label>: -".
                if (thresholdOne != null && !thresholdOne.Value.IsHeartRateZero)
                {
                    AppendLabelWithValue(stringBuilder, "VT1 HR",
                            string.Format("{0} [bpm] {1}: {2} [{3}]", thresholdOne.Value.HeartRateValue, intensityTypeShortLabel, thresholdOne.Value.IntensityValue, intensityUnitLabel));
                }
                else
                {
                    AppendLabelWithValue(stringBuilder, "VT1 HR", "- " + intensityTypeShortLabel + ": -");
                }

                if (thresholdTwo != null && !thresholdTwo.Value.IsHeartRateZero)
                {
                    AppendLabelWithValue(stringBuilder, "VT2 HR",
                            string.Format("{0} [bpm] {1}: {2} [{3}]", thresholdTwo.Value.HeartRateValue, intensityTypeShortLabel, thresholdTwo.Value.IntensityValue, intensityUnitLabel));
                }
                else
                {
                    AppendLabelWithValue(stringBuilder, "VT2 HR", "- " + intensityTypeShortLabel + ": -");
                }

                stringBuilder.AppendLine();

                // The zone table is written row by row: one line each for heart rate, calories and
                // intensity, with every zone adding a tab-separated column. The header line is
                // fixed text.
                var trainingZones = trainingZoneData.TrainingZones;
                if (trainingZones != null)
                {
                    stringBuilder.Append("Training Zones: Warm Up | Fat Burning | Endurance | Vigorous | Maximal");
                    stringBuilder.AppendLine();

                    var heartRateValues = "Heart Rate [bpm]: ";
                    var calorieValues = "Calories [kcal/hr]: ";
                    var intensityValues = intensityTypeShortLabel + " [" + intensityUnitLabel + "]: ";

                    foreach (var zone in trainingZones.Zones)
                    {
                        // Each zone is formatted once and appended to all three rows, so column n
                        // of every row refers to the same zone.
                        var formatter = new TrainingZoneFormatter(zone);

                        heartRateValues += "\t\t" + formatter.GetHrString();
                        intensityValues += "\t\t" + formatter.GetIntensityString();
                        calorieValues += "\t\t" + formatter.GetCalString();
                    }
                    stringBuilder.Append(heartRateValues);
                    stringBuilder.AppendLine();

                    stringBuilder.Append(calorieValues);
                    stringBuilder.AppendLine();

                    stringBuilder.Append(intensityValues);
                    stringBuilder.AppendLine();
                }

                stringBuilder.AppendLine();
            }
        }
        /// <summary>
        /// Formats one value as "name: value [unit]". A zero value prints as "-" in place of a
        /// number, giving e.g. "&lt;name&gt;: - [&lt;unit&gt;]".
        /// </summary>
        private static string MetricTextValue(AnalysisMeasurementValue value)
        {
            var name = value.Identifier.ShortDisplayName();
            var valueText = value.Value.IsZero() ? "-" : value.Identifier.Type.FormattedValue(value.Value);
            var label = value.Units.GetShortLabel();
            return $"{name}: {valueText} [{label}]";
        }

        /// <summary>
        /// Appends "label: value" and a line break. The colon is added only when the label does not
        /// already end with one, and a null value prints as empty; for example, label "Age" with a
        /// null value gives "Age: ".
        /// </summary>
        private static void AppendLabelWithValue(StringBuilder builder, string label, string value)
        {
            var colen = label.EndsWith(":") ? string.Empty : ":";
            builder.Append(label + colen + " " + (value ?? string.Empty));
            builder.AppendLine();
        }
    }
}
