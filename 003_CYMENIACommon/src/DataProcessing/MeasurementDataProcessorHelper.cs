/*
 * Runs one measurement series through the moving-average processor that
 * MeasurementDataProcessorFactory picks for its identifier and use case, then wraps the output as
 * new measurement data through the given factory. Each call builds a fresh processor, so averages
 * start from an empty buffer. When the factory returns null, the original points are handed on
 * unprocessed.
 */
namespace CYMENIA.Common.DataProcessing
{
  using System;
  using System.Collections.Generic;
  using System.Threading.Tasks;

  using CYMENIA.Common.Data;
  using CYMENIA.Common.Data.Units;

  public static class MeasurementDataProcessorHelper
  {
    public static async Task<IMeasurementData> ProcessAsync(
      IMeasurementFactory factory,
      IMeasurementData data,
      TimeSpanRange? timeRange,
      MeasurementDataProcessorFactory.UseCase useCase,
      IMeasurementDataProcessorSampleFactory sampleFactory = null)
    {
      IMeasurementDataProcessor processor = MeasurementDataProcessorFactory.Create(data.MeasurementIdentifier, useCase);

      if (processor != null)
      {
        List<MeasurementDataPoint> updatedPoints = new List<MeasurementDataPoint>();

        foreach (MeasurementDataPoint point in data)
        {
          if (timeRange.HasValue)
          {
            // Points outside the range are skipped before processing, so they never enter any
            // average.
            if (!timeRange.Value.Includes(point.Time)) continue;
          }

          IMeasurementSample sample = null;

          if (sampleFactory != null)
          {
            sample = sampleFactory.Create(data.MeasurementIdentifier, point, data.MeasurementUnit);
          }
          else
          {
            sample = MeasurementSample.Create(data.MeasurementIdentifier, point, data.MeasurementUnit);
          }

          foreach (IMeasurementSample processedSample in await processor.ProcessAsync(sample))
          {
            // Only outputs carrying the input's identifier are kept, and a processor can return
            // zero or several samples per input.
            if (processedSample.Identifier == data.MeasurementIdentifier)
            {
              updatedPoints.Add(processedSample.Data);
            }
          }
        }

        return factory.Create(data.MeasurementIdentifier, data.MeasurementUnit, updatedPoints, data.DeviceIdentifiers);
      }

      return factory.Create(data.MeasurementIdentifier, data.MeasurementUnit, data, data.DeviceIdentifiers);
    }
  }
}
