/*
 * Analysis item wrapping a measurement data set so it can be carried in an AnalysisPackage; its
 * Name is a fixed string.
 */
using CYMENIA.Common.Data;

namespace CYMENIA.Common.Analysis.Studies
{
    /// <summary>
    /// Stores a collection of raw measurement values
    /// </summary>
    public class RawMeasurementDataSet : IAnalysisItem
    {
        public RawMeasurementDataSet(MeasurementDataSet data)
        {
            this.DataSet = data;
        }

        public MeasurementDataSet DataSet { get; }

        public string Name
        {
            get
            {
                return "RawMeasurementDataSet";
            }
        }
    }
}
