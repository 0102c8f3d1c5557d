/*
 * Builds a smoothed copy of a package's raw measurement data. Create takes the package's
 * RawMeasurementDataSet, skips empty measurements, passes each of the others through Process, and
 * adds the results to the package as a SmoothMeasurementDataSet. Process chooses a plot-data
 * processor by measurement identifier and feeds it every point as a sample. It then rebuilds the
 * measurement through the factory; when there is no processor, the original points are used
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using CYMENIA.Common.DataProcessing;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Data;
namespace CYMENIA.Common.Analysis.Studies.Smooth
{
    public static class SmoothMeasurementDataStudy
    {
        public static void Create(AnalysisPackage package, IMeasurementSession session)
        {
            RawMeasurementDataSet rawDataSet = package.FindByType<RawMeasurementDataSet>();
            if (rawDataSet == null)
            {
                Log.Error($"expected RawMeasurementDataSet missing");
                // With no raw data set present, nothing is added to the package.
                return;
            }
            MeasurementDataSet smoothedDataSet = new MeasurementDataSet();
            foreach (IMeasurementData data in rawDataSet.DataSet)
            {
                if (data.IsEmpty)
                    continue;
                // Reading .Result blocks until Process finishes, so Create runs synchronously and
                // adds one output for each non-empty input.
                smoothedDataSet.Add(Process(package.Factory, data).Result);
            }
            package.Add(new SmoothMeasurementDataSet(smoothedDataSet));
        }
        public static async Task<IMeasurementData> Process(IMeasurementFactory factory, IMeasurementData data)
        {
            IMeasurementDataProcessor processor = MeasurementDataProcessorFactory.Create(data.MeasurementIdentifier, MeasurementDataProcessorFactory.UseCase.PlotData);
            if (processor != null)
            {
                List<MeasurementDataPoint> smoothedPoints = new List<MeasurementDataPoint>();
                foreach (MeasurementDataPoint point in data)
                {
                    foreach (IMeasurementSample smoothedSample in await processor.ProcessAsync(MeasurementSample.Create(data.MeasurementIdentifier, point, data.MeasurementUnit)))
                    {
                        // Only samples with the input's own identifier are kept, so the rebuilt
                        // measurement holds no samples of other kinds.
                        if (smoothedSample.Identifier != data.MeasurementIdentifier)
                            continue;
                        smoothedPoints.Add(smoothedSample.Data);
                    }
                }
                return factory.Create(data.MeasurementIdentifier, data.MeasurementUnit, smoothedPoints, data.DeviceIdentifiers);
            }
            else
            {
                return factory.Create(data.MeasurementIdentifier, data.MeasurementUnit, data, data.DeviceIdentifiers);
            }
        }
    }
}
