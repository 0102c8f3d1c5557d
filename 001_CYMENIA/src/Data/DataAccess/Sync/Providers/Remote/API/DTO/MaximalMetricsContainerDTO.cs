/*
 * Carries one set of maximal metrics between app and cloud: time, the Hr, VO2, Ve, Tv and Rf
 * values, intensity with its unit, and an edited flag.
 */
namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
    public class MaximalMetricsContainerDTO
    {
        public bool IsEdited { get; set; }
        public double TimeInSeconds { get; set; }
        public double HrValue { get; set; }
        public double VO2Value { get; set; }
        public double IntensityValue { get; set; }
        public string IntensityUnit { get; set; }
        public double VeValue { get; set; }
        public double TvValue { get; set; }
        public double RfValue { get; set; }
    }
}
