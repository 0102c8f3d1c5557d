/*
 * Pairs a measurement data set with a time interval as an analysis item whose name is a fixed
 * string; both values are stored as given.
 */
using System;
using CYMENIA.Common.Data;

namespace CYMENIA.Common.Analysis.Studies.Average
{
	public class AveragedMeasurementDataSet : IAnalysisItem
	{
		public AveragedMeasurementDataSet(MeasurementDataSet data, TimeSpan interval)
		{
			Interval = interval;
			DataSet = data;
		}

		public TimeSpan Interval { get; }

		public MeasurementDataSet DataSet { get; }

		public string Name
		{
			get { return "AveragedMeasurementDataSet"; }
		}
	}
}
