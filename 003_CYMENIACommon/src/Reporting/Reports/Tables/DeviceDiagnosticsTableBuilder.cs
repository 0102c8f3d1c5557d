using System;
using System.Collections.Generic;
using System.Linq;
using AnyAscii;
using CYMENIA.Common.Data;
using CYMENIA.Common.Tables;
using CYMENIA.Common.Translation;

namespace CYMENIA.Common.Reporting.Reports.Tables
{
	/// <summary>
	/// Groups device errors by the device type in their detail text and builds one table per group.
	/// </summary>
	public static class DeviceDiagnosticsTableBuilder
	{
		/// <summary>
		/// Creates a table for each group of device errors sent to the log.
		/// </summary>
		/// <returns>One table per device.</returns>
		public static List<Table> Create(IEnumerable<IMeasurementRecord> logItems)
		{
			var tables = new List<Table>();
			
			// Only relevant if data is present.
			if(logItems != null && logItems.Any())
			{
				// The grouping key is the text between a leading '[' and "]: " when the detail
				// splits into exactly two parts; otherwise the whole detail is the key. A detail
				// of "[HR]: lost" is keyed "HR"; an empty detail is keyed "".
				var deviceLogItems = logItems
				.Where(x => x.Type == MeasurementRecordType.DeviceError)
				// First key the device items by their leading [DEVICE_TYPE]: reference
				.GroupBy(x =>
				{
					if(string.IsNullOrEmpty(x.Detail)) return "";
					
					if (x.Detail.StartsWith("["))
					{
						// Split a device log `Detail` string using its leading [DEVICE_TYPE]: reference.
						var split = x.Detail.Split(new string[]{"]: "}, StringSplitOptions.None);
						if (split != null && split.Count() == 2) return split.First().TrimStart(new[]{'['}).TrimEnd(new[]{']', ':', ' '});
					}
					
					return x.Detail;
				});
				
				// Create a table for each log grouping.
				foreach(var logItem in deviceLogItems)
				{
					if(logItem.Any())
					{
						var table = new Table(TranslatedText.UnTranslatedText(logItem.Key + "Diagnostics"));
						
						var timeColumn			= table.NewColumn(TranslatedText.UnTranslatedText("Time[s]"));
						var errorCodeColumn 	= table.NewColumn(TranslatedText.UnTranslatedText("Error[code]"));
						var errorDescColumn 	= table.NewColumn(TranslatedText.UnTranslatedText("Description"));
						
						// The token is rebuilt from the key, so for details that did not split it
						// never matches and the full detail is appended.
						var deviceToken = "[" + logItem.Key + "]:";
						foreach(var deviceError in logItem)
						{		
							// Times are rounded to one decimal: 12.34 s gives 12.3.
							float seconds = (float)Math.Round(deviceError.Time.TotalSeconds, 1);
														
							var row 					= table.NewRow();
							row[timeColumn.Ordinal]		= seconds;
							row[errorCodeColumn.Ordinal]= deviceError.Value;
							
							string errorDescription		= DeviceErrorToString.GetErrorDescriptionWithoutNewline((int)deviceError.Value);
							
							// A detail holding only the device token adds nothing to the
							// description.
							if (!string.IsNullOrEmpty(deviceError.Detail) && deviceError.Detail.Trim() != deviceToken)
							{
								// If device specific info contains a leading '[DEVICE_TYPE]:', just strip it out and use the rest.
								if(deviceError.Detail.StartsWith(deviceToken))
								{
									errorDescription 	+= " " + deviceError.Detail.Replace(deviceToken, "");
								}
								// Otherwise it's just other detail, so use that.
								else
								{
									errorDescription += " " + deviceError.Detail;
								}
							}
							
							// Non-ASCII descriptions are transliterated to ASCII so table encoders
							// get plain text.
							if(!AnyAscii.Transliteration.IsAscii(errorDescription))
							{
								errorDescription = errorDescription.Transliterate();
							}
							
							row[errorDescColumn.Ordinal]= errorDescription;
						}
						tables.Add(table);
					}
				}
			}
			return tables;
		}
	}
}
