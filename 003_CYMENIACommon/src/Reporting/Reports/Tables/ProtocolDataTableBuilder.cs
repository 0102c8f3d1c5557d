/*
 * Turns the phases and steps of a protocol's actual data into two report tables, with one row per
 * phase or per step in the order the data lists them. Each method first creates its columns and
 * keeps their handles, then fills each new row by column ordinal. Start times are rounded to the
 * precision of elapsed measurements and shown twice, as seconds and as a clock string, while
 * durations are rounded to whole seconds.
 */
using System;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Tables;
using CYMENIA.Common.Translation;

namespace CYMENIA.Common.Reporting.Reports.Tables
{
    public static class ProtocolDataTableBuilder
    {
        public static Table CreateProtocolPhasesTable(ProtocolActualData data)
        {
            var table = new Table(TranslatedText.UnTranslatedText("ProtocolPhases"));

            var timeSColumn = table.NewColumn(TranslatedText.UnTranslatedText("Time[s]"));
            var timeHHMMSSColumn = table.NewColumn(TranslatedText.UnTranslatedText("Time[hh:mm:ss]"));
            var durationSColumn = table.NewColumn(TranslatedText.UnTranslatedText("Duration[s]"));
            var typeColumn = table.NewColumn(TranslatedText.UnTranslatedText("PhaseType"));

            foreach (var sample in data.Phases)
            {
                var newRow = table.NewRow();

                // The time is rounded once and that rounded value feeds both the seconds cell and
                // the clock cell, so the two always agree; for example, 3725.4 s gives 3725.4 and
                // "01:02:05". The hh part holds only the hours component, so whole days are not
                // shown.
                var rSsTime = (float)Math.Round(sample.StartTime.TotalSeconds, MeasurementType.Elapsed.Decimals());
                newRow[timeSColumn.Ordinal] = rSsTime;
                newRow[timeHHMMSSColumn.Ordinal] = TimeSpan.FromSeconds(rSsTime).ToString(format: @"hh\:mm\:ss");
                // Math.Round with no mode rounds midpoints to even, so 2.5 s becomes 2 and 3.5 s
                // becomes 4.
                newRow[durationSColumn.Ordinal] = Math.Round(sample.Duration.TotalSeconds, 0);
                newRow[typeColumn.Ordinal] = sample.PhaseType.ToString();
            }

            return table;
        }

        public static Table CreateProtocolStepsDataSet(ProtocolActualData data)
        {
            var table = new Table(TranslatedText.UnTranslatedText("ProtocolSteps"));

            var timeSColumn = table.NewColumn(TranslatedText.UnTranslatedText("Time[s]"));
            var timeHHMMSSColumn = table.NewColumn(TranslatedText.UnTranslatedText("Time[hh:mm:ss]"));
            var phaseIdColumn = table.NewColumn(TranslatedText.UnTranslatedText("PhaseId"));
            var phaseTypeColumn = table.NewColumn(TranslatedText.UnTranslatedText("PhaseType"));
            var durationSColumn = table.NewColumn(TranslatedText.UnTranslatedText("Duration[s]"));
            // The unit in this header comes from data.StepIntensityUnits, so every row of the
            // table shares one unit. The incline header below uses the default units of the
            // inclination measurement type instead.
            var valueColumn = table.NewColumn(TranslatedText.UnTranslatedText("Value[" + data.StepIntensityUnits.GetShortLabel() + "]"));
            var stepNumberColumn = table.NewColumn(TranslatedText.UnTranslatedText("StepNumber[#]"));
            var stepTypeColumn = table.NewColumn(TranslatedText.UnTranslatedText("StepType"));
            var expectedDurationColumn = table.NewColumn(TranslatedText.UnTranslatedText("ExpectedDuration[s]"));
            var inclineValueColumn = table.NewColumn(TranslatedText.UnTranslatedText("Incline Value[" + MeasurementType.Inclination.DefaultUnits().GetShortLabel() + "]"));

            foreach (var sample in data.Steps)
            {
                var newRow = table.NewRow();

                var rSsTime = (float)Math.Round(sample.Time.TotalSeconds, MeasurementType.Elapsed.Decimals());
                newRow[timeSColumn.Ordinal] = rSsTime;
                newRow[timeHHMMSSColumn.Ordinal] = TimeSpan.FromSeconds(rSsTime).ToString(format: @"hh\:mm\:ss");
                newRow[phaseIdColumn.Ordinal] = sample.PhaseId;
                // The phase type is stored as the value itself here, while the phases table stores
                // its string form.
                newRow[phaseTypeColumn.Ordinal] = sample.PhaseType;
                newRow[durationSColumn.Ordinal] = Math.Round(sample.Duration.TotalSeconds, 0);
                // The step value is kept to two decimals. The incline value is rounded to whole
                // units, and the expected duration is stored without rounding.
                newRow[valueColumn.Ordinal] = Math.Round((double)sample.Value,2);
                newRow[stepNumberColumn.Ordinal] = sample.StepNumber;
                newRow[stepTypeColumn.Ordinal] = sample.StepType.ToString();
                newRow[expectedDurationColumn.Ordinal] = sample.ExpectedDuration.TotalSeconds;
                newRow[inclineValueColumn.Ordinal] = Math.Round((double)sample.InclineValue, 0);
            }

            return table;
        }

    }
}
