/*
 * Builds the protocol timeline item for a session, taking the intensity type from the protocol
 * plan or defaulting to wattage. Point values are converted into the unit a convert table gives
 * for that type's target measurement.
 */
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.Common.Analysis.Studies.Protocol
{
	public static class ProtocolActualDataStudy
	{
		public static void Create(AnalysisPackage package, IMeasurementSession session, MeasurementUnitConvertTable convertTable = null)
		{
			package.Add(Create(session, package.Factory, convertTable));
		}

		public static ProtocolActualData Create(IMeasurementSession session, IMeasurementFactory factory, MeasurementUnitConvertTable convertTable = null)
		{
			var intensityType = session.HasProtocolPlan ? session.ProtocolPlan.IntensityType : ProtocolIntensityType.Wattage;
			var targetMeasurement = intensityType.GetTargetMeasurementType();

			// A session without protocol data yields an empty point list and so an item with no
			// steps or phases.
			System.Collections.Generic.IEnumerable<IProtocolDataPoint> points = session.ProtocolData ?? new System.Collections.Generic.List<IProtocolDataPoint>();
			var defaultUnit = targetMeasurement.DefaultUnits();
			var convertedUnit = MeasurementUnit.None;
			if (convertTable != null)
			{
				convertedUnit = convertTable.Get(targetMeasurement) ?? MeasurementUnit.None;
			}

			// Conversion runs only when the table names a unit other than None that differs from
			// the default; the converted unit is then reported as the step intensity units.
			if (defaultUnit != convertedUnit && convertedUnit != MeasurementUnit.None)
			{
				points = MeasurementUnitConverter.Convert(factory, points, defaultUnit, convertedUnit);

				defaultUnit = convertedUnit;
			}
			return new ProtocolActualData(points, session.ElapsedTime, intensityType, defaultUnit);
		}
	}
}
