/*
 * Adds ventilatory threshold metrics to an analysis package, but only for step-test sessions. The
 * package-level Create requires raw measurement data and actual protocol data, logs an error and
 * adds nothing when either is missing, and leaves non-step-test sessions untouched without
 * logging. The second Create builds the athlete record from the session and constructs
 * VentilatoryThresholdMetrics.
 */
using CYMENIA.Common.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Analysis.Studies.Protocol;

namespace CYMENIA.Common.Analysis.Studies.VentilatoryThreshold
{
    public static class VentilatoryThresholdStudy
    {
        public static void Create(AnalysisPackage package, IMeasurementSession session)
        {
            var rawData = package.FindByType<RawMeasurementDataSet>();
            if (rawData == null)
            {
                Log.Error($"{nameof(VentilatoryThresholdStudy)}: expected data missing");
                return;
            }

            // A session with no protocol plan also ends here, because the null-conditional result
            // never equals StepTest.
            if (session.ProtocolPlan?.Type != ProtocolPlanType.StepTest)
            {
                return;
            }

            var protocolData = package.FindByType<ProtocolActualData>();
            if (protocolData == null)
            {
                Log.Error($"{nameof(VentilatoryThresholdStudy)}: expected protocol data missing");
                return;
            }

            package.Add(Create(session, package.Factory, rawData, protocolData));
        }

        /// <summary>
        /// Only the measurement data set inside rawData is passed on; all threshold work happens
        /// inside the VentilatoryThresholdMetrics constructor.
        /// </summary>
        public static VentilatoryThresholdMetrics Create(IMeasurementSession session, IMeasurementFactory factory, RawMeasurementDataSet rawData, ProtocolActualData protocolData)
        {
            var athleteData = CreateAthleteData(session);
            return new VentilatoryThresholdMetrics(athleteData, session, rawData.DataSet, protocolData);
        }

        private static StepTestAthlete CreateAthleteData(IMeasurementSession session)
        {
            // The height cast drops any fraction, so 180.7 becomes 180.
            return new StepTestAthlete(
                session.AthleteName,
                session.AthleteBirthDate,
                session.AthleteSex,
                (int)session.AthleteHeight,
                session.AthleteHeightUnit,
                session.AthleteWeight,
                session.AthleteWeightUnit);
        }
    }
}
