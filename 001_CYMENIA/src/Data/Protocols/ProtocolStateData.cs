/*
 * Mutable record of where a protocol run stands: the active phase id and type plus the current
 * step's type, timing, target value, count and incline. Callers move it forward with
 * SetCurrentPhase, SetCurrentStep and UpdateCurrentStepElapsedTime, and SetCurrentStep reports
 * whether anything about the step changed. CopyTo and the copy constructor carry over every field,
 * Clear returns it to the default-constructed state, and equality compares all nine fields.
 */
using System;

using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Util;

namespace CYMENIA.Data.Protocols
{
    public class ProtocolStateData : IEquatable<ProtocolStateData>, IProtocolStateData
    {
        private string _protocolPhaseId;
        private ProtocolPhaseType _protocolPhaseType;

        /// <summary>
        /// Only the elapsed time changes in increments, through UpdateCurrentStepElapsedTime; the
        /// other step fields are replaced as a group by a constructor, SetCurrentStep, Clear or
        /// CopyTo.
        /// </summary>
        private ProtocolStepType _currentStepType;
        private TimeSpan _currentStepStartTime;
        private TimeSpan _currentStepElapsedTime;
        private TimeSpan _currentStepDurationTime;
        private float _currentStepValue;
        private int _currentStepCount;
        private float _currentStepInclineValue;

        #region Constructors

        /// <summary>
        /// The default state has an empty phase id (so HasCurrentPhase is false), no phase type,
        /// Recovery step and zero timings. Clear resets to these same values, and the two must stay
        /// in step.
        /// </summary>
        public ProtocolStateData()
            :this(string.Empty, ProtocolPhaseType.None, ProtocolStepType.Recovery, TimeSpan.Zero, TimeSpan.Zero, TimeSpan.Zero, 0.0f, 0)
        {
        }

        /// <summary>
        /// Passes the incline explicitly, which the long constructor would otherwise default to
        /// zero.
        /// </summary>
        public ProtocolStateData(ProtocolStateData value)
            : this(value.CurrentPhaseId,
                    value.CurrentPhaseType,
                    value.CurrentStepType,
                    value.CurrentStepStartTime,
                    value.CurrentStepElapsedTime,
                    value.CurrentStepDurationTime,
                    value.CurrentStepValue,
                    value.CurrentStepCount,
                    value.CurrentStepInclineValue)
        {
        }

        /// <summary>
        /// Stores every value as given without checks; a null phase id is accepted and makes
        /// HasCurrentPhase false.
        /// </summary>
        public ProtocolStateData(string protocolPhaseId, ProtocolPhaseType protocolPhaseType, ProtocolStepType currentStepType, TimeSpan currentStepStartTime, TimeSpan currentStepElapsedTime, TimeSpan currentStepDurationTime, float currentStepValue, int currentStepCount, float currentStepInclineValue = 0.0f)
        {
            _protocolPhaseId = protocolPhaseId;
            _protocolPhaseType = protocolPhaseType;

            _currentStepType = currentStepType;
            _currentStepStartTime = currentStepStartTime;
            _currentStepElapsedTime = currentStepElapsedTime;
            _currentStepDurationTime = currentStepDurationTime;
            _currentStepValue = currentStepValue;
            _currentStepCount = currentStepCount;
            _currentStepInclineValue = currentStepInclineValue;
        }

        #endregion

        #region Phase Properties

        public string CurrentPhaseId => _protocolPhaseId;

        public ProtocolPhaseType CurrentPhaseType => _protocolPhaseType;

        /// <summary>
        /// Null and empty ids both count as no phase, so Clear's empty string and a null from a
        /// constructor behave alike.
        /// </summary>
        public bool HasCurrentPhase => !string.IsNullOrEmpty(_protocolPhaseId);

        #endregion

        #region Step Properties

        public ProtocolStepType CurrentStepType => _currentStepType;

        public TimeSpan CurrentStepStartTime => _currentStepStartTime;

        public TimeSpan CurrentStepElapsedTime
        {
            get => _currentStepElapsedTime;
            private set => _currentStepElapsedTime = value;
        }

        public TimeSpan CurrentStepDurationTime => _currentStepDurationTime;

        public float CurrentStepValue => _currentStepValue;

        public int CurrentStepCount => _currentStepCount;

        /// <summary>
        /// The incline (in percent) the trainer is to hold during the current step; 0 for plans
        /// without incline.
        /// </summary>
        public float CurrentStepInclineValue => _currentStepInclineValue;

        /// <summary>
        /// Rounds up to whole seconds: duration 60 s and elapsed 12.3 s give ceiling(47.7) = 48 s.
        /// Once elapsed passes duration the result turns negative; for example, elapsed 61.5 s
        /// gives ceiling(-1.5) = -1 s.
        /// </summary>
        public TimeSpan CurrentStepRemainingTime => TimeSpan.FromSeconds(
            Math.Ceiling(CurrentStepDurationTime.TotalSeconds - CurrentStepElapsedTime.TotalSeconds));

