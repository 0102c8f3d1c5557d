/*
 * Processes measurement samples asynchronously, one or many per call. Each call returns a sequence
 * of output samples, not necessarily one per input. Reset restarts the processor.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.Common.Data;

namespace CYMENIA.Common.DataProcessing {
    public interface IMeasurementDataProcessor {
        Task<IEnumerable<IMeasurementSample>> ProcessAsync(IMeasurementSample sample);

        Task<IEnumerable<IMeasurementSample>> ProcessAsync(IEnumerable<IMeasurementSample> samples);

        void Reset();
    }
}
