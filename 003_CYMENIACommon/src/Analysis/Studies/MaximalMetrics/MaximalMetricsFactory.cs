using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.MaximalMetrics;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Analysis.Studies.MaximalMetrics
{
	/// <summary>
	/// Maximal metrics factory.
	/// </summary>
	public class MaximalMetricsFactory
	{
		/// <summary>
		/// Creates a new uninitialized maximal metrics object.
		/// </summary>
		/// <returns>Empty maximal metrics data object</returns>
		public static MaximalMetricsContainer CreateEmpty()
		{
			// All values are zero at time zero, with intensity in watts, which maps to cycling
			// power.
			return Create(0, 0, 0, 0, 0, 0, TimeSpan.Zero, MeasurementUnit.Watts, false);
		}

		/// <summary>
		/// Creates Maximal metrics container
		/// </summary>
		/// <returns>The maximal metrics container.</returns>
		/// <param name="vo2ByWeight">Value of VO2.</param>
		/// <param name="hr">Value of HR.</param>
		/// <param name="intensity">Value of intensity.</param>
		/// <param name="ve">Value of VE.</param>
		/// <param name="tv">Value of TV.</param>
		/// <param name="rf">Value of respiratory frequency.</param>
		/// <param name="time">Time of measurement.</param>
		/// <param name="intensityUnits">Intensity units type</param>
		/// <param name="isEdited">True if is edited values</param>
		public static MaximalMetricsContainer Create(double vo2ByWeight, double hr, double intensity, double ve, double tv, double rf,
													 TimeSpan time, MeasurementUnit intensityUnits, bool isEdited = false)
		{
			// Every value shares the same time, and only intensity takes the given units; the
			// others use their identifier's default units.
			return new MaximalMetricsContainer(
				isEdited,
				CreateValue(
					MeasurementIdentifier.Create(MeasurementType.OxygenConsumptionByWeight),
					time,
					vo2ByWeight),
				CreateValue(
					MeasurementIdentifier.Create(MeasurementType.HeartRate),
					time,
					hr),
				CreateValue(
					MeasurementIdentifier.Create(MaximalIntensityType(intensityUnits)),
					time,
					intensity,
					intensityUnits),
				CreateValue(
					MeasurementIdentifier.Create(MeasurementType.Ventilation),
					time,
					ve),
				CreateValue(
					MeasurementIdentifier.Create(MeasurementType.TidalVolume),
					time,
					tv),
				CreateValue(
					MeasurementIdentifier.Create(MeasurementType.RespiratoryFrequency),
					time,
					rf)
			);
		}

		/// <summary>
		/// Creates the value.
		/// </summary>
		/// <returns>The value.</returns>
		/// <param name="measurementIdentifier">Identifier.</param>
		/// <param name="time">Time.</param>
		/// <param name="value">Value.</param>
		/// <param name="units">Units.</param>
		private static AnalysisMeasurementValue CreateValue(MeasurementIdentifier measurementIdentifier, TimeSpan time, double value, MeasurementUnit? units = null)
		{
			// Values are narrowed to float and marked as real points.
			return new AnalysisMeasurementValue(measurementIdentifier, units ?? measurementIdentifier.DefaultUnits(), new MeasurementDataPoint(time, (float)value, true));
		}

		private static MeasurementType MaximalIntensityType(MeasurementUnit intensityUnits)
		{
			// Speed units give a speed measurement; any other unit is treated as cycling power.
			if (intensityUnits == MeasurementUnit.KilometersPerHour || intensityUnits == MeasurementUnit.MilesPerHour)
			{
				return MeasurementType.Speed;
			}
			else
			{
				return MeasurementType.CyclingPower;
			}
		}
	}
}
