using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Analysis.Studies.Rmr;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data.Protocols
{
    /// <summary>
    /// Display texts and edit ranges of protocol plans, phases, settings and meta fields for the
    /// protocol pages.
    /// </summary>
    public static class ProtocolHelper
    {
        public static string GetPlanTitle(IProtocolPlan plan)
        {
            return plan.DisplayName();
        }

        public static string GetPlanTitle(ProtocolPlanType type, ProtocolPlanSubType subType)
        {
            return type.DisplayName(subType);
        }

        public static string GetPhaseTitle(ProtocolPhaseType phaseType)
        {
            return phaseType.DisplayName();
        }

        public static string GetSettingTitle(ProtocolIntensityType intensityType, ProtocolPhaseType phaseType, ProtocolSettingType settingType)
        {
            return settingType.DisplayName();
        }

        /// <summary>
        /// One line saying what the setting does and the unit it is entered in.
        /// </summary>
        public static string GetSettingHelpInfo(ProtocolIntensityType intensityType, ProtocolPhaseType phaseType, ProtocolSettingType settingType)
        {
            var unit = MeasurementUnitNames.GetShortLabel(MeasurementTypeUnits.DefaultUnits(intensityType, settingType));
            var text = $"{settingType.DisplayName()} of the {phaseType.DisplayName()} phase";
            return string.IsNullOrEmpty(unit) ? text + "." : $"{text} ({unit}).";
        }

        /// <summary>
        /// Every setting a phase holds is edited by the user.
        /// </summary>
        public static bool IsUserVisible(ProtocolPhaseType phaseType, ProtocolSettingType settingType)
        {
            return phaseType != ProtocolPhaseType.None;
        }

        public static string GetMetaFieldTitle(ProtocolMetaFieldType type)
        {
            switch (type)
            {
                case ProtocolMetaFieldType.RmrActivityLevel: return "Activity Level";
                case ProtocolMetaFieldType.RmrWeightLossGoal: return "Weight Loss Goal";
                case ProtocolMetaFieldType.RmrGoalWeight: return "Goal Weight";
                default: return type.ToString();
            }
        }

        public static void GetMetaFieldMinMax(ProtocolMetaFieldType type, out float minValue, out float maxValue, out int decimals)
        {
            switch (type)
            {
                case ProtocolMetaFieldType.RmrGoalWeight:
                    minValue = 0f;
                    maxValue = 1000f;
                    decimals = 1;
                    break;
                default:
                    minValue = 0f;
                    maxValue = float.MaxValue;
                    decimals = 0;
                    break;
            }
        }

        /// <summary>
        /// The members of the field's enum type, in declaration order.
        /// </summary>
        public static IEnumerable<object> GetMetaFieldAvailableValues(ProtocolMetaFieldType type, Type valueType, WeightUnit weightUnit)
        {
            return Enum.GetValues(valueType).Cast<object>();
        }

        /// <summary>
        /// Weight loss goals are per week in the athlete's weight unit, e.g. "0.5 kg/week".
        /// </summary>
        public static string GetMetaFieldValueLabel(ProtocolMetaFieldType type, object value, WeightUnit weightUnit)
        {
            if (value is RmrWeightLossGoals goal && goal != RmrWeightLossGoals.MaintainWeight)
            {
                var unit = weightUnit == WeightUnit.Pound ? "lb" : "kg";
                return $"{DescriptionHelper.GetEnumDescription(goal)} {unit}/week";
            }
            return value is Enum e ? DescriptionHelper.GetEnumDescription(e) : value?.ToString();
        }
    }
}
