/*
 * Builds a statistic for every measurement series in a data set and stores them by identifier in
 * the Data set, under a fixed analysis item name.
 */
using CYMENIA.Common.Data;

namespace CYMENIA.Common.Analysis.Studies.MeasurementStatistics
{
	public class MeasurementStatisticMetrics : IAnalysisItem
	{
		public MeasurementStatisticSet Data { get; } = new MeasurementStatisticSet();

		public MeasurementStatisticMetrics(MeasurementDataSet data)
		{
			// process all data
			foreach (var measData in data)
			{
				// Data already exists here through its initializer; a later series with the same
				// identifier replaces an earlier one.
				Data.Add(measData.MeasurementIdentifier, MeasurementStatisticHelper.Calculate(measData));
			}
		}

		public string Name
		{
			get { return "MeasurementStatisticMetrics"; }
		}

		private bool TryAddMeasurement(MeasurementDataSet data, MeasurementIdentifier id)
		{
			var pData = data.FindMeasurementsData(id);
			if (pData == null)
			{
				return false;
			}

			var stats = MeasurementStatisticHelper.Calculate(pData);
			Data.Add(id, stats);
			return true;
		}
	}
}
