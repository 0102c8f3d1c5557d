/*
 * Wraps a protocol plan to read step test settings: warm-up and cool-down durations, step
 * duration, starting intensity and step size, and starting incline and incline size. Each property
 * looks up its phase and setting on every read, and nothing is cached.
 */
using System;

namespace CYMENIA.Common.Data.Protocols.Plans
{
    public class StepTestPlan
    {
        public StepTestPlan(IProtocolPlan plan)
        {
            Plan = plan;
        }

        public IProtocolPlan Plan { get; }

        public TimeSpan WarmupTime
        {
            get { return Plan.FindPhase(ProtocolPhaseType.WarmUp).FindSetting(ProtocolSettingType.Duration).ValueAsTimeSpan; }
        }

        public TimeSpan CooldownTime
        {
            get { return Plan.FindPhase(ProtocolPhaseType.CoolDown).FindSetting(ProtocolSettingType.Duration).ValueAsTimeSpan; }
        }

        public TimeSpan StepDurationTime
        {
            get { return Plan.FindPhase(ProtocolPhaseType.StepTest).FindSetting(ProtocolSettingType.StepDuration).ValueAsTimeSpan; }
        }

        /// <summary>
        /// The intensity and incline properties return the setting's float Value directly, while
        /// the time properties use ValueAsTimeSpan.
        /// </summary>
        public float StepStartingIntensity
        {
            get { return Plan.FindPhase(ProtocolPhaseType.StepTest).FindSetting(ProtocolSettingType.StepStartingIntensity).Value; }
        }

        public float StepIntensity
        {
            get { return Plan.FindPhase(ProtocolPhaseType.StepTest).FindSetting(ProtocolSettingType.StepSize).Value; }
        }

        public float StepStartingIncline
        {
            // Null-conditional lookups mean a plan without the step test phase or incline setting
            // yields 0 instead of throwing. The intensity and time properties above have no such
            // guard.
            get { return Plan.FindPhase(ProtocolPhaseType.StepTest)?.FindSetting(ProtocolSettingType.StepStartingIncline)?.Value ?? 0; }
        }

        public float StepIncline
        {
            get { return Plan.FindPhase(ProtocolPhaseType.StepTest)?.FindSetting(ProtocolSettingType.StepInclineSize)?.Value ?? 0; }
        }
    }
}
