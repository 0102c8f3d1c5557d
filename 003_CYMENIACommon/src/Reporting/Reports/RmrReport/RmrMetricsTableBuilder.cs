/*
 * Builds the one table of resting metabolic rate results for a report. It starts from the session
 * summary table and appends a single row of labelled metric values. Each cell is made with the
 * summary table's own helper, so cells built here match those of the summary table. The returned
 * list always holds exactly one table.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Analysis.Studies.Rmr;
using CYMENIA.Common.Data;
using CYMENIA.Common.Tables;

namespace CYMENIA.Common.Reporting.Reports.RmrReport
{
    public static class RmrMetricsTableBuilder
    {
        public static List<Table> Create(IMeasurementSession session,  RmrMetrics metrics)
        {
            var list = new List<Table>();

            var metricsRow = new List<System.Tuple<string, object>>
            {
                TableValue("Resting Hr[bpm]", metrics.RestingHr),
                TableValue("REE[kcal/day]", metrics.Ree),
                TableValue("REE Predicted[kcal/day]", metrics.ReePredicted),
                TableValue("BMI", metrics.Bmi),
            };


            // When the goal is to keep the current weight, this cell holds the text
            // "MaintainWeight" rather than a kilogram number. The column type therefore varies
            // between rows.
            if(metrics.WeightLossGoalEnum == RmrWeightLossGoals.MaintainWeight)
            {
                metricsRow.Add(TableValue("Weight Loss Goal[kg]", "MaintainWeight"));
            }
            else
            {
                metricsRow.Add(TableValue("Weight Loss Goal[kg]", metrics.WeightLossGoal.AsKilograms));
            }
            
            metricsRow.Add(TableValue("Goal Weight[kg]", metrics.GoalWeight.AsKilograms));

            metricsRow.Add(TableValue("Weeks To Reach Goal", metrics.WeeksToReachGoalWeight));
            metricsRow.Add(TableValue("Activity Level", metrics.ActivityLevelEnum.ToString()));

            // The metrics row is appended to the summary table rather than to a new table, so the
            // session columns come before the metrics.
            var table = SessionSummaryTableBuilder.Create(session);

            TableFactory.AppendRowToTable(table, false, metricsRow);

            list.Add(table);

            return list;
        }

        private static Tuple<string, object> TableValue(string columnName, object value)
        {
            return SessionSummaryTableBuilder.TableValue(columnName, value);
        }
    }
}
