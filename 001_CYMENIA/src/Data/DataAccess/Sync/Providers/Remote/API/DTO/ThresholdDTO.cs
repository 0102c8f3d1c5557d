/*
 * Plain data object for one threshold point: time in seconds, an x index, and heart rate, VO2,
 * VCO2, intensity and calorie values.
 */
namespace CYMENIA.Data.DataAccess.Sync.Providers.Remote.API.DTO
{
	public class ThresholdDTO
	{
		public double TimeInSeconds { get; set; }
		public int XIndex { get; set; }
		public double HeartRateValue { get; set; }
		public double VO2Value { get; set; }
		public double VCO2Value { get; set; }
		public double IntensityValue { get; set; }
		public double CalorieValue { get; set; }
	}
}
