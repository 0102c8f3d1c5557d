/*
 * Collects a step test session's results into one summary row of column-name/value pairs and
 * appends it to the session summary table. It returns a list holding that single table. The order
 * of the added values sets the column order: maximal values first, then VT1 and VT2, then each
 * training zone.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Analysis.Studies.MaximalMetrics;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Analysis.Studies.TrainingZones;
using CYMENIA.Common.Analysis.Studies.VentilatoryThreshold;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.MaximalMetrics;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TrainingZones;
using TrainingZone = CYMENIA.Common.Data.TrainingZones.TrainingZone;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Tables;

namespace CYMENIA.Common.Reporting.Reports.StepTestReport
{
    public static class StepTestMetricsTableBuilder
    {
        /// <summary>
        /// The maximal metrics container is also passed to the training zone selector, so the
        /// thresholds and zones shown come from the same maxima as the first six columns.
        /// </summary>
        public static List<Table> Create(
            IMeasurementSession session,
            StepTestMetrics metrics,
            VentilatoryThresholdMetrics thresholds)
        {
            List<Table> tables = new List<Table>();
            var values = new List<Tuple<string, object>>();

            var maximalMetricsSelector = new MaximalMetricsDataSelector(session, metrics);
            MaximalMetricsContainer mm = maximalMetricsSelector.Values;
            values.Add(TableValue(ColumnTitle(mm.Vo2), mm.Vo2.Value));
            values.Add(TableValue(ColumnTitle(mm.Intensity), mm.Intensity.Value));
            values.Add(TableValue(ColumnTitle(mm.Hr), mm.Hr.Value));
            values.Add(TableValue(ColumnTitle(mm.Ve), mm.Ve.Value));
            values.Add(TableValue(ColumnTitle(mm.Tv), mm.Tv.Value));
            values.Add(TableValue(ColumnTitle(mm.Rf), mm.Rf.Value));

            TrainingZoneDataSelector trainings = new TrainingZoneDataSelector(session, metrics, thresholds, mm);
            // Both thresholds share these labels from the threshold metrics, giving column names
            // such as "VT1 {type}[{unit}]".
            var intensityTypeLabel = ProtocolIntensityTypeHelper.GetShortLabel(trainings.ThresholdMetrics.IntensityType);
            var intensityUnitLabel = MeasurementUnitNames.GetShortLabel(trainings.ThresholdMetrics.IntensityUnit);
            AddVTTableValues(values, trainings.VT1, "VT1", intensityTypeLabel, intensityUnitLabel);
            AddVTTableValues(values, trainings.VT2, "VT2", intensityTypeLabel, intensityUnitLabel);

            // Without training zones no zone columns are added, so the row is shorter for such
            // sessions.
            if (trainings.TrainingZones != null)
            {
                int index = 0;
                foreach (var zone in trainings.TrainingZones.Zones)
                {
                    // The index is incremented before use, so zones are numbered from 1. Each zone
                    // adds three columns: HR, intensity and calories.
                    index++;
                    AddZoneTableValues(values, index, zone);
                }
            }

            var table = SessionSummaryTableBuilder.Create(session);
            TableFactory.AppendRowToTable(table, false, values);
            tables.Add(table);

            return tables;
        }

        private static void AddZoneTableValues(IList<Tuple<string, object>> values, int zoneIndex, TrainingZone zone)
        {
            var format = new TrainingZoneFormatter(zone);
            var baseoff = $"Zone {zoneIndex}";
            values.Add(TableValue($"{baseoff} {format.GetHrTitle()}", format.GetHrString()));
            values.Add(TableValue($"{baseoff} {format.GetIntensityTitle()}", format.GetIntensityString()));
            values.Add(TableValue($"{baseoff} {format.GetCalTitle()}", format.GetCalString()));
        }

        /// <summary>
        /// Always adds exactly four columns, whether or not the threshold is usable, so the zone
        /// columns after it stay in the same positions. A missing threshold or one with zero heart
        /// rate fills all four with "-".
        /// </summary>
        private static void AddVTTableValues(IList<Tuple<string, object>> values, Threshold? vt, string vtLabel, string intensityLabel, string intensityUnit)
        {
            if (vt.HasValue && vt.Value.IsHeartRateZero == false)
            {
                values.Add(TableValue($"{vtLabel} Time[s]", vt.Value.TimeInSeconds));
                values.Add(TableValue($"{vtLabel} HR[bpm]", vt.Value.HeartRateValue));
                values.Add(TableValue($"{vtLabel} {intensityLabel}[{intensityUnit}]", vt.Value.IntensityValue));
                values.Add(TableValue($"{vtLabel} Calories[kcal/hr]", vt.Value.CalorieValue));
            }
            else
            {
                values.Add(TableValue($"{vtLabel} Time[s]", "-"));
                values.Add(TableValue($"{vtLabel} HR[bpm]", "-"));
                values.Add(TableValue($"{vtLabel} {intensityLabel}[{intensityUnit}]", "-"));
                values.Add(TableValue($"{vtLabel} Calories[kcal/hr]", "-"));
            }
        }

        private static Tuple<string, object> TableValue(string columnName, object value)
        {
            return SessionSummaryTableBuilder.TableValue(columnName, value);
        }

        /// <summary>
        /// Prefixes "Max " to the short display name with units of the measured value.
        /// </summary>
        private static string ColumnTitle(AnalysisMeasurementValue value)
        {
            return "Max " + MeasurementTypeNames.ShortDisplayNameWithUnits(value.Identifier, value.Units);
        }
    }
}
