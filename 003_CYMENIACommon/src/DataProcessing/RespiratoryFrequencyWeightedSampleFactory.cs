/*
 * Builds processor samples that carry a weight taken from the respiratory frequency recorded at
 * the same moment, for the time-weighted average to read.
 */
namespace CYMENIA.Common.DataProcessing
{
  using System;
  using CYMENIA.Common.Data;
  using CYMENIA.Common.Util;

  public class RespiratoryFrequencyWeightedSampleFactory : IMeasurementDataProcessorSampleFactory
  {
    private readonly IMeasurementData _respiratoryData;
    private readonly TimeSpan TOLERENCE =TimeSpan.FromMilliseconds(50);

    public RespiratoryFrequencyWeightedSampleFactory(IMeasurementData respiratoryData)
    {
      _respiratoryData = respiratoryData;
    }

    public IMeasurementSample Create(MeasurementIdentifier id, MeasurementDataPoint data, CYMENIA.Common.Data.Units.MeasurementUnit? units)
    {
      MeasurementDataPoint frequencyDataPoint = _respiratoryData.FindAtTime(data.Time, TOLERENCE);

      // Falls back to an unweighted sample when the lookup within 50 ms yields
      // MeasurementDataPoint.Zero or a zero value, which also avoids dividing by zero.
      if (frequencyDataPoint != MeasurementDataPoint.Zero && !MathUtil.IsFloatZero(frequencyDataPoint.Value))
      {
        // A frequency of 20 gives a weight of 3, and 30 gives 2.
        double weight = 60f / (double)frequencyDataPoint.Value;

        return MeasurementSampleWithWeight.Create(id, data, weight, units);
      }

      return MeasurementSample.Create(id, data, units);
    }
  }
}
