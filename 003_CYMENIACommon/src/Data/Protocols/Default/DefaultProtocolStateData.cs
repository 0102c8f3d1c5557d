using System;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Data.Protocols.Default
{
    /// <summary>
    /// Implementation of IProtocolStateData which is compatible with the default test protocol
    /// </summary>
    public class DefaultProtocolStateData : IEquatable<DefaultProtocolStateData>, IProtocolStateData
    {
        private string _protocolPhaseId;
        private ProtocolPhaseType _protocolPhaseType;

        private ProtocolStepType _currentStepType;
        private TimeSpan _currentStepStartTime;
        private TimeSpan _currentStepElapsedTime;
        private TimeSpan _currentStepDurationTime;
        private float _currentStepValue;
        private int _currentStepCount;
        private float _currentStepInclineValue;

        /// <summary>
        /// Starts with no phase and no step. Both string IDs are empty, so HasCurrentPhase is
        /// false.
        /// </summary>
        public DefaultProtocolStateData()
        : this(
            protocolPhaseId: string.Empty,
            protocolPhaseType: ProtocolPhaseType.None,
            currentStepType: ProtocolStepType.None,
            currentStepStartTime: TimeSpan.Zero,
            currentStepElapsedTime: TimeSpan.Zero,
            currentStepDurationTime: TimeSpan.Zero,
            currentStepValue: 0,
            currentStepCount: 0,
            currentStepInclineValue: 0)
        {
        }

        /// <summary>
        /// Copies every field from another instance. Passing null throws, because value is
        /// dereferenced straight away.
        /// </summary>
        public DefaultProtocolStateData(DefaultProtocolStateData value)
        : this(
            protocolPhaseId: value.CurrentPhaseId,
            protocolPhaseType: value.CurrentPhaseType,
            currentStepType: value.CurrentStepType,
            currentStepStartTime: value.CurrentStepStartTime,
            currentStepElapsedTime: value.CurrentStepElapsedTime,
            currentStepDurationTime: value.CurrentStepDurationTime,
            currentStepValue: value.CurrentStepValue,
            currentStepCount: value.CurrentStepCount,
            currentStepInclineValue: value.CurrentStepInclineValue)
        {
        }

        public DefaultProtocolStateData(
            string protocolPhaseId,
            ProtocolPhaseType protocolPhaseType,
            ProtocolStepType currentStepType,
            TimeSpan currentStepStartTime,
            TimeSpan currentStepElapsedTime,
            TimeSpan currentStepDurationTime,
            float currentStepValue,
            int currentStepCount,
            float currentStepInclineValue
        )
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

        public string CurrentPhaseId => _protocolPhaseId;
        public ProtocolPhaseType CurrentPhaseType => _protocolPhaseType;

        /// <summary>
        /// A null or empty phase ID both count as having no phase. A phase type set without an ID
        /// still reads as no phase.
        /// </summary>
        public bool HasCurrentPhase
        {
            get
            {
                return !string.IsNullOrEmpty(_protocolPhaseId);
            }
        }

        /// <summary>
        /// Current state running state of the test
        /// </summary>
        public ProtocolStepType CurrentStepType => _currentStepType;

        /// <summary>
        /// Time that current step started
        /// </summary>
        public TimeSpan CurrentStepStartTime => _currentStepStartTime;

        /// <summary>
        /// Total elapsed time for the current step
        /// </summary>
        public TimeSpan CurrentStepElapsedTime
        {
            get
            {
                return _currentStepElapsedTime;
            }
            private set
            {
                _currentStepElapsedTime = value;
            }
        }

        /// <summary>
        /// The duration of the current step
        /// </summary>
        public TimeSpan CurrentStepDurationTime => _currentStepDurationTime;

        /// <summary>
        /// Speed or Power value that should be applied while this protocol step is active
        /// </summary>
        public float CurrentStepValue => _currentStepValue;

        /// <summary>
        /// Current count of steps (as defined by the protocol) that have been completed
        /// </summary>
        public int CurrentStepCount => _currentStepCount;

        /// <summary>
        /// Incline value that should be applied while this protocol step is active
        /// </summary>
        public float CurrentStepInclineValue => _currentStepInclineValue;


        /// <summary>
        /// Rounds up to the next whole second. For example, a 60 s step with 59.2 s elapsed gives 1
        /// s, and at 59.0 s elapsed it also gives 1 s. When elapsed time runs past the duration,
        /// the result is zero or negative.
        /// </summary>
        public TimeSpan CurrentStepRemainingTime
        {
            get
            {
                // Gets the remaining time, rounded up to the whole second
                // Rounding down would cause the last second to show as 0 while it's actually in progress

                return TimeSpan.FromSeconds(
                    Math.Ceiling(this.CurrentStepDurationTime.TotalSeconds - this.CurrentStepElapsedTime.TotalSeconds)
                 );
            }
        }

        /// <summary>
        /// The TimeSpan and int fields are compared exactly. The two floats use
        /// MathUtil.FloatEquals, so tiny differences in float values do not break equality.
        /// </summary>
        public bool Equals(DefaultProtocolStateData other)
        {
            if (other == null)
            {
                return false;
            }

            return string.Equals(_protocolPhaseId, other._protocolPhaseId)
                && _protocolPhaseType == other._protocolPhaseType
                && _currentStepType == other._currentStepType
                && _currentStepStartTime == other._currentStepStartTime
                && _currentStepElapsedTime == other._currentStepElapsedTime
                && _currentStepDurationTime == other._currentStepDurationTime
                && _currentStepCount == other._currentStepCount
                && MathUtil.FloatEquals(_currentStepValue, other._currentStepValue)
                && MathUtil.FloatEquals(_currentStepInclineValue, other._currentStepInclineValue);
        }

        /// <summary>
        /// Anything other than a DefaultProtocolStateData becomes null from the 'as' cast, and the
        /// typed Equals then returns false.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (object.ReferenceEquals(this, obj))
            {
                return true;
            }

            return Equals(obj as DefaultProtocolStateData);
        }

        /// <summary>
        /// Only the phase ID, phase type and step type are hashed. All of them are also compared in
        /// Equals, so equal instances still get equal hashes. Instances in the same step type with
        /// different times share a hash bucket.
        /// </summary>
        public override int GetHashCode()
        {
            return HashCode.Combine(this.CurrentPhaseId, this.CurrentPhaseType, this.CurrentStepType);
        }
    }
}
