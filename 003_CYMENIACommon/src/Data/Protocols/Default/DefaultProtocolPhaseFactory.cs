/*
 * Builds a default phase for a phase type and plan subtype, choosing which settings it holds, in
 * what order, and whether the phase or its steps can be skipped. Every setting starts at the value
 * DefaultProtocolPlanFactory.GetSettingDefaultValue gives for wattage intensity. The plan factory
 * calls this class when assembling plans and can later reassign values for the plan's actual
 * intensity type through AssignDefaultValues.
 */
using System;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Common.Data.Protocols.Default
{
    public static class DefaultProtocolPhaseFactory
    {	    
	    public static IProtocolPhase Create(ProtocolPhaseType type, ProtocolPlanSubType subType = ProtocolPlanSubType.None)
	    {
		    // Bruce, BruceMod and Incline are the subtypes that carry incline settings, matching
		    // DefaultProtocolPlan.HasInclineValue.
		    bool hasInclineValue;
		    switch (subType)
		    {
			    case ProtocolPlanSubType.Bruce:
			    case ProtocolPlanSubType.BruceMod:
			    case ProtocolPlanSubType.Incline:
				    hasInclineValue = true;
				    break;
			    default:
				    hasInclineValue = false;
				    break;
		    }
		    switch (type)
		    {
			    // Warm-up and cool-down share one layout: Duration 5 and Intensity 40, plus
			    // Incline 0 for incline subtypes. Both phases are skippable, but their steps are
			    // not.
			    case ProtocolPhaseType.WarmUp:
			    case ProtocolPhaseType.CoolDown:
				    return DefaultProtocolPhase.Builder
					    .Type(type)					    
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.Duration))
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.Intensity))
					    .OptionalSetting(hasInclineValue, CreateSetting(subType, type, ProtocolSettingType.Incline))
					    .CanSkipPhase(true)
					    .Create();
			    // Settings are added in a fixed order. With subtype None this yields StepDuration
			    // 1, StepStartingIntensity 40 and StepSize 20. Incline adds StepStartingIncline 10
			    // and StepInclineSize 2 and uses StepDuration 3, giving five settings.
			    case ProtocolPhaseType.StepTest:
				    DefaultProtocolPhaseBuilder builder = DefaultProtocolPhase.Builder
					    .Type(type)					    
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.StepDuration))
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.StepStartingIntensity))
					    .OptionalSetting(hasInclineValue, CreateSetting(subType, type, ProtocolSettingType.StepStartingIncline))
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.StepSize))
					    .OptionalSetting(hasInclineValue, CreateSetting(subType, type, ProtocolSettingType.StepInclineSize))
					    .CanSkipPhase(true)
					    .CanSkipSteps(true);
				    // Bruce adds a second stage: StepLimit 4, then the Step2 starting intensity,
				    // starting incline, size and incline size, for ten settings in all.
				    if (subType == ProtocolPlanSubType.Bruce) {
					    builder.Setting(CreateSetting(subType, type, ProtocolSettingType.StepLimit))
						    .Setting(CreateSetting(subType, type, ProtocolSettingType.Step2StartingIntensity))
						    .Setting(CreateSetting(subType, type, ProtocolSettingType.Step2StartingIncline))
						    .Setting(CreateSetting(subType, type, ProtocolSettingType.Step2Size))
						    .Setting(CreateSetting(subType, type, ProtocolSettingType.Step2InclineSize));

				    } else if (subType == ProtocolPlanSubType.BruceMod) {
					    // BruceMod adds both a second and a third stage, with StepLimit before the
					    // second and Step2Limit before the third, for fifteen settings. Its first
					    // stage defaults to StepSize 0 and StepInclineSize 5.
					    builder.Setting(CreateSetting(subType, type, ProtocolSettingType.StepLimit))
						    .Setting(CreateSetting(subType, type, ProtocolSettingType.Step2StartingIntensity))
						    .Setting(CreateSetting(subType, type, ProtocolSettingType.Step2StartingIncline))
						    .Setting(CreateSetting(subType, type, ProtocolSettingType.Step2Size))
						    .Setting(CreateSetting(subType, type, ProtocolSettingType.Step2InclineSize))
						    .Setting(CreateSetting(subType, type, ProtocolSettingType.Step2Limit))
						    .Setting(CreateSetting(subType, type, ProtocolSettingType.Step3StartingIntensity))
						    .Setting(CreateSetting(subType, type, ProtocolSettingType.Step3StartingIncline))
						    .Setting(CreateSetting(subType, type, ProtocolSettingType.Step3Size))
						    .Setting(CreateSetting(subType, type, ProtocolSettingType.Step3InclineSize));
				    }
				    return builder.Create();
			    case ProtocolPhaseType.IntervalTest:
				    return DefaultProtocolPhase.Builder
					    .Type(type)					    
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.IntervalDuration))
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.IntervalIntensity))
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.IntervalStepSize))
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.RecoveryDuration))
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.RecoveryIntensity))
					    .CanSkipPhase(true)
					    .CanSkipSteps(true)
					    .Create();
			    case ProtocolPhaseType.FiveOneFiveTest:
				    return DefaultProtocolPhase.Builder
					    .Type(type)					    
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.IntervalDuration))
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.IntervalStartingIntensity))
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.IntervalStepSize))
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.RecoveryDuration))
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.RecoveryIntensity))
					    .CanSkipPhase(true)
					    .CanSkipSteps(true)
					    .Create();
			    // Resting phases hold only a duration and cannot be skipped; step skipping stays
			    // at the builder's false.
			    case ProtocolPhaseType.RestingSettleIn:
				    return DefaultProtocolPhase.Builder
					    .Type(type)					    
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.RestingSettleInDuration))
					    .CanSkipPhase(false)
					    .Create();
			    case ProtocolPhaseType.RestingMeasurement:
				    return DefaultProtocolPhase.Builder
					    .Type(type)					    
					    .Setting(CreateSetting(subType, type, ProtocolSettingType.RestingMeasurementDuration))
					    .CanSkipPhase(false)
					    .Create();
			    default:
				    // Any phase type not listed here has no default layout and throws.
				    throw new InvalidOperationException();
		    }
	    }

	    private static IProtocolSetting CreateSetting(ProtocolPlanSubType subType, ProtocolPhaseType phaseType, ProtocolSettingType type)
		{
			// Intensity type is fixed to Wattage here. For example, a Bruce warm-up gets Intensity
			// 40 rather than the 2.74 a non-wattage plan would use.
			float defaultValue = DefaultProtocolPlanFactory.GetSettingDefaultValue(subType, ProtocolIntensityType.Wattage, phaseType, type);
			return new DefaultProtocolSetting(type, defaultValue);
		}
    }
}
