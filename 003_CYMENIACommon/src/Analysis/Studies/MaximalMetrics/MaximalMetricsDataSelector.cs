/*
 * Picks which maximal metrics a session shows. Edited values stored on the session come first,
 * then the step test's calculated values, then an empty container. The calculated values, or an
 * empty container, are also kept as OriginalCalculatedValues, so neither field is left null.
 */
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.MaximalMetrics;

namespace CYMENIA.Common.Analysis.Studies.MaximalMetrics
{
	public class MaximalMetricsDataSelector
	{
		public readonly MaximalMetricsContainer Values;
		public readonly MaximalMetricsContainer OriginalCalculatedValues;
		public readonly StepTestMetrics Metrics;

		public MaximalMetricsDataSelector(IMeasurementSession session, StepTestMetrics metrics)
		{
			Metrics = metrics;

			// Session metrics not marked as edited are ignored, even when the step test has no
			// calculated metrics.
			if (session.MaximalMetrics != null && session.MaximalMetrics.IsEdited)
			{
				// edited maximal metrics
				Values = session.MaximalMetrics;
			}
			else if (metrics.MaximalMetrics != null)
			{
				// calculated maximal metrics
				Values = metrics.MaximalMetrics;
			}

			if (Values == null)
			{
				// if all else fails, take empty.
				Values = MaximalMetricsFactory.CreateEmpty();
			}

			if (metrics.MaximalMetrics != null)
			{
				// calculated maximal metrics
				OriginalCalculatedValues = metrics.MaximalMetrics;
			}
			else
			{
				OriginalCalculatedValues = MaximalMetricsFactory.CreateEmpty();
			}
		}
	}
}
