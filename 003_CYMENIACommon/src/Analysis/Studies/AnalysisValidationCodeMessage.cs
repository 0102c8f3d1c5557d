/*
 * Turns analysis validation codes into translated warning text. GetMessage holds the single
 * code-to-translation mapping, and both ToMessage extensions go through it: one returns a string
 * for a single code, the other a list for a sequence of codes.
 */
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Translation;

namespace CYMENIA.Common.Analysis.Studies
{
    public static class AnalysisValidationCodeMessage
    {
        public static string ToMessage(this AnalysisValidationCode value)
        {
            // The TranslatedText from GetMessage is converted with an explicit cast to string, so
            // the text produced depends on that conversion as defined on TranslatedText.
            return (string)GetMessage(value);
        }

        public static List<TranslatedText> ToMessage(this IEnumerable<AnalysisValidationCode> value)
        {
            // Produces one entry per input code in input order, keeping duplicates. An empty
            // sequence gives an empty list, and the query runs once, when ToList is called.
            return value.Select(x => GetMessage(x)).ToList();
        }

        public static TranslatedText GetMessage(AnalysisValidationCode code)
        {
            // Each recognised code maps to the Report_TrainingZone_Warning translation entry of
            // the same name.
            switch (code)
            {
                case AnalysisValidationCode.VT1Zero:
                    return new TranslatedText(TranslationID.Report_TrainingZone_Warning_VT1Zero);
                case AnalysisValidationCode.VT2Zero:
                    return new TranslatedText(TranslationID.Report_TrainingZone_Warning_VT2Zero);
                case AnalysisValidationCode.VT2LessThanVT1:
                    return new TranslatedText(TranslationID.Report_TrainingZone_Warning_VT2LessThanVT1);
                case AnalysisValidationCode.VT2DeltaVT1:
                    return new TranslatedText(TranslationID.Report_TrainingZone_Warning_VT2DeltaVT1);
                case AnalysisValidationCode.VT2TimeLessThenVT1Time:
                    return new TranslatedText(TranslationID.Report_TrainingZone_Warning_VT2TimeLessThenVT1Time);
                case AnalysisValidationCode.TrainingZoneHeartRateOutOfRange:
                    return new TranslatedText(TranslationID.Report_TrainingZone_Warning_TrainingZoneHeartRateOutOfRange);
                case AnalysisValidationCode.TrainingZonePowerIntensityOutOfRange:
                    return new TranslatedText(TranslationID.Report_TrainingZone_Warning_TrainingZonePowerIntensityOutOfRange);
                case AnalysisValidationCode.TrainingZoneSpeedIntensityOutOfRange:
                    return new TranslatedText(TranslationID.Report_TrainingZone_Warning_TrainingZoneSpeedIntensityOutOfRange);
                case AnalysisValidationCode.TrainingZoneHeartRateIncreasingSequentially:
                    return new TranslatedText(TranslationID.Report_TrainingZone_Warning_TrainingZoneHeartRateIncreasingSequentially);
                case AnalysisValidationCode.StepTestRecommendedStepCount:
                    return new TranslatedText(TranslationID.Report_TrainingZone_Warning_StepTestRecommendedStepCount);
                // Codes without a case yield a TranslatedText for TranslationID.None instead of
                // throwing.
                default:
                    return new TranslatedText(TranslationID.None);
            }
        }
    }
}
