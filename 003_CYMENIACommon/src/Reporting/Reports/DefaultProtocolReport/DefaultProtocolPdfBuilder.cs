/*
 * Builds the PDF item for the default protocol report from an analysis package and a session. It
 * takes raw, smoothed, statistic and protocol data from the package and returns null when raw,
 * smoothed or statistic data is absent. It then configures a PdfBuilder with the factories,
 * session and data. Metric summaries become a series of PdfPageDefaultProtocol pages: the first
 * page gets the report title and later pages get the continued title. Graphs, session mark tables
 * and device information follow as item pages before the builder produces the document.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Analysis.Studies;
using CYMENIA.Common.Analysis.Studies.MeasurementStatistics;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Analysis.Studies.Smooth;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting.Pdf;
using CYMENIA.Common.Reporting.Reports.PdfPages;
using CYMENIA.Common.Translation;
using CYMENIA.Common.Util;
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting.Reports.DefaultProtocolReport {
	public class DefaultProtocolPdfBuilder {
		public static PdfReportItem Create(IPdfFactory pdfFactory, IMeasurementPlotFactory plotFactory, IReportImageFactory imageFactory, Model.ReportSettings settings, AnalysisPackage package, IMeasurementSession session) {
			var rawData = package.FindByType<RawMeasurementDataSet>();
			var averagedData = package.FindByType<SmoothMeasurementDataSet>();
			var metrics = package.FindByType<MeasurementStatisticMetrics>();
			var protocolData = package.FindByType<ProtocolActualData>();
			var planType = session.ProtocolPlan?.Type ?? default(ProtocolPlanType);
			// Intensity stays null when there is no plan or the plan is a resting test, so the
			// plots are created without an intensity in those cases.
			ProtocolIntensityType? intensity = null;
			if (session.ProtocolPlan != null && planType != ProtocolPlanType.RestingTest) {
				intensity = session.ProtocolPlan.IntensityType;
			}

			if (rawData == null || averagedData == null || metrics == null) {
				return null;
			}

			var plots = plotFactory.CreateExportPdfPlots(averagedData.DataSet, rawData.DataSet, metrics.Data, intensity);

			var builder = new Common.Reporting.Reports.PdfPages.PdfBuilder();
			builder.Name(DefaultReportFactory.PrimaryPdfReportName);
			builder.Factory(pdfFactory);
			builder.PlotFactory(plotFactory);
			builder.ReportImageFactory(imageFactory);
			builder.Session(session);
			builder.AveragedData(averagedData.DataSet);
			builder.RawData(rawData.DataSet);
			builder.ProtocolData(protocolData);

			if (metrics != null) {
				var metricsList = GetFiltersStatistics(metrics.Data);


				// Chunks of twelve match the 3-by-4 grid that DrawMetrics fills on one page, which
				// never draws more than twelve blocks.
				var partitionedMetricsList = metricsList.Partition(12);
				TranslationID tableTitle = TranslationID.Report_Default_Title;
				foreach (var pageMetrics in partitionedMetricsList) {
					builder.AddPage(new PdfPageDefaultProtocol(settings, session, averagedData.DataSet, rawData.DataSet, protocolData, pageMetrics, metrics.Data, tableTitle));
					// Only the first page keeps the plain title; every later page in the loop uses
					// the continued title.
					tableTitle = TranslationID.Report_Default_Continued_Title;
				}
			}

			var extraItems = new List<PdfItem>();

			extraItems.AddRange(builder.CreateGraphItems(plots));
			extraItems.AddRange(builder.CreateSessionMarksTablesForPdf(session));
			extraItems.AddRange(builder.CreateDeviceInformationForPdf(session));


			// Item pages are added only when at least one graph, session mark table or device
			// information item was created.
			if (extraItems.Any()) {
				builder.AddPdfItemPages(extraItems, settings);
			}

			return new PdfReportItem(builder.Create());
		}

		/// <summary>
		/// Return a list of statistics that only contain one of each filter
		/// </summary>
		private static List<MeasurementStatistic> GetFiltersStatistics(MeasurementStatisticSet value) {
			// Identifiers come from the reduced UI set and are sorted by Order(), but each
			// statistic is looked up with Find in the full set passed in.
			return new List<MeasurementStatistic>(value.GetReducedStatisticSetForUi().GetIdentifiers().OrderBy(x => x.Order()).Select(x => value.Find(x)));
		}
	}
}
