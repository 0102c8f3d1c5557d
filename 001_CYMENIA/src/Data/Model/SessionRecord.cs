/*
 * Immutable summary of a stored session: id, name, start time, plan type and state, all fixed at
 * construction. IsSimular compares two records by content rather than identity.
 */
using System;
using CYMENIA.Common.Data.Protocols;

namespace CYMENIA.Data.Model
{
    public class SessionRecord
    {
        public SessionRecord(string identification, string name, DateTime startTime, ProtocolPlanType protocolType, SessionState state)
        {
            Identification = identification;
            Name = name;
            StartTime = startTime;
            PlanType = protocolType;
            State = state;
        }

        public string Identification { get; }
        public string Name { get; }
        public DateTime StartTime { get; }
        public ProtocolPlanType PlanType { get; }
        public SessionState State { get; }

        /// <summary>
        /// The same recording under another identity: equal start time and plan type.
        /// </summary>
        public bool IsSimular(SessionRecord other)
        {
            // Identification, Name and State are not compared; a null other gives false.
            return other != null && StartTime == other.StartTime && PlanType == other.PlanType;
        }
    }
}
