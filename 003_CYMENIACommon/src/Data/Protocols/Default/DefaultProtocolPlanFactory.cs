/*
 * Creates default plans for each plan type from phases made by DefaultProtocolPhaseFactory. It
 * also holds the table of default setting values, used both when phases are built and when
 * AssignDefaultValues resets a plan. The static GetSettingDefaultValue dispatches on phase type to
 * one helper per phase family, and each helper returns 0 for any setting it does not list.
 * CopySettingsValues moves edited values between two plans of the same shape, and SetIntensityType
 * changes a plan's intensity type without touching its setting values.
 */
using System;
using System.Linq;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Common.Data.Protocols.Default
{
    public class DefaultProtocolPlanFactory : IProtocolPlanFactory
    {	    
	    /// <summary>
	    /// Only step tests pass the subtype on to their phases; interval and 5-1-5 plans are built
	    /// with subtype None. A resting plan also gets its three meta fields. Unhandled types
	    /// return null rather than throwing.
	    /// </summary>
	    public IProtocolPlan Create(ProtocolPlanType type, ProtocolPlanSubType subtype)
	    {
		    switch (type)
		    {
			    case ProtocolPlanType.StepTest:
				    return DefaultProtocolPlan.Builder
					    .Type(ProtocolPlanType.StepTest)
					    .SubType(subtype)
					    .Add(DefaultProtocolPhaseFactory.Create(ProtocolPhaseType.WarmUp, subtype))
					    .Add(DefaultProtocolPhaseFactory.Create(ProtocolPhaseType.StepTest, subtype))
					    .Add(DefaultProtocolPhaseFactory.Create(ProtocolPhaseType.CoolDown, subtype))
					    .Create();
			    case ProtocolPlanType.IntervalTest:
				    return DefaultProtocolPlan.Builder
					    .Type(ProtocolPlanType.IntervalTest)
					    .Add(DefaultProtocolPhaseFactory.Create(ProtocolPhaseType.WarmUp))
					    .Add(DefaultProtocolPhaseFactory.Create(ProtocolPhaseType.IntervalTest))
					    .Add(DefaultProtocolPhaseFactory.Create(ProtocolPhaseType.CoolDown))
					    .Create();
			    case ProtocolPlanType.FiveOneFiveTest:
				    return DefaultProtocolPlan.Builder
					    .Type(ProtocolPlanType.FiveOneFiveTest)
					    .Add(DefaultProtocolPhaseFactory.Create(ProtocolPhaseType.FiveOneFiveTest))
					    .Add(DefaultProtocolPhaseFactory.Create(ProtocolPhaseType.CoolDown))
					    .Create();
			    case ProtocolPlanType.RestingTest:
				    return DefaultProtocolPlan.Builder
					    .Type(ProtocolPlanType.RestingTest)
					    .Add(DefaultProtocolPhaseFactory.Create(ProtocolPhaseType.RestingSettleIn))
					    .Add(DefaultProtocolPhaseFactory.Create(ProtocolPhaseType.RestingMeasurement))
					    .Add(DefaultProtocolMetaFieldFactory.Create(ProtocolMetaFieldType.RmrActivityLevel))
					    .Add(DefaultProtocolMetaFieldFactory.Create(ProtocolMetaFieldType.RmrGoalWeight))
					    .Add(DefaultProtocolMetaFieldFactory.Create(ProtocolMetaFieldType.RmrWeightLossGoal))
					    .Create();
			    case ProtocolPlanType.None:
				    return DefaultProtocolPlan.Builder
					    .Type(ProtocolPlanType.None)
					    .Create();
			    default:
				    return null;
		    }
	    }
	    
	    /// <summary>
	    /// A plan already at the requested type returns at once; otherwise the plan must be a
	    /// DefaultProtocolPlan, whose settable property is changed. Setting values stay as they
	    /// were, so call AssignDefaultValues afterwards to get defaults for the new type.
	    /// </summary>
	    public void SetIntensityType(IProtocolPlan plan, ProtocolIntensityType type)
	    {
		    if (plan.IntensityType == type) {
			    return;
		    }
		    AssertUtil.IsTrue(plan is DefaultProtocolPlan);
		    ((DefaultProtocolPlan)plan).IntensityType = type;
	    }

	    public void CopySettingsValues(IProtocolPlan from, IProtocolPlan to)
	    {
		    // The assertions cover type, intensity type and phase count. The following check
		    // repeats them, also compares subtype, and returns without copying when any of these
		    // differ.
		    AssertUtil.IsTrue(from.Type == to.Type);
		    AssertUtil.IsTrue(from.IntensityType == to.IntensityType);
		    AssertUtil.IsTrue(from.Phases.Count() == to.Phases.Count());
		    if (from.Type != to.Type || 
		        from.SubType != to.SubType ||
		        to.IntensityType != from.IntensityType ||
		        from.Phases.Count() != to.Phases.Count()) {
			    return;
		    }
		    // Phases are matched by phase type, not by id or position, so the first target phase
		    // of that type receives the values. Settings absent from the target are skipped.
		    foreach(IProtocolPhase fromPhase in from.Phases) {
			    IProtocolPhase toPhase = to.FindPhase(fromPhase.PhaseType);
			    if(toPhase == null) {
				    continue;
			    }
			    foreach(IProtocolSetting fromSetting in fromPhase.Settings) {
				    if(!toPhase.HasSetting(fromSetting.Type)) {
					    continue;
				    }
				    toPhase.FindSetting(fromSetting.Type).Value = fromSetting.Value;
			    }
		    }
	    }

	    /// <summary>
	    /// Overwrites every setting with the table value for the plan's subtype and intensity type,
	    /// discarding edits. For a resting plan the goal weight field is set to the athlete weight,
	    /// which takes effect only if that field holds a float.
	    /// </summary>
	    public void AssignDefaultValues(IProtocolPlan plan, float athleteWeight)
	    {
		    foreach(IProtocolPhase phase in plan.Phases) {
			    foreach(IProtocolSetting setting in phase.Settings) {
				    setting.Value = GetSettingDefaultValue(plan.SubType, plan.IntensityType, phase.PhaseType, setting.Type);		    
			    }
		    }
		    if(plan.Type == ProtocolPlanType.RestingTest) {
			    plan.SetFieldValue(ProtocolMetaFieldType.RmrGoalWeight, athleteWeight);
		    }
	    }

		public static float GetSettingDefaultValue(ProtocolPlanSubType subType, ProtocolIntensityType intensityType, ProtocolPhaseType phaseType, ProtocolSettingType type)
		{
			// Any phase type not listed here returns 0.
			switch(phaseType) {
				case ProtocolPhaseType.RestingSettleIn:
				case ProtocolPhaseType.RestingMeasurement:
					return GetRestingSettingDefaultValue(phaseType, type);
				case ProtocolPhaseType.WarmUp:
				case ProtocolPhaseType.CoolDown:
					return GetWarmUpSettingDefaultValue(subType, intensityType, type);
				case ProtocolPhaseType.StepTest:				
					return GetStepTestSettingDefaultValue(subType, intensityType, type);
				case ProtocolPhaseType.IntervalTest:
					return GetIntervalSettingDefaultValue(intensityType, type);
				case ProtocolPhaseType.FiveOneFiveTest:
					return GetFiveOneFiveSettingDefaultValue(intensityType, type);
			}
			return 0f;
		}

		/// <summary>
		/// Both resting durations default to 5; any other setting gives 0.
		/// </summary>
		private static float GetRestingSettingDefaultValue(ProtocolPhaseType phaseType, ProtocolSettingType type)
		{
			switch(phaseType) {
				case ProtocolPhaseType.RestingSettleIn:
					if(type == ProtocolSettingType.RestingSettleInDuration) {
						return 5;
					}
					break;
				case ProtocolPhaseType.RestingMeasurement:
					if(type == ProtocolSettingType.RestingMeasurementDuration) {
						return 5;
					}
					break;			
			}
			return 0;
		}
		/// <summary>
		/// Shared by warm-up and cool-down. Only Intensity depends on intensity type: Wattage gives
		/// 40; otherwise Bruce and BruceMod give 2.74 and other subtypes give 5.
		/// </summary>
		private static float GetWarmUpSettingDefaultValue(ProtocolPlanSubType subType, ProtocolIntensityType intensityType, ProtocolSettingType type)
		{
			switch(type) {
				case ProtocolSettingType.Duration:
					return 5f;
				case ProtocolSettingType.Intensity:
					if(intensityType == ProtocolIntensityType.Wattage) {
						return 40f;
					}
					if(subType == ProtocolPlanSubType.Bruce || subType == ProtocolPlanSubType.BruceMod) {
						return 2.74f;
					}
					return 5f;
				case ProtocolSettingType.Incline:
					return 0f;
			}
			return 0f;
		}

		/// <summary>
		/// Subtype is checked first, then setting type. Where intensity matters, Wattage gets one
		/// value and any other intensity type gets the alternative; for example, a Bruce
		/// StepStartingIntensity is 50 in wattage and 2.74 otherwise.
		/// </summary>
		private static float GetStepTestSettingDefaultValue(ProtocolPlanSubType subType, ProtocolIntensityType intensityType, ProtocolSettingType type)
		{			
			switch(subType) {
				case ProtocolPlanSubType.Bruce:
					switch(type) {
						case ProtocolSettingType.StepDuration:
							return 3f;
						case ProtocolSettingType.StepInclineSize:
							return 2f;
						case ProtocolSettingType.StepSize:
							if(intensityType == ProtocolIntensityType.Wattage) {
								return 30f;
							}
							return 1.29f;
						case ProtocolSettingType.StepStartingIntensity:
							if(intensityType == ProtocolIntensityType.Wattage) {
								return 50f;
							}
							return 2.74f;
						case ProtocolSettingType.StepStartingIncline:
							return 10f;
						case ProtocolSettingType.StepLimit:
							return 4f;
						case ProtocolSettingType.Step2InclineSize:
							return 2f;
						case ProtocolSettingType.Step2Size:
							if(intensityType == ProtocolIntensityType.Wattage) {
								return 30f;
							}
							return 0.8f;
						case ProtocolSettingType.Step2StartingIntensity:
							if(intensityType == ProtocolIntensityType.Wattage) {
								return 50f;
							}
							return 8.05f;
						case ProtocolSettingType.Step2StartingIncline:
							return 18f;	
					}
					break;
				// BruceMod shifts Bruce's stages down by one: its Step2 values match Bruce's first
				// stage and its Step3 values match Bruce's Step2. Its own first stage starts at
				// incline 0, with StepSize 0, incline steps of 5 and a limit of 2.
				case ProtocolPlanSubType.BruceMod:
					switch(type) {
						case ProtocolSettingType.StepDuration:
							return 3f;
						case ProtocolSettingType.StepInclineSize:
							return 5f;
						case ProtocolSettingType.StepSize:
							return 0f;
						case ProtocolSettingType.StepStartingIntensity:
							if(intensityType == ProtocolIntensityType.Wattage) {
								return 50f;
							}
							return 2.74f;
						case ProtocolSettingType.StepStartingIncline:
							return 0f;
						case ProtocolSettingType.StepLimit:
							return 2f;
						case ProtocolSettingType.Step2InclineSize:
							return 2f;
						case ProtocolSettingType.Step2Size:
							if(intensityType == ProtocolIntensityType.Wattage) {
								return 30f;
							}
							return 1.29f;
						case ProtocolSettingType.Step2StartingIntensity:
							if(intensityType == ProtocolIntensityType.Wattage) {
								return 50f;
							}
							return 2.74f;
						case ProtocolSettingType.Step2StartingIncline:
							return 10f;
						case ProtocolSettingType.Step2Limit:
							return 4f;
						case ProtocolSettingType.Step3InclineSize:
							return 2f;
						case ProtocolSettingType.Step3Size:
							if(intensityType == ProtocolIntensityType.Wattage) {
								return 30f;
							}
							return 0.8f;
						case ProtocolSettingType.Step3StartingIntensity:
							if(intensityType == ProtocolIntensityType.Wattage) {
								return 50f;
							}
							return 8.05f;
						case ProtocolSettingType.Step3StartingIncline:
							return 18f;	
					}
					break;
				// Covers None and Incline as well as any other subtype. For a non-wattage plan,
				// Incline uses step size 1.3 from 2.7 with step duration 3, while None uses step
				// size 2 from 5 with step duration 1.
				default:
					switch(type) {
						case ProtocolSettingType.StepSize:
							if(intensityType == ProtocolIntensityType.Wattage) {
								return 20f;
							}
							if(subType == ProtocolPlanSubType.Incline) {
								return 1.3f;
							} 
							return 2f;
						case ProtocolSettingType.StepStartingIntensity:
							if(intensityType == ProtocolIntensityType.Wattage) {
								return 40f;
							}
							if(subType == ProtocolPlanSubType.Incline) {
								return 2.7f;
							} 
							return 5f;
						case ProtocolSettingType.StepDuration:
							if(subType == ProtocolPlanSubType.Incline) {
								return 3f;
							} 
							return 1f;
						case ProtocolSettingType.StepInclineSize:
							return 2f;
						case ProtocolSettingType.StepStartingIncline:
							return 10f;
					}
					break;
			}
			return 0f;
		}

		/// <summary>
		/// Only IntervalIntensity depends on intensity type: 200 in wattage, otherwise 8. Interval
		/// and recovery durations both default to 3, and step size and recovery intensity to 0.
		/// </summary>
		private static float GetIntervalSettingDefaultValue(ProtocolIntensityType intensityType, ProtocolSettingType type)
		{			
			switch(type) {
				case ProtocolSettingType.IntervalIntensity:
					if(intensityType == ProtocolIntensityType.Wattage) {
						return 200f;		
					} 
					return 8f;					
				case ProtocolSettingType.IntervalStepSize:
					return 0f;	
				case ProtocolSettingType.RecoveryIntensity:
					return 0f;	
				case ProtocolSettingType.IntervalDuration:
					return 3f;
				case ProtocolSettingType.RecoveryDuration:
					return 3f;
			}
			return 0f;
		}
		
		/// <summary>
		/// The 5-1-5 phase starts at 150 with step size 30 in wattage, otherwise at 3 with step
		/// size 1. Interval duration is 5 and recovery duration is 1.
		/// </summary>
		private static float GetFiveOneFiveSettingDefaultValue(ProtocolIntensityType intensityType, ProtocolSettingType type)
		{			
			switch(type) {
				case ProtocolSettingType.IntervalStartingIntensity:
					if(intensityType == ProtocolIntensityType.Wattage) {
						return 150f;		
					} 
					return 3f;				
				case ProtocolSettingType.IntervalDuration:
					return 5f;
				case ProtocolSettingType.IntervalStepSize:
					if(intensityType == ProtocolIntensityType.Wattage) {
						return 30f;
					} 
					return 1f;
				case ProtocolSettingType.RecoveryIntensity:
					return 0f;	
				
				case ProtocolSettingType.RecoveryDuration:
					return 1f;
			}
			return 0f;
		}
    }
}
