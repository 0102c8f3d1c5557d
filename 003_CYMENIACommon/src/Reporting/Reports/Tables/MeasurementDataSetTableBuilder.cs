/*
 * Configures a MeasurementTableBuilder with the name, the formatting and the start time offset,
 * then feeds it every measurement whose type is not excluded, keeping their order, and returns its
 * table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Reporting.Tables;
using CYMENIA.Common.Tables;

namespace CYMENIA.Common.Reporting.Reports.Tables
{
	public static class MeasurementDataSetTableBuilder
	{
		public static Table Create(string tableName, bool useFormatedValues, IEnumerable<IMeasurementData> measurements, IEnumerable<MeasurementType> exclude = null, DateTimeOffset? startTimeOffset = null)
		{
			var builder = new MeasurementTableBuilder();
			builder.TableName(tableName);
			builder.UseFormatedValues(useFormatedValues);
			builder.IncludeUTCTime(startTimeOffset);
			
			foreach(var measurement in measurements)
			{
				// A null exclusion list keeps every measurement.
				if(exclude != null && exclude.Contains(measurement.MeasurementType) )
				{
					continue;
				}
				
				builder.AddMeasurement(measurement);
			}
			
			return builder.Create();
		}
	}
}
