/*
 * Turns an averaged measurement data set into exactly one table. Future step values, step
 * inclination and core data are always left out; step power and speed intensity are also dropped
 * when excludeStepIntensity is set.
 */
using System.Collections.Generic;
using CYMENIA.Common.Analysis.Studies.Average;
using CYMENIA.Common.Data;
using CYMENIA.Common.Reporting.Tables;
using CYMENIA.Common.Tables;

namespace CYMENIA.Common.Reporting.Reports.Tables
{
	public static class AveragedMeasurementTableBuilder
	{
		public static IEnumerable<Table> Create(AveragedMeasurementDataSet averageMeasurements, bool excludeStepIntensity, bool formatDataValues = false, string tableName = "DataAverage")
		{
			var ignoredTypes		= new List<MeasurementType>()
			{
				MeasurementType.FutureStepPowerIntensity,
				MeasurementType.FutureStepSpeedIntensity,
				MeasurementType.FutureStepInclination,
				MeasurementType.StepInclination,
				MeasurementType.CoreData
			};
			
			// The report builder passes true when the session has a protocol plan without
			// intensity values.
			if(excludeStepIntensity)
			{
				ignoredTypes.Add(MeasurementType.StepPowerIntensity);
				ignoredTypes.Add(MeasurementType.StepSpeedIntensity);
			}
			
			var table = MeasurementDataSetTableBuilder.Create(tableName: tableName,
			                                                  useFormatedValues: formatDataValues,
			                                                  measurements: averageMeasurements.DataSet,
			                                                  exclude: ignoredTypes,
			                                                  startTimeOffset: null);
			// Always an array with one table, so callers can handle it like the multi-table
			// builders.
			return new Table[]{ table };
		}
	}
}
