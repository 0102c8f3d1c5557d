/*
 * Wraps a protocol plan to give typed access to resting metabolism settings. The three RMR
 * properties read and write the plan's meta fields through GetFieldValueOrDefault and
 * SetFieldValue. Their defaults are sedentary, maintain weight and zero. The two durations come
 * from settings of the settle-in and measurement phases and are looked up again on every read.
 */
using System;
using CYMENIA.Common.Analysis.Studies.Rmr;

namespace CYMENIA.Common.Data.Protocols.Plans
{
    public class RestingTestPlan
    {
        public RestingTestPlan(IProtocolPlan plan)
        {
            Plan = plan;
        }

        public IProtocolPlan Plan { get; }

        public RmrActivityLevels RmrActivityLevel
        {
            get { return Plan.GetFieldValueOrDefault<RmrActivityLevels>(ProtocolMetaFieldType.RmrActivityLevel, RmrActivityLevels.Sedentary); }
            set { Plan.SetFieldValue<RmrActivityLevels>(ProtocolMetaFieldType.RmrActivityLevel, value); }
        }

        public RmrWeightLossGoals RmrWeightLossGoal
        {
            get
            {
                return Plan.GetFieldValueOrDefault<RmrWeightLossGoals>(ProtocolMetaFieldType.RmrWeightLossGoal, RmrWeightLossGoals.MaintainWeight);
            }
            set { Plan.SetFieldValue<RmrWeightLossGoals>(ProtocolMetaFieldType.RmrWeightLossGoal, value); }
        }

        public float RmrGoalWeight
        {
            get { return Plan.GetFieldValueOrDefault<float>(ProtocolMetaFieldType.RmrGoalWeight, 0); }
            set { Plan.SetFieldValue<float>(ProtocolMetaFieldType.RmrGoalWeight, value); }
        }

        public TimeSpan SettleInTime
        {
            // No null checks: if FindPhase or FindSetting returns null, this throws
            // NullReferenceException instead of returning a default.
            get { return Plan.FindPhase(ProtocolPhaseType.RestingSettleIn).FindSetting(ProtocolSettingType.RestingSettleInDuration).ValueAsTimeSpan; }
        }

        public TimeSpan MeasurementTime
        {
            get { return Plan.FindPhase(ProtocolPhaseType.RestingMeasurement).FindSetting(ProtocolSettingType.RestingMeasurementDuration).ValueAsTimeSpan; }
        }
    }
}
