using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Common.Analysis.Studies.Rmr
{
    public static class RmrStudy
    {
        /// <summary>
        /// Adds RmrMetrics when raw data is in the package and the plan is a resting test; otherwise
        /// it logs and adds nothing. Protocol data is used when present. A package that already holds
        /// RmrMetrics for the session is left as it is, so a second run adds no duplicate.
        /// </summary>
        public static void Create(AnalysisPackage package, IMeasurementSession session)
        {
            var existing = package.FindByType<RmrMetrics>(null);
            if (existing != null && existing.Session == session)
            {
                return;
            }

            var rawData = package.FindByType<RawMeasurementDataSet>(null);
            if (rawData == null)
            {
                Log.Error($"{nameof(RmrStudy)}: expected data missing");
                return;
            }

            if (!session.CheckProtcolPlanType(ProtocolPlanType.RestingTest))
            {
                Log.Error($"{nameof(RmrStudy)}: expected protocol plan missing");
                return;
            }

            var protocolData = package.FindByType<ProtocolActualData>(null);
            package.Add(Create(session, rawData, protocolData));
        }

        /// <summary>
        /// Raw data must hold the gases in their recorded units (mL/min); protocol data may be null.
        /// </summary>
        public static RmrMetrics Create(IMeasurementSession session, RawMeasurementDataSet rawData, ProtocolActualData protocolData)
        {
            return new RmrMetrics(session, rawData.DataSet, CreateAthleteData(session), protocolData);
        }

        private static RmrAthlete CreateAthleteData(IMeasurementSession session)
        {
            // The cast to int drops any fractional part of the height.
            return new RmrAthlete(session.AthleteName, session.AthleteBirthDate, session.AthleteSex, (int)session.AthleteHeight, session.AthleteHeightUnit, session.AthleteWeight, session.AthleteWeightUnit);
        }
    }
}
