/*
 * Writes every non-private report item into a zip archive on the caller's stream, with one entry
 * per item. Each entry is named by the item's name plus its format's extension, and the method
 * reports ZIP as the resulting format. The archive is opened with leaveOpen, so disposing the
 * archive finishes the zip while the caller's stream stays open.
 */
using System.IO;
using System.IO.Compression;
using System.Linq;
using CYMENIA.Common.Reporting.Model;

namespace CYMENIA.Common.Reporting.Serialization
{
	public class CompressedReportSerializer : DefaultReportSerializer
	{
		public override ReportItemFormat Serialize(Model.Report report, Stream stream)
		{
			var publicItems = report.Items.Where(x => x.IsPrivate == false);

			// Compress all items (this can contain multiple reports) into a zip
			using(ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, leaveOpen: true))
			{
				foreach(var item in publicItems)
				{
					// Two items with the same name and format produce two entries with the same
					// file name; CreateEntry does not reject the duplicate.
					var fileName = GetFileNameFor(item);
					var zipEntry = archive.CreateEntry(fileName, CompressionLevel.Fastest);
					using(Stream zipFile = zipEntry.Open())
					{
						item.Serialize(zipFile);
					}
				}
			}

			return ReportItemFormat.ZIP;
		}
	}
}
