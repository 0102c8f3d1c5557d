/*
 * Assembles the default protocol report: settings, an analysis package and a basic report are
 * built first, then the protocol PDF is added when the analysis report is enabled and a session
 * summary table is added when metric tables are enabled, in that order.
 */
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Reporting.Pdf;
using CYMENIA.Common.Reporting.Reports.PdfPages;
using CYMENIA.Common.Reporting.Tables;
using CYMENIA.Common.Util;

namespace CYMENIA.Common.Reporting.Reports.DefaultProtocolReport {
	public class DefaultProtocolReportBuilder : BasicMeasurementReportBuilder {
		public override Model.Report Create(IReportBuilderProgress progress) {
			var settings = GetSettings();
			var package = CreateReportAnalysisPackage(settings);
			var report = CreateBasicReport(settings, package, progress);

			//// Report tables
			if (settings.IncludeAnalysisReport) {
				// The same package given to CreateBasicReport is passed on, so the PDF draws on
				// the analysis data built above.
				report.Add(DefaultProtocolPdfBuilder.Create(_pdfFactory, _plotfactory, _imageFactory, settings, package, _session));
			}

			if (settings.IncludeReportMetricTables) {
				var table = SessionSummaryTableBuilder.Create(_session);
				report.Add(new TableReportItem(table, _tableEncoder));
			}

			return report;
		}
	}
}
