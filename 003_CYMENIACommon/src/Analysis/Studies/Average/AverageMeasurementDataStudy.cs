using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;

namespace CYMENIA.Common.Analysis.Studies.Average
{
	/// <summary>
	/// Averages measurement series over fixed time intervals.
	/// </summary>
	public static class AverageMeasurementDataStudy
	{
		public static readonly TimeSpan DEFAULT_AVERAGE_INTERVAL = TimeSpan.FromSeconds(15);

		/// <summary>
		/// Each interval [n * interval, (n + 1) * interval) with points gives one point at its
		/// start, holding the mean of the interval's values. Empty series are dropped.
		/// </summary>
		public static AveragedMeasurementDataSet Create(IMeasurementFactory factory, TimeSpan interval, IEnumerable<IMeasurementData> measurements)
		{
			if (interval <= TimeSpan.Zero) interval = TimeSpan.FromSeconds(1);
			var dataSet = new MeasurementDataSet();
			foreach (var data in measurements ?? Enumerable.Empty<IMeasurementData>())
			{
				if (data == null || data.IsEmpty) continue;
				var points = data
					.GroupBy(x => x.Time.Ticks / interval.Ticks)
					.OrderBy(x => x.Key)
					.Select(x => factory.CreateDataPoint(TimeSpan.FromTicks(x.Key * interval.Ticks), x.Average(p => p.Value), x.Any(p => p.IsReal)))
					.ToList();
				dataSet.Add(factory.Create(data.MeasurementIdentifier, data.MeasurementUnit, points, data.DeviceIdentifiers));
			}
			return new AveragedMeasurementDataSet(dataSet, interval);
		}
	}

	public class AverageMeasurementDataStudyBuilder
	{
		private IMeasurementFactory _factory = new DefaultMeasurementFactory();
		private TimeSpan _interval = AverageMeasurementDataStudy.DEFAULT_AVERAGE_INTERVAL;
		private IEnumerable<IMeasurementData> _measurements;

		public static AverageMeasurementDataStudyBuilder Builder() => new AverageMeasurementDataStudyBuilder();

		public AverageMeasurementDataStudyBuilder Factory(IMeasurementFactory factory) { _factory = factory; return this; }

		public AverageMeasurementDataStudyBuilder AverageInterval(TimeSpan interval) { _interval = interval; return this; }

		public AverageMeasurementDataStudyBuilder Measurements(IEnumerable<IMeasurementData> measurements) { _measurements = measurements; return this; }

		public AveragedMeasurementDataSet Create() => AverageMeasurementDataStudy.Create(_factory, _interval, _measurements);
	}

	public static class AverageMeasurementDataHelper
	{
		/// <summary>
		/// The mean of the values from start to end (both included); false, with NaN, when the
		/// series has none there.
		/// </summary>
		public static bool CalculateAverageMeasurementInTimeRange(IMeasurementData data, TimeSpan start, TimeSpan end, out double average)
		{
			average = double.NaN;
			if (data == null) return false;
			var values = data.Where(x => x.Time >= start && x.Time <= end).Select(x => (double)x.Value).ToList();
			if (values.Count == 0) return false;
			average = values.Average();
			return true;
		}
	}
}
