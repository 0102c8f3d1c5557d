using System;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Analysis.Studies.Calories
{
	/// <summary>
	/// Converts VO2 and VCO2 to calories burned.
	/// </summary>
	public static class CaloriesConverter
	{
		/// <summary>
		/// Calculates calories burned during time from VO2 and VCO2.
		/// Original formula uses total duration of time, so to have all the data
		/// you need to run this for each VO2 value and VCO2 value and add all of
		/// the values together to have total of calories burned. Alternatively,
		/// have VO2 and VCO2 averaged and total of time, and then run this.
		/// </summary>
		/// <returns>The number of calories.</returns>
		/// <param name="vo2">VO2 value in milliliters per minute.</param>
		/// <param name="vco2">VCO2 value in milliliters per minute.</param>
		public static double Vo2ToCalories(double vo2, double vco2)
		{
			// A missing, zero or negative VCO2 is replaced by VO2.
			if (double.IsNaN(vco2) || MathUtil.IsDoubleZero(vco2) || vco2 < 0)
			{
				vco2 = vo2; // VCO2 might not be in use without VO2
			}
			// For example, VO2 1000 and VCO2 800 give (3940 + 880) / 1000 * 60 = 289.2.
			double calories = ((vo2 * 3.94) + (vco2 * 1.1)) / 1000.0 * 1440.0 / 24.0;
			return Math.Max(0, calories);
		}
	}
}
