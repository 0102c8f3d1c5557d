/*
 * Builds a single-row table summarizing a session's identifiers, start time, elapsed time, athlete
 * and protocol type. Every column goes through TableValue, which turns null into "-" and doubles
 * and floats into strings with at most two decimals. Each identifier prefers the cloud value and
 * falls back to the local one through DefaultIfEmpty.
 */
using System;
using System.Collections.Generic;
using CYMENIA.Common.Tables;
using CYMENIA.Common.Translation;
using static CYMENIA.Common.Data.IMeasurementSessionExtensions;

namespace CYMENIA.Common.Reporting.Reports
{
	public class SessionSummaryTableBuilder
	{
		public static Table Create(Data.IMeasurementSession session)
		{
			var columnData = new List<Tuple<string, object>>();

			// The cloud organization id is used unless it is null or blank; in that case the local
			// id is used.
			columnData.Add(TableValue("OrganizationId", DefaultIfEmpty(session.CloudOrganizationIdentification, session.OrganizationIdentification)));
			columnData.Add(TableValue("SessionId", DefaultIfEmpty(session.CloudIdentification, session.Identification)));

			columnData.Add(TableValue("Name", session.Name ?? ""));
			columnData.Add(TableValue("ActivityType", session.ActivityType));

			// The zone, date and start time columns exist only when a start time is known. The
			// time is converted with the session's offset and zone name before it is formatted.
			if (session.StartTime.HasValue)
			{
				var dtsess = CYMENIA.Common.Util.DateTimeUtil.Convert(session.StartTime.Value, session.TimeZoneOffset, session.TimeZoneName);
				columnData.Add(TableValue("Time Zone", session.TimeZoneName));
				columnData.Add(TableValue("Workout Date", dtsess.ToString("d")));
				columnData.Add(TableValue("Start Time", dtsess.ToString("T")));
			}

			// Whole hours are printed before the minutes and seconds: 1 h 5 min 3 s shows as 1:05:03.
			columnData.Add(TableValue("Elapsed Time", ((int)session.ElapsedTime.TotalHours).ToString() + session.ElapsedTime.ToString("\\:mm\\:ss")));
			columnData.Add(TableValue("Notes", session.Notes ?? ""));

			columnData.Add(TableValue("AthleteId", DefaultIfEmpty(session.CloudAthleteIdentification, session.AthleteIdentification)));
			columnData.Add(TableValue("Athlete", session.AthleteName));
			columnData.Add(TableValue("Athlete Sex", session.AthleteSex.ToString()));
			// If these values arrive as double or float, TableValue rounds them, so 72.456 shows
			// as "72.46".
			columnData.Add(TableValue("Athlete Weight[kg]", session.AthleteWeightKilograms()));
			columnData.Add(TableValue("Athlete Height[m]", session.AthleteHeightMeters()));

			columnData.Add(TableValue("ProtocolType", session.HasProtocolPlan ? session.ProtocolPlan.Type : Data.Protocols.ProtocolPlanType.None));

			return TableFactory.CreateSingleRowTable(TranslatedText.UnTranslatedText(DefaultReportFactory.SummaryTableName), columnData);
		}

		public static Tuple<string, object> TableValue(string columnName, object value)
		{
			if (value == null)
			{
				return new Tuple<string, object>(columnName, "-");
			}
			else if (value is double)
			{
				// The "#.##" format drops trailing and leading zeros: 70.0 gives "70", 0.5 gives
				// ".5", and 0.0 gives an empty string.
				var dvalueString = ((double)value).ToString("#.##");
				return new Tuple<string, object>(columnName, dvalueString);
			}
			else if (value is float)
			{
				var fvalueString = ((float)value).ToString("#.##");
				return new Tuple<string, object>(columnName, fvalueString);
			}

			// Any other value, such as an enum or a string, is stored as the object itself.
			return new Tuple<string, object>(columnName, value);
		}

		public static string DefaultIfEmpty(string value, string def)
		{
			// A value made only of whitespace also counts as empty.
			if(string.IsNullOrWhiteSpace(value)) 	return def;
			return value;
		}
	}
}
