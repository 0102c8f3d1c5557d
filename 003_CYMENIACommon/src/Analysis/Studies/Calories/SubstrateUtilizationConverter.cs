/*
 * Estimates carbohydrate and fat oxidation from VO2 and VCO2 with fixed linear coefficients, turns
 * each into energy with factors of 4 and 9, and gives each as a whole-number percentage of their
 * summed energy.
 */
using System;

namespace CYMENIA.Common.Analysis.Studies.Calories
{
	public static class SubstrateUtilizationConverter
	{
		/// <summary>
		/// Negative results are clamped to 0, so a VCO2 that is low compared with VO2 gives no
		/// carbohydrate rather than a negative amount.
		/// </summary>
		public static double CarbohydrateOxidation(double vo2, double vco2)
		{
			return Math.Max(0, ((4.585 * vco2) - (3.226 * vo2)) / 1000.0);
		}

		public static double FatOxidation(double vo2, double vco2)
		{
			return Math.Max(0, ((1.695 * vo2) - (1.701 * vco2)) / 1000.0);
		}

		public static double CarbohydrateOxidationEnergy(double cho)
		{
			return cho * 4.0;
		}

		public static double FatOxidationEnergy(double fat)
		{
			return fat * 9.0;
		}

		/// <summary>
		/// Example: vo2 1000 and vco2 850 give carbohydrate 0.671 and fat 0.249, energies 2.685 and
		/// 2.242, so 54 here and 46 from the fat method; Math.Round rounds exact halves to even.
		/// </summary>
		public static double CalculateCarbohydratePercentageUtilization(double vo2, double vco2)
		{
			var cho = CarbohydrateOxidation(vo2, vco2);
			var fat = FatOxidation(vo2, vco2);
			var choPercentage = CarbohydrateOxidationEnergy(cho);
			var fatPercentage = FatOxidationEnergy(fat);

			// When both oxidations clamp to zero the result is 0 rather than dividing 0 by 0.
			if (choPercentage + fatPercentage == 0) return 0;
			return Math.Max(0, Math.Round(choPercentage / (choPercentage + fatPercentage) * 100.0, 0));
		}

		public static double CalculateFatPercentageUtilization(double vo2, double vco2)
		{
			var cho = CarbohydrateOxidation(vo2, vco2);
			var fat = FatOxidation(vo2, vco2);
			var choPercentage = CarbohydrateOxidationEnergy(cho);
			var fatPercentage = FatOxidationEnergy(fat);

			if (choPercentage + fatPercentage == 0) return 0;
			return Math.Max(0, Math.Round(fatPercentage / (choPercentage + fatPercentage) * 100.0, 0));
		}
	}
}
