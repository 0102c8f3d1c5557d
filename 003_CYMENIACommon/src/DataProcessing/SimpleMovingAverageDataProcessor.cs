/*
 * Smooths one measurement stream by averaging each new value with the values before it, up to a
 * fixed count. The buffer persists across ProcessAsync calls until Reset, so one instance should
 * serve one stream in order. Samples for any other identifier are dropped from the output.
 */
namespace CYMENIA.Common.DataProcessing
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Threading.Tasks;
  using CYMENIA.Common.Data;

  public class SimpleMovingAverageDataProcessor : IMeasurementDataProcessor
  {
    private readonly LinkedList<double> _buffer;

    public MeasurementIdentifier MeasurementIdentifier { get; }
    private readonly int _period;

    public SimpleMovingAverageDataProcessor(MeasurementIdentifier identifier, int period = 15)
    {
      this.MeasurementIdentifier = identifier;
      this._period = period;
      this._buffer = new LinkedList<double>();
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
        var time = sample.Data.Time;

        this._buffer.AddFirst(sample.Data.Value);

        // Newest values sit at the front, so trimming the tail keeps the latest _period values.
        // With period 3, the inputs 1, 2, 3, 4 give 1, 1.5, 2 and 3.
        while (this._buffer.Count > this._period)
        {
          this._buffer.RemoveLast();
        }

        var value = (float)this._buffer.Average();

        result.Add(MeasurementSample.Create(MeasurementIdentifier, time, value));
      }
    }

    public void Reset()
    {
      _buffer.Clear();
    }
  }
}
