/*
 * Adds a statistics item to an analysis package. It uses the smoothed data set when the package
 * has one and the raw set otherwise; with neither, it logs an error and adds nothing.
 */
using CYMENIA.Common.Data;
using CYMENIA.Common.Analysis.Studies.Smooth;
using CYMENIA.Common.Diagnostics;

namespace CYMENIA.Common.Analysis.Studies.MeasurementStatistics
{
	public static class MeasurementStatisticsStudy
	{
		public static void Create(AnalysisPackage package, IMeasurementSession session)
		{
			var rawDataSet = package.FindByType<RawMeasurementDataSet>();
			var smoothDataSet = package.FindByType<SmoothMeasurementDataSet>();
			var dataSet = smoothDataSet?.DataSet ?? rawDataSet?.DataSet;

			if (dataSet == null)
			{
				Log.Error("MeasurementStatisticsStudy: expected data missing");
				return;
			}

			var stats = new MeasurementStatisticMetrics(dataSet);
			package.Add(stats);
		}
	}
}
