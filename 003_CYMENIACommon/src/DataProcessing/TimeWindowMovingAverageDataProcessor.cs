/*
 * Averages each incoming value with recent buffered points of the same identifier, limited both by
 * a time window and by a maximum number of earlier points. The buffer keeps points newest first
 * and carries over between calls until Reset, so one instance follows one stream in time order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Data;

namespace CYMENIA.Common.DataProcessing
{
  public class TimeWindowMovingAverageDataProcessor : IMeasurementDataProcessor
  {
    private readonly LinkedList<MeasurementDataPoint> _buffer;
    public MeasurementIdentifier MeasurementIdentifier { get; }
    private readonly TimeSpan _timeWindow;
    private readonly int _sampleWindow;

    public TimeWindowMovingAverageDataProcessor(
      MeasurementIdentifier identifier,
      TimeSpan timeWindow,
      int sampleWindow = 4)
    {
      this.MeasurementIdentifier = identifier;
      this._timeWindow = timeWindow;
      this._sampleWindow = sampleWindow;
      this._buffer = new LinkedList<MeasurementDataPoint>();
    }

    public async Task<IEnumerable<IMeasurementSample>> ProcessAsync(IEnumerable<IMeasurementSample> samples)
    {
      var result = new List<IMeasurementSample>();

      foreach (IMeasurementSample sample in samples)
      {
        this.InternalProcess(sample, result);
      }

      return await Task.FromResult(result);
    }

    public async Task<IEnumerable<IMeasurementSample>> ProcessAsync(IMeasurementSample sample)
    {
      var result = new List<IMeasurementSample>();

      this.InternalProcess(sample, result);

      return await Task.FromResult(result);
    }

    private void InternalProcess(IMeasurementSample sample, List<IMeasurementSample> result)
    {
      if (sample.Identifier.Equals(MeasurementIdentifier))
      {
        TimeSpan time = sample.Data.Time;
        TimeSpan minimumTime = time - this._timeWindow;

        // With a 10 s window and sampleWindow 2, values 2, 4, 6 and 9 at 0, 4, 8 and 20 s give 2,
        // 3, 4 and 9. The last value finds every buffered point too old.
        double sum = sample.Data.Value;
        var count = 1;

        // At most _sampleWindow buffered points join the current value, so a window of 4 averages
        // up to five values.
        foreach (MeasurementDataPoint bufferSample in this._buffer)
        {
          // we have no more samples that are within the required time window
          if (bufferSample.Time < minimumTime)
          {
            break;
          }

          // we have hit the sample window ignore the remaining samples within the window
          if (count > this._sampleWindow)
          {
            break;
          }

          ++count;

          sum += bufferSample.Value;
        }

        // calculate moving average
        float value = (float)(sum / count);

        this._buffer.AddFirst(sample.Data);

        // Pruning is by time only, so the buffer can hold more than _sampleWindow points; the
        // Count guard keeps the newest one.
        while (this._buffer.Count > 1 && this._buffer.Last().Time < minimumTime)
        {
          this._buffer.RemoveLast();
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
