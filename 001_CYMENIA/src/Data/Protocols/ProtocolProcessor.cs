/*
 * Drives a protocol plan through its phases and steps from the session's elapsed time.
 * UpdateProtocol starts the first phase if none is current and adds the time since the last call
 * to the current step, capped at the step's duration. When the step's time is used up, it moves to
 * the next step, or to the next phase, or ends the protocol; otherwise it samples the step
 * intensity about once a second. Every step change goes through SetCurrentProtocolPlanStep, which
 * writes the shared state, records samples to the current session and raises StepChanged. Manual
 * jumps keep a snapshot of the state, so the processor can go back one step within a short window.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using CYMENIA.IO.Devices;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Data.Protocols
{
    /// <summary>
    /// All progress lives in _state, which is changed in place, and in _elapsedTime; the plan is
    /// only read. A null plan makes the update and navigation methods return false or do nothing.
    /// </summary>
    public class ProtocolProcessor
    {
        /// <summary>
        /// Going back is allowed only while the current step has run less than this and the
        /// snapshot step had more than this remaining.
        /// </summary>
        readonly TimeSpan AllowPreviousStepLimit = TimeSpan.FromSeconds(5);

        IProtocolPlan _plan;

        ProtocolStateData _state;
        /// <summary>
        /// Set only by GotoNextStep and GotoNextPhase, not by automatic transitions in
        /// UpdateProtocol. GotoPrevious clears it, so only one step can be undone.
        /// </summary>
        ProtocolStateData _previousState;

        /// <summary>
        /// In future mode, intensity samples use the Future* measurement types, no protocol data is
        /// recorded, and GotoPrevious removes nothing from the session.
        /// </summary>
        bool _isFuture;
        bool _isComplete;

        /// <summary>
        /// Time added since the last intensity sample. Reset sets it to 1 s so the next update that
        /// stays inside a step samples at once.
        /// </summary>
        TimeSpan _lastSampleTimeSpan;
        /// <summary>
        /// Protocol time, which can lag behind the session time. The part of a delta cut off at a
        /// step's end is applied by the next UpdateProtocol call, because the delta is always
        /// recomputed from the session time.
        /// </summary>
        TimeSpan _elapsedTime;

        SessionManager _sessionManager;

        public event EventHandler StepChanged;
        public event EventHandler Completed;

        public ProtocolProcessor(IProtocolPlan plan, ProtocolStateData state, TimeSpan elapsedTime, bool futureMode, SessionManager sessionManager)
        {
            _plan = plan;
            _state = state;
            _elapsedTime = elapsedTime;
            _lastSampleTimeSpan = TimeSpan.Zero;

            _isFuture = futureMode;
            _isComplete = false;
            _previousState = null;
            _sessionManager = sessionManager;
        }

        public TimeSpan ElaspedTime
        {
            get { return _elapsedTime; }
        }

        public bool IsComplete
        {
            get { return _isComplete; }
        }

        /// <summary>
        /// Only the time bookkeeping and the completion flag are reset; _state and the snapshot are
        /// kept, so the current step continues where it stands.
        /// </summary>
        public void Reset(TimeSpan elapsedTime)
        {
            _elapsedTime = elapsedTime;
            _lastSampleTimeSpan = TimeSpan.FromSeconds(1);
            _isComplete = false;
        }

        /// <summary>
        /// Advances one step even when CanGotoNext is false. The new step starts at the given
        /// session time, but _elapsedTime is not moved.
        /// </summary>
        public async Task<bool> GotoNextStep(TimeSpan sessionElapsedTime)
        {
            if (_plan == null || IsComplete)
            {
                return false;
            }

            // Before the first UpdateProtocol call there is no current phase, so nothing can be
            // skipped.
            var currentPhase = _state.HasCurrentPhase
                ? _plan.FindPhase(_state.CurrentPhaseId) : null;
            if (currentPhase == null)
            {
                return false;
            }

            // The snapshot must be taken before the transition, because the transition overwrites
            // _state in place.
            _previousState = new ProtocolStateData();
            _state.CopyTo(_previousState);

            await InternalNextProtocolPhaseStep(currentPhase, sessionElapsedTime);
            return true;
        }

        public bool CanGotoNext()
        {
            if (_plan == null || IsComplete)
            {
                return false;
            }

            var currentPhase = _plan.FindPhase(_state.CurrentPhaseId);
            if (currentPhase == null)
            {
                return false;
            }

            // GotoNextPhase depends on this check; GotoNextStep does not.
            return currentPhase.CanSkip || currentPhase.CanSkipStep;
        }

        public bool CanGotoPrevious()
        {
            if (_plan == null || _previousState == null)
            {
                return false;
            }

            // The time spent in both parts of the snapshot step must stay below its duration.
            // Example: duration 60 s, 50 s run before the jump and 12 s in the current step gives
            // 62 s, so going back is refused.
            if (_previousState.CurrentStepElapsedTime + _state.CurrentStepElapsedTime >= _previousState.CurrentStepDurationTime)
            {
                return false;
            }

            return _previousState.CurrentStepRemainingTime > AllowPreviousStepLimit && _state.CurrentStepElapsedTime < AllowPreviousStepLimit;
        }

        public async Task<bool> GotoNextPhase()
        {
            if (!CanGotoNext())
            {
                return false;
            }

            _previousState = new ProtocolStateData();
            _state.CopyTo(_previousState);

            await InternalNextProtocolPhase();
            return true;
        }

        public async Task<bool> GotoPrevious()
        {
            if (!CanGotoPrevious())
            {
                return false;
            }

            // The snapshot is taken and cleared first, so a second call fails until another manual
            // jump.
            var state = _previousState;
            _previousState = null;

            var session = GetCurrentSession();
            if (session != null && !_isFuture)
            {
                // Removes the protocol record and intensity samples written for the step being
                // undone. Example: a record at 72.6 s passes 72 s to RemoveLastMeasurements.
                var last = session.Data.RemoveLastProtocolData();
                if (last != null)
                {
                    var intensityData = session.Data.GetMeasurementsData(GetProtocolStepIntensityMeasurementIdentifier(false));
                    if (intensityData != null)
                    {
                        intensityData.RemoveLastMeasurements(TimeSpan.FromSeconds(Math.Floor(last.Time.TotalSeconds)));
                    }
                }
            }

            // The restored step keeps its original start time. Its elapsed time combines the time
            // run before the jump with the time run since. Example: 40 s plus 3 s resumes the step
            // at 43 s.
            _state.SetCurrentPhase(state.CurrentPhaseId, state.CurrentPhaseType);
            var elapsedTime = state.CurrentStepElapsedTime + _state.CurrentStepElapsedTime;
            var durationTime = state.CurrentStepDurationTime;
            // This keeps the duration no shorter than the combined elapsed time.
            if (elapsedTime > durationTime)
            {
                durationTime = elapsedTime;
            }
            await SetCurrentProtocolPlanStep(state.CurrentStepType, state.CurrentStepStartTime,
                durationTime, elapsedTime, state.CurrentStepValue, state.CurrentStepCount, state.CurrentStepInclineValue);
            return true;
        }

        /// <summary>
        /// Expected to be called repeatedly with a growing session time. The protocol then advances
        /// by at most the remainder of the current step per call.
        /// </summary>
        public async Task UpdateProtocol(TimeSpan sessionElapsedTime)
        {
            if (_plan == null || IsComplete)
            {
                return;
            }

            // Find current protocol phase and start it if needed
            await StartProtocol();

            // The lookup needs HasCurrentPhase; a plan without phases never gets one, so every
            // call stops here.
            var currentPhase = _state.HasCurrentPhase
               ? _plan.FindPhase(_state.CurrentPhaseId) : null;
            if (currentPhase == null)
            {
                return;
            }

            // Calculate delta time between protocoll time and session time
            var deltaTime = sessionElapsedTime - _elapsedTime;
            // A session time that is not ahead of protocol time, for example after Reset to a
            // later time, changes nothing.
            if (deltaTime.TotalSeconds <= 0)
            {
                return;
            }

            // Update elapsed time not exceeding step duration
            if (_state.CurrentStepElapsedTime + deltaTime > _state.CurrentStepDurationTime)
            {
                // Example: duration 60 s, elapsed 58 s and delta 5 s give 3 s too much, so only 2
                // s are added. The other 3 s go to the next step on a later call.
                var timeExceeding = _state.CurrentStepElapsedTime + deltaTime - _state.CurrentStepDurationTime;
                deltaTime -= timeExceeding;
            }
            // If the step had already used its full duration, the cut delta is zero and the call
            // returns without changing the step.
            if (deltaTime.TotalSeconds <= 0)
            {
                return;
            }

            _elapsedTime += deltaTime;
            _state.UpdateCurrentStepElapsedTime(deltaTime);

            // Go to next protocol step
            if (_state.CurrentStepElapsedTime >= _state.CurrentStepDurationTime)
            {
                // The next step starts at _elapsedTime, which is now exactly the end of the
                // finished step.
                await InternalNextProtocolPhaseStep(currentPhase, _elapsedTime);
            }
            else
            {
                // Sample step intensity every second
                _lastSampleTimeSpan += deltaTime;
                if (_lastSampleTimeSpan.TotalSeconds >= 1)
                {
                    // The counter is set to zero instead of reduced by one second, so any surplus
                    // over one second is dropped.
                    _lastSampleTimeSpan = TimeSpan.Zero;
                    await SampleCurrentStepIntensity(_elapsedTime);
                }
            }
        }

        /// <summary>
        /// Step, interval and 5-1-5 phases never end here; they keep producing steps until
        /// GotoNextPhase skips them. For interval and 5-1-5 phases, a step type not matched below
        /// leaves the state unchanged.
        /// </summary>
        private async Task InternalNextProtocolPhaseStep(IProtocolPhase currentPhase, TimeSpan sessionElapsedTime)
        {
            switch (currentPhase.PhaseType)
            {
                case ProtocolPhaseType.StepTest:
                    {
                        var nextStepCount = _state.CurrentStepCount + 1;
                        // The phase must have a StepDuration setting, because the result is used
                        // without a null check.
                        var nextStepTimeSpan = currentPhase.FindSetting(ProtocolSettingType.StepDuration).ValueAsTimeSpan;
                        // Step 1 is set by StartProtocolPhase; here the count starts at 2 and
                        // value = start + (count - 1) * step within the step's stage. Example:
                        // start 50, step 25, count 3 gives 100.
                        GetStepTestStepValues(currentPhase, nextStepCount, out var nextProtocolStepValue, out var nextStepInclineValue);
                        await SetCurrentProtocolPlanStep(ProtocolStepType.Intensity, sessionElapsedTime,
                            nextStepTimeSpan, TimeSpan.Zero, nextProtocolStepValue, nextStepCount, nextStepInclineValue);
                    }
                    break;
                case ProtocolPhaseType.IntervalTest:
                    {
                        if (_state.CurrentStepType == ProtocolStepType.Intensity)
                        {
                            // An interval's recovery keeps the interval's count, so the count
                            // identifies each interval and recovery pair.
                            var nextStepTimeSpan = currentPhase.FindSetting(ProtocolSettingType.RecoveryDuration).ValueAsTimeSpan;
                            var nextStepValue = currentPhase.FindSetting(ProtocolSettingType.RecoveryIntensity).Value;
                            var nextStepCount = _state.CurrentStepCount;
                            await SetCurrentProtocolPlanStep(ProtocolStepType.Recovery, sessionElapsedTime,
                                nextStepTimeSpan, TimeSpan.Zero, nextStepValue, nextStepCount);
                        }
                        else if (_state.CurrentStepType == ProtocolStepType.Recovery)
                        {
                            var nextStepTimeSpan = currentPhase.FindSetting(ProtocolSettingType.IntervalDuration).ValueAsTimeSpan;
                            var nextStepCount = _state.CurrentStepCount + 1;
                            // Each interval is IntervalStepSize above the one before (0 by default).
                            var nextStepValue = currentPhase.FindSetting(ProtocolSettingType.IntervalIntensity).Value
                                + (nextStepCount - 1) * currentPhase.FindSetting(ProtocolSettingType.IntervalStepSize).Value;
                            // Example: intensity 100, step size 10 and new count 3 give 120.
                            await SetCurrentProtocolPlanStep(ProtocolStepType.Intensity, sessionElapsedTime,
                                nextStepTimeSpan, TimeSpan.Zero, nextStepValue, nextStepCount);
                        }
                    }
                    break;
                case ProtocolPhaseType.FiveOneFiveTest:
                    {
                        // This phase has the interval test's duration and recovery settings and
                        // alternates four step types: Intensity, Recovery, IntensitySecond,
                        // RecoverySecond, then Intensity again.
                        if (_state.CurrentStepType == ProtocolStepType.Intensity)
                        {
                            var nextStepTimeSpan = currentPhase.FindSetting(ProtocolSettingType.RecoveryDuration).ValueAsTimeSpan;
                            var nextStepValue = currentPhase.FindSetting(ProtocolSettingType.RecoveryIntensity).Value;
                            var nextStepCount = _state.CurrentStepCount;
                            await SetCurrentProtocolPlanStep(ProtocolStepType.Recovery, sessionElapsedTime,
                                nextStepTimeSpan, TimeSpan.Zero, nextStepValue, nextStepCount);
                        }
                        else if (_state.CurrentStepType == ProtocolStepType.Recovery)
                        {
                            var nextStepTimeSpan = currentPhase.FindSetting(ProtocolSettingType.IntervalDuration).ValueAsTimeSpan;
                            var startValue = currentPhase.FindSetting(ProtocolSettingType.IntervalStartingIntensity).Value;
                            var nextStepValue = startValue;
                            // The count does not increase here, so this step has the same count as
                            // the Intensity step before it. For count 1 the value is the start
                            // value; otherwise start + (count - 1) * step.
                            var nextStepCount = _state.CurrentStepCount;
                            var stepValue = currentPhase.FindSetting(ProtocolSettingType.IntervalStepSize).Value;
                            // Math.Max keeps the multiplier at least 1, so count 1 would add one
                            // step; the check below sets the start value back.
                            var nextStepResource = Math.Max(1, nextStepCount - 1) * stepValue;
                            nextStepValue += nextStepResource;
                            if (nextStepCount == 1)
                            {
                                nextStepValue = startValue;
                            }
                            await SetCurrentProtocolPlanStep(ProtocolStepType.IntensitySecond, sessionElapsedTime,
                                nextStepTimeSpan, TimeSpan.Zero, nextStepValue, nextStepCount);
                        }
                        else if (_state.CurrentStepType == ProtocolStepType.IntensitySecond)
                        {
                            var nextStepTimeSpan = currentPhase.FindSetting(ProtocolSettingType.RecoveryDuration).ValueAsTimeSpan;
                            var nextStepValue = currentPhase.FindSetting(ProtocolSettingType.RecoveryIntensity).Value;
                            var nextStepCount = _state.CurrentStepCount;
                            await SetCurrentProtocolPlanStep(ProtocolStepType.RecoverySecond, sessionElapsedTime,
                                nextStepTimeSpan, TimeSpan.Zero, nextStepValue, nextStepCount);
                        }
                        else if (_state.CurrentStepType == ProtocolStepType.RecoverySecond)
                        {
                            var nextStepTimeSpan = currentPhase.FindSetting(ProtocolSettingType.IntervalDuration).ValueAsTimeSpan;
                            var startValue = currentPhase.FindSetting(ProtocolSettingType.IntervalStartingIntensity).Value;
                            var nextStepValue = startValue;
                            // Only this transition raises the count, so each count covers
                            // Intensity, Recovery, IntensitySecond and RecoverySecond. Example:
                            // start 50, step 10, new count 3 gives 70.
                            var nextStepCount = _state.CurrentStepCount + 1;
                            var stepValue = currentPhase.FindSetting(ProtocolSettingType.IntervalStepSize).Value;
                            // Counting from a first step of count 1, the new count here is at
                            // least 2, so this adds (count - 1) steps.
                            var nextStepResource = Math.Max(1, nextStepCount - 1) * stepValue;
                            nextStepValue += nextStepResource;
                            await SetCurrentProtocolPlanStep(ProtocolStepType.Intensity, sessionElapsedTime,
                                nextStepTimeSpan, TimeSpan.Zero, nextStepValue, nextStepCount);
                        }
                    }
                    break;
                // Any other phase type goes to the next phase or ends the protocol.
                default:
                    // Phases without inner steps (warm-up, cool-down, resting settle-in and
                    // measurement) end after one step.
                    await InternalNextProtocolPhase();
                    break;
            }
        }

        /// <summary>
        /// The next phase starts at _elapsedTime. With no phase after the current one, the protocol
        /// ends and Completed is raised.
        /// </summary>
        private async Task InternalNextProtocolPhase()
        {
            var currentPhase = _plan.FindPhase(_state.CurrentPhaseId);
            var nextPhase = _plan.FindNextPhase(_state.CurrentPhaseId);
            if (nextPhase == null)
            {
                await EndProtocol();
            }
            else
            {
                await StartProtocolPhase(_elapsedTime, nextPhase);
            }
        }

        /// <summary>
        /// Runs on every update but acts only until a phase has been set.
        /// </summary>
        private async Task StartProtocol()
        {
            var hasCurrentPhase = _state.HasCurrentPhase;
            if (!hasCurrentPhase)
            {
                var phase = _plan.Phases.FirstOrDefault();
                if (phase != null)
                {
                    await StartProtocolPhase(_elapsedTime, phase);
                }
            }
        }

        /// <summary>
        /// The phase is set before its first step. Each known type starts with count 1 and zero
        /// elapsed time. An unknown type sets the phase but leaves the step as it was.
        /// </summary>
        private async Task StartProtocolPhase(TimeSpan sessionElapsedTime, IProtocolPhase currentPhase)
        {
            _state.SetCurrentPhase(currentPhase.Id, currentPhase.PhaseType);

            switch (currentPhase.PhaseType)
            {
                case ProtocolPhaseType.StepTest:
                    {
                        // Count 1 always falls in stage 1 of GetStepTestStepValues, so this is the
                        // stage's starting intensity and incline.
                        GetStepTestStepValues(currentPhase, 1, out var value, out var incline);
                        var duration = currentPhase.FindSetting(ProtocolSettingType.StepDuration).ValueAsTimeSpan;
                        await SetCurrentProtocolPlanStep(ProtocolStepType.Intensity, sessionElapsedTime, duration, TimeSpan.Zero, value, 1, incline);
                    }
                    break;
                case ProtocolPhaseType.IntervalTest:
                    {
                        var duration = currentPhase.FindSetting(ProtocolSettingType.IntervalDuration).ValueAsTimeSpan;
                        var value = currentPhase.FindSetting(ProtocolSettingType.IntervalIntensity).Value;
                        await SetCurrentProtocolPlanStep(ProtocolStepType.Intensity, sessionElapsedTime, duration, TimeSpan.Zero, value, 1);
                    }
                    break;
                case ProtocolPhaseType.FiveOneFiveTest:
                    {
                        var duration = currentPhase.FindSetting(ProtocolSettingType.IntervalDuration).ValueAsTimeSpan;
                        var value = currentPhase.FindSetting(ProtocolSettingType.IntervalStartingIntensity).Value;
                        await SetCurrentProtocolPlanStep(ProtocolStepType.Intensity, sessionElapsedTime, duration, TimeSpan.Zero, value, 1);
                    }
                    break;
                case ProtocolPhaseType.CoolDown:
                case ProtocolPhaseType.WarmUp:
                    {
                        var duration = currentPhase.FindSetting(ProtocolSettingType.Duration).ValueAsTimeSpan;
                        var value = currentPhase.FindSetting(ProtocolSettingType.Intensity).Value;
                        // Only plans with an incline subtype give these phases an incline setting.
                        var incline = currentPhase.FindSetting(ProtocolSettingType.Incline)?.Value ?? 0f;
                        await SetCurrentProtocolPlanStep(ProtocolStepType.Intensity, sessionElapsedTime, duration, TimeSpan.Zero, value, 1, incline);
                    }
                    break;
                case ProtocolPhaseType.RestingSettleIn:
                    {
                        var duration = currentPhase.FindSetting(ProtocolSettingType.RestingSettleInDuration).ValueAsTimeSpan;
                        // The resting phases run for their duration with an intensity of zero.
                        await SetCurrentProtocolPlanStep(ProtocolStepType.Intensity, sessionElapsedTime, duration, TimeSpan.Zero, 0, 1);
                    }
                    break;
                case ProtocolPhaseType.RestingMeasurement:
                    {
                        var duration = currentPhase.FindSetting(ProtocolSettingType.RestingMeasurementDuration).ValueAsTimeSpan;
                        await SetCurrentProtocolPlanStep(ProtocolStepType.Intensity, sessionElapsedTime, duration, TimeSpan.Zero, 0, 1);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// The flag is set before Completed fires, so handlers already see IsComplete.
        /// UpdateProtocol, GotoNextStep and CanGotoNext then stop until Reset clears it.
        /// </summary>
        private async Task<bool> EndProtocol()
        {
            _isComplete = true;
            Completed?.Invoke(this, EventArgs.Empty);
            return await Task.FromResult(true);
        }

        /// <summary>
        /// Value and incline of a step test step. Bruce-type plans split the steps into stages:
        /// stage 1 runs StepLimit steps, stage 2 Step2Limit steps, then stage 3; each stage starts
        /// at its own intensity and incline and adds its own sizes per step. Plans without a limit
        /// stay in stage 1, and missing incline settings give 0.
        /// </summary>
        private static void GetStepTestStepValues(IProtocolPhase phase, int stepCount, out float value, out float incline)
        {
            var stages = new[]
            {
                new[] { ProtocolSettingType.StepStartingIntensity, ProtocolSettingType.StepSize, ProtocolSettingType.StepStartingIncline, ProtocolSettingType.StepInclineSize, ProtocolSettingType.StepLimit },
                new[] { ProtocolSettingType.Step2StartingIntensity, ProtocolSettingType.Step2Size, ProtocolSettingType.Step2StartingIncline, ProtocolSettingType.Step2InclineSize, ProtocolSettingType.Step2Limit },
                new[] { ProtocolSettingType.Step3StartingIntensity, ProtocolSettingType.Step3Size, ProtocolSettingType.Step3StartingIncline, ProtocolSettingType.Step3InclineSize },
            };
            var stage = 0;
            // Moves to the next stage only if that stage has a starting intensity and the step
            // count is past a positive limit. Example: StepLimit 3, Step2Limit 2 and count 6 give
            // count 3 in stage 2, then count 1 in stage 3, so the value is Step3StartingIntensity.
            while (stage < stages.Length - 1 && phase.HasSetting(stages[stage + 1][0]))
            {
                // The limit is rounded to a whole step count; a missing limit counts as 0 and
                // keeps the current stage.
                var limit = (int)Math.Round(phase.FindSetting(stages[stage][4])?.Value ?? 0f);
                if (limit <= 0 || stepCount <= limit)
                {
                    break;
                }
                stepCount -= limit;
                stage++;
            }
            var settings = stages[stage];
            // The chosen stage's starting intensity and step size must exist, because they are
            // used without null checks.
            value = phase.FindSetting(settings[0]).Value + (stepCount - 1) * phase.FindSetting(settings[1]).Value;
            incline = (phase.FindSetting(settings[2])?.Value ?? 0f) + (stepCount - 1) * (phase.FindSetting(settings[3])?.Value ?? 0f);
        }

        /// <summary>
        /// The step type is read before SetCurrentStep overwrites it. Both samples are taken at
        /// startTime plus elapsedTime, the point the step begins or resumes. StepChanged is not
        /// raised for the first step of the protocol, or when SetCurrentStep reports no change.
        /// </summary>
        private async Task SetCurrentProtocolPlanStep(ProtocolStepType type, TimeSpan startTime, TimeSpan durationTime, TimeSpan elapsedTime, float value, int stepCount, float inclineValue = 0f)
        {
            // Store last step type to determine changes
            var lastStepType = _state.CurrentStepType;

            var change = _state.SetCurrentStep(type, startTime, durationTime, elapsedTime, value, stepCount, inclineValue);
            var protocolElapsedTime = startTime + elapsedTime;
            await SampleCurrentStepIntensity(protocolElapsedTime);
            await SampleCurrentProtocolData(protocolElapsedTime);
            if (change && lastStepType != ProtocolStepType.None)
            {
                StepChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        private MeasurementType GetProtocolStepIntensityType(bool future)
        {
            // Plans with Speed intensity map to speed measurements; every other intensity type
            // maps to power.
            MeasurementType type;
            if (_plan.IntensityType == ProtocolIntensityType.Speed)
            {
                type = future
                    ? MeasurementType.FutureStepSpeedIntensity
                    : MeasurementType.StepSpeedIntensity;
            }
            else
            {
                type = future
                    ? MeasurementType.FutureStepPowerIntensity
                    : MeasurementType.StepPowerIntensity;
            }
            return type;
        }

        /// <summary>
        /// Gives the identifier GotoPrevious uses to find the non-future intensity series in
        /// session data.
        /// </summary>
        private MeasurementIdentifier GetProtocolStepIntensityMeasurementIdentifier(bool future)
        {
            var type = GetProtocolStepIntensityType(future);
            return MeasurementIdentifier.Create(type);
        }

        private SessionManager GetSessionManager()
        {
            return _sessionManager;
        }

        private Session GetCurrentSession()
        {
            return _sessionManager.CurrentSession;
        }

        private async Task SampleCurrentStepIntensity(TimeSpan elasedTime)
        {
            // Records the current step's value, not a measured one, under the type chosen by plan
            // and mode.
            var type = GetProtocolStepIntensityType(_isFuture);
            var sample = new MeasurementValue(MeasurementChannel.Default, type, _state.CurrentStepValue);
            await GetSessionManager().SampleDataAsync(GetCurrentSession(), null, sample, elasedTime);
        }

        private async Task SampleCurrentProtocolData(TimeSpan elasedTime)
        {
            // In future mode no protocol record is written, which matches GotoPrevious not
            // removing one.
            if (_isFuture)
            {
                return;
            }
            await GetSessionManager().SampleProtocolData(GetCurrentSession(), _state, default(TimeSpan));
        }
    }
}
