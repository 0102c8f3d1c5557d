/*
 * Computes a weighted moving average over a sliding time window. A MeasurementSampleWithWeight
 * counts by its weight, and any other sample counts once. The buffer holds past samples newest
 * first and persists between calls until Reset. Each output keeps the input's time and carries the
 * average rounded to three decimals.
 */
namespace CYMENIA.Common.DataProcessing
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using CYMENIA.Common.Data;

  public class TimeWeightedMovingAverageDataProcessor : IMeasurementDataProcessor
  {
    private readonly LinkedList<IMeasurementSample> _buffer;
    public MeasurementIdentifier MeasurementIdentifier { get; }
    private readonly TimeSpan _timeWindow;

    public TimeWeightedMovingAverageDataProcessor(MeasurementIdentifier identifier)
      : this(identifier, TimeSpan.FromSeconds(60))
    { }

    public TimeWeightedMovingAverageDataProcessor(
      MeasurementIdentifier identifier,
      TimeSpan timeWindow)
    {
      MeasurementIdentifier = identifier;
      _timeWindow = timeWindow;
      _buffer = new LinkedList<IMeasurementSample>();
    }

    public async Task<IEnumerable<IMeasurementSample>> ProcessAsync(IEnumerable<IMeasurementSample> samples)
    {
      var result = new List<IMeasurementSample>();

      foreach (IMeasurementSample sample in samples)
      {
        InternalProcess(sample, result);
      }

      return await Task.FromResult(result);
    }

    public async Task<IEnumerable<IMeasurementSample>> ProcessAsync(IMeasurementSample sample)
    {
      var result = new List<IMeasurementSample>();

      InternalProcess(sample, result);

      return await Task.FromResult(result);
    }

    private void InternalProcess(IMeasurementSample sample, List<IMeasurementSample> result)
    {
      if (sample.Identifier.Equals(MeasurementIdentifier))
      {
        TimeSpan time = sample.Time;
        TimeSpan minimumTime = time - _timeWindow;

        // With a 60 s window, a sample of value 2 and weight 3 at 100 s, plus a buffered value 4
        // of weight 1 at 70 s, gives (6 + 4) / 4 = 2.5.
        double sum = 0;
        double weight = 0;

        if (sample is MeasurementSampleWithWeight weighted)
        {
          sum = sample.Value * weighted.Weight;
          weight = weighted.Weight;
        }
        else
        {
          sum = sample.Value;
          weight = 1;
        }

        // The scan stops at the first buffered sample older than the window, which is correct only
        // when samples arrive in ascending time.
        foreach (IMeasurementSample bufferSample in _buffer)
        {
          // we have no more samples that are within the required time window
          if (bufferSample.Time < minimumTime)
          {
            break;
          }

          double sampleWeight = 1;

          if (bufferSample is MeasurementSampleWithWeight sampleWithWeight)
          {
            sampleWeight = sampleWithWeight.Weight;
          }

          sum += (bufferSample.Value * sampleWeight);
          weight += sampleWeight;
        }

        // calculate moving average
        // ratio of sum over weight
        float value = (float)Math.Round((sum / weight), 3);

        // The new sample is added only after the average is taken, then entries older than its
        // window are pruned. The Count guard always keeps at least the newest one.
        _buffer.AddFirst(sample);

        while (_buffer.Count > 1 && _buffer.Last().Time < minimumTime)
        {
          _buffer.RemoveLast();
        }

        result.Add(MeasurementSample.Create(MeasurementIdentifier, time, value));
      }
    }

    public void Reset()
    {
      _buffer.Clear();
    }
  }
}
