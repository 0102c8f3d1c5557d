/*
 * Checks that an analysis package holds raw measurements, a step-test protocol plan, actual
 * protocol data and ventilatory threshold metrics. Only then does it build StepTestMetrics and add
 * the result to the package. Each missing prerequisite logs its own error and returns, leaving the
 * package unchanged.
 */
namespace CYMENIA.Common.Analysis.Studies.StepTest
{
    using CYMENIA.Common.Analysis.Studies.Protocol;
    using CYMENIA.Common.Analysis.Studies.VentilatoryThreshold;
    using CYMENIA.Common.Data;
    using CYMENIA.Common.Data.Protocols;
    using CYMENIA.Common.Diagnostics;

    public static class StepTestStudy
    {
        public static void Create(AnalysisPackage package, IMeasurementSession session)
        {
            var rawData = package.FindByType<RawMeasurementDataSet>();
            if (rawData == null)
            {
                Log.Error("StepTestStudy: expected data missing");
                return;
            }

            // The plan comes from the session, not from the package, and must be of the step-test
            // type.
            if (session.ProtocolPlan == null || session.ProtocolPlan.Type != ProtocolPlanType.StepTest)
            {
                Log.Error("StepTestStudy: expected protocol plan missing");
                return;
            }

            var protocolData = package.FindByType<ProtocolActualData>();
            if (protocolData == null)
            {
                Log.Error("StepTestStudy: expected protocol data missing");
                return;
            }

            var ventilatoryMetrics = package.FindByType<VentilatoryThresholdMetrics>();
            if (ventilatoryMetrics == null)
            {
                Log.Error("StepTestStudy: expected ventilatory metrics data missing");
                return;
            }

            package.Add(Create(session, package.Factory, rawData, protocolData, ventilatoryMetrics));
        }

        public static StepTestMetrics Create(IMeasurementSession session, IMeasurementFactory factory, RawMeasurementDataSet rawData, ProtocolActualData protocolData, VentilatoryThresholdMetrics ventilatoryMetrics)
        {
            // Skips the prerequisite checks, so callers must supply non-null inputs themselves.
            return new StepTestMetrics(factory, session, rawData.DataSet, CreateAthleteData(session), protocolData, ventilatoryMetrics);
        }

        private static StepTestAthlete CreateAthleteData(IMeasurementSession session)
        {
            // The cast to int drops any fractional part of the height, so 178.6 becomes 178.
            return new StepTestAthlete(session.AthleteName, session.AthleteBirthDate, session.AthleteSex, (int)session.AthleteHeight, session.AthleteHeightUnit, session.AthleteWeight, session.AthleteWeightUnit);
        }
    }
}
