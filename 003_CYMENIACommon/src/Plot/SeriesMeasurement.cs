/*
 * Pairs a measurement identifier with its measurement unit.
 */
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Plot
{
    public struct SeriesMeasurement
    {
        public MeasurementIdentifier Id;
        public MeasurementUnit Units;
    }
}
