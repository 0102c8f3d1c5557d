/*
 * Returns the advisory codes for step-test results: fewer than 8 testing-phase steps adds the
 * recommended-step-count code, and null metrics give an empty list.
 */
namespace CYMENIA.Common.Analysis.Studies.StepTest
{
    using System.Collections.Generic;

    public static class StepTestValidator
    {
        public static IEnumerable<AnalysisValidationCode> Validate(StepTestMetrics metrics)
        {
            var validationCodes = new List<AnalysisValidationCode>();

            if (metrics != null)
            {
                var stepCount = metrics.ProtocolData.FindTestingPhaseSteps().Count;
                if (stepCount < 8)
                {
                    validationCodes.Add(AnalysisValidationCode.StepTestRecommendedStepCount);
                }
            }
  
            return validationCodes;
        }
    }
}
