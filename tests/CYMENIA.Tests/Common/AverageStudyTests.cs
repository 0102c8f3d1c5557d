/*
 * Builds a heart-rate series with a point every 5 s, valued 100 plus its second. It then checks
 * both the interval-averaging study and the time-range average helper.
 */
using System;
using System.Linq;
using CYMENIA.Common.Analysis.Studies.Average;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using Xunit;

namespace CYMENIA.Tests.Common
{
    public class AverageStudyTests
    {
        [Fact]
        public void SeriesAreAveragedPerIntervalAndStepWindowsAverageTheirPoints()
        {
            var factory = new DefaultMeasurementFactory();
            var hr = factory.Create(new MeasurementIdentifier(MeasurementChannel.Default, MeasurementType.HeartRate), MeasurementUnit.BeatsPerMinute,
                new[] { 0, 5, 10, 15, 20 }.Select(s => factory.CreateDataPoint(TimeSpan.FromSeconds(s), 100 + s, true)));

            // With 10 s intervals the points fall into bins starting at 0, 10 and 20 s. These give
            // (100+105)/2 = 102.5, (110+115)/2 = 112.5 and 120 alone.
            var averaged = AverageMeasurementDataStudyBuilder.Builder().Factory(factory).AverageInterval(TimeSpan.FromSeconds(10)).Measurements(new[] { hr }).Create();

            var points = averaged.DataSet.Single().ToList();
            Assert.Equal(new[] { 0.0, 10.0, 20.0 }, points.Select(p => p.Time.TotalSeconds));
            Assert.Equal(new[] { 102.5f, 112.5f, 120f }, points.Select(p => p.Value));

            // The mean is 110 whether the ends at 5 and 15 s count (105, 110, 115) or not (110
            // alone). The empty 30–40 s window returns false.
            Assert.True(AverageMeasurementDataHelper.CalculateAverageMeasurementInTimeRange(hr, TimeSpan.FromSeconds(5), TimeSpan.FromSeconds(15), out var avg));
            Assert.Equal(110, avg);
            Assert.False(AverageMeasurementDataHelper.CalculateAverageMeasurementInTimeRange(hr, TimeSpan.FromSeconds(30), TimeSpan.FromSeconds(40), out _));
        }
    }
}
