/*
 * Writes a report that has a single item straight to a stream. It also derives file names and
 * extensions from item formats, and the compressed subclass reuses these helpers to name its zip
 * entries.
 */
using System;
using System.IO;
using System.Linq;
using CYMENIA.Common.Reporting.Model;

namespace CYMENIA.Common.Reporting.Serialization
{
	public class DefaultReportSerializer
	{
		public virtual ReportItemFormat Serialize(Model.Report report, Stream stream)
		{
			// Two or more items throw, and private items count here too. An empty item list passes
			// this check, but First then throws InvalidOperationException.
			if(report.Items.Count() > 1)
			{
				throw new InvalidOperationException("Only single report item supported. Use CompressedReportSerializer for multi item reports");
			}
			var primaryItem = report.Items.First();
			primaryItem.Serialize(stream);
			
			return primaryItem.Format;
		}

		/// <summary>
		/// For an item named "Report" in PDF format, the file name is "Report.pdf".
		/// </summary>
		public string GetFileNameFor(IReportItem item)
		{
			return item.Name + GetFileExtensionFor(item);
		}

		public string GetFileExtensionFor(IReportItem item)
		{
			return GetFileExtensionFor(item.Format);
		}

		/// <summary>
		/// Any format without a case gets the generic ".data" extension.
		/// </summary>
		public string GetFileExtensionFor(Model.ReportItemFormat fmt)
		{
			string extension = ".data";
			switch(fmt)
			{
				case ReportItemFormat.CSV:
					extension = ".csv";
					break;
				case ReportItemFormat.PDF:
					extension = ".pdf";
					break;
				case ReportItemFormat.TXT:
					extension = ".txt";
					break;
				case ReportItemFormat.XLSX:
					extension = ".xlsx";
					break;
				case ReportItemFormat.ZIP:
					extension = ".zip";
					break;
				case ReportItemFormat.PNG:
					extension = ".png";
					break;
				case ReportItemFormat.FIT:
					extension = ".fit";
					break;
				default:
					break;
			}

			return extension;
		}
	}
}
