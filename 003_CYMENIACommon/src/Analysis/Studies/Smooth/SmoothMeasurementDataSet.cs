using CYMENIA.Common.Data;

namespace CYMENIA.Common.Analysis.Studies.Smooth
{
    /// <summary>
    /// This is an analysis item that carries a measurement set as given, with no copy or
    /// validation. Name is a fixed identifier for the item kind.
    /// </summary>
    public class SmoothMeasurementDataSet : IAnalysisItem
    {
        public MeasurementDataSet DataSet { get; }

        public string Name => "SmoothMeasurementDataSet";

        public SmoothMeasurementDataSet(MeasurementDataSet data)
        {
            DataSet = data;
        }
    }
}