        #endregion

        /// <summary>
        /// Adds delta to the elapsed time and touches no other field; nothing reports the change,
        /// and a later SetCurrentStep compares its elapsedTime against the advanced value.
        /// </summary>
        public void UpdateCurrentStepElapsedTime(TimeSpan delta)
        {
            CurrentStepElapsedTime += delta;
        }

        /// <summary>
        /// Overwrites phase id and type without a change check and leaves the step fields as they
        /// are.
        /// </summary>
        public void SetCurrentPhase(string phaseId, ProtocolPhaseType type)
        {
            _protocolPhaseId = phaseId;
            _protocolPhaseType = type;
        }

        /// <summary>
        /// The comparison runs before any field is assigned, because afterwards every field would
        /// equal its argument and the result would always be false. Value and incline use
        /// MathUtil.FloatEquals and the rest exact comparison; all seven step fields are written
        /// whether or not anything changed, and the phase is left alone.
        /// </summary>
        public bool SetCurrentStep(ProtocolStepType type, TimeSpan startTime, TimeSpan durationTime, TimeSpan elapsedTime, float value, int stepCount, float inclineValue = 0.0f)
        {
            var changed = false || _currentStepType != type 
                                || _currentStepStartTime != startTime 
                                || _currentStepDurationTime != durationTime 
                                || _currentStepElapsedTime != elapsedTime 
                                || _currentStepCount != stepCount 
                                || !MathUtil.FloatEquals(_currentStepValue, value)
                                || !MathUtil.FloatEquals(_currentStepInclineValue, inclineValue);

            _currentStepType = type;
            _currentStepStartTime = startTime;
            _currentStepDurationTime = durationTime;
            _currentStepElapsedTime = elapsedTime;
            _currentStepValue = value;
            _currentStepCount = stepCount;
            _currentStepInclineValue = inclineValue;

            return changed;
        }

        /// <summary>
        /// Resets all nine fields, phase included, to the values the parameterless constructor
        /// sets.
        /// </summary>
        public void Clear()
        {
            _protocolPhaseId = string.Empty;
            _protocolPhaseType = ProtocolPhaseType.None;

            _currentStepType = ProtocolStepType.Recovery;
            _currentStepStartTime = TimeSpan.Zero;
            _currentStepElapsedTime = TimeSpan.Zero;
            _currentStepDurationTime = TimeSpan.Zero;
            _currentStepValue = 0.0f;
            _currentStepCount = 0;
            _currentStepInclineValue = 0.0f;
        }

        /// <summary>
        /// Writes straight into target's private fields, so target keeps its identity while taking
        /// over all nine values; a null target throws NullReferenceException.
        /// </summary>
        public void CopyTo(ProtocolStateData target)
        {
            target._protocolPhaseId = _protocolPhaseId;
            target._protocolPhaseType = _protocolPhaseType;

            target._currentStepType = _currentStepType;
            target._currentStepStartTime = _currentStepStartTime;
            target._currentStepElapsedTime = _currentStepElapsedTime;
            target._currentStepDurationTime = _currentStepDurationTime;
            target._currentStepValue = _currentStepValue;
            target._currentStepCount = _currentStepCount;
            target._currentStepInclineValue = _currentStepInclineValue;
        }

        #region Equality
        /// <summary>
        /// Floats use MathUtil.FloatEquals, everything else exact comparison, with phase ids
        /// compared ordinally by string.Equals.
        /// </summary>
        public bool Equals(ProtocolStateData other)
        {
            if (other == null) return false;

            return string.Equals(_protocolPhaseId, other._protocolPhaseId) &&
                _protocolPhaseType == other._protocolPhaseType &&
                _currentStepType == other._currentStepType &&
                _currentStepStartTime == other._currentStepStartTime &&
                _currentStepElapsedTime == other._currentStepElapsedTime &&
                _currentStepDurationTime == other._currentStepDurationTime &&
                _currentStepCount == other._currentStepCount &&
                MathUtil.FloatEquals(_currentStepValue, other._currentStepValue) &&
                MathUtil.FloatEquals(_currentStepInclineValue, other._currentStepInclineValue);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (object.ReferenceEquals(this, obj)) return true;
            return Equals(obj as ProtocolStateData);
        }

        /// <summary>
        /// Hashes phase id, phase type and step type, all compared exactly by Equals, so equal
        /// objects hash alike; because the object is mutable, its hash changes whenever
        /// SetCurrentPhase, SetCurrentStep, Clear or CopyTo alters these.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(CurrentPhaseId, CurrentPhaseType, CurrentStepType);
        }
        #endregion Equality
    }
}
