/*
 * Renders one page of the default protocol report: a title, up to twelve metric blocks in a 3-by-4
 * grid, two information tables, a footer and a summary graph. Render derives vertical bands from
 * the page height and margins inherited from PdfPageBase. Three quarters of the space between the
 * header and the lower table goes to the metric grid, and the graph fills the rest. The page
 * receives its own slice of metrics for the grid but the complete statistic set for the graph, and
 * it calls CleanUp after all drawing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Analysis.Studies.MeasurementStatistics;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.Reports.PdfPages;
using CYMENIA.Common.Translation;
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting.Reports.DefaultProtocolReport {
	public class PdfPageDefaultProtocol : PdfPageBase {
		private readonly MeasurementStatisticSet allMetrics;
		private readonly List<MeasurementStatistic> metrics;
		private readonly TranslationID title;

		public PdfPageDefaultProtocol(ReportSettings settings, IMeasurementSession session, MeasurementDataSet averagedData, MeasurementDataSet rawData, ProtocolActualData protocolData, List<MeasurementStatistic> metrics, MeasurementStatisticSet allMetrics, TranslationID title = TranslationID.Report_Default_Title) : base(settings, session, averagedData, rawData, protocolData) {
			this.metrics = metrics;
			this.title = title;
			this.allMetrics = allMetrics;
		}

		public override void Render(IPdfDocument document) {
			base.Render(document);
			// The graph area begins a fixed 66.5 units below the top margin, below the title.
			var graphTop = YMargin + 50 + 16.5;
			var infoTableYStart = PageHeight - YMargin - table2Height - footerHeight;
			var table2YStart = infoTableYStart - TableHeight;
			var footerTextStart = PageHeight - YMargin - footerHeight;

			var indicatorTop = graphTop;
			// Despite its name, indicatorBottom is the height of the metric grid. For example,
			// graphTop 100 and table2YStart 500 give a grid 300 tall, graphTop2 400 and a graph
			// 99.5 tall.
			var indicatorBottom = (table2YStart - graphTop) * .75;	// use 3/4 of the height
			var graphTop2 = indicatorTop + indicatorBottom;	// start after the indicators

			var graphBottom = table2YStart - graphTop2 - .5;	// room for the borders

			DrawTitle(title, XMargin, XMargin + FourthPw * 2.5, PdfHorizontalAlignment.Left);

			//// metrics
			if (metrics != null) {
				DrawMetrics(indicatorTop, indicatorBottom, metrics);
			}

			double table1Width;
			DrawInfoTable(table2YStart, out table1Width);
			DrawInfoTable2(infoTableYStart);
			DrawFooter(footerTextStart, XMargin + FifthPw * .5, XMargin + FifthPw * 1.5, XMargin + FifthPw * 3.5);

			// The graph receives allMetrics, the full statistic set, not the page slice used by
			// the grid.
			DrawSummaryGraph(PlotFactory, Session, AveragedData, RawData, ProtocolData, allMetrics, XMargin, graphTop2, FuncPw, graphBottom);

			CleanUp();
		}

		/// <summary>
		/// Walks the enumerator by hand so that one sequence fills up to 3 rows of 4 blocks. Each
		/// row is a third of height and each block a quarter of FuncPw wide. Drawing stops as soon
		/// as MoveNext fails, so five metrics give a full first row and one block in the second.
		/// </summary>
		private void DrawMetrics(double yStart, double height, IEnumerable<MeasurementStatistic> metrics) {
			if (Math.Abs(height) < double.Epsilon || metrics == null) {
				return;
			}

			if (metrics == null || !metrics.Any()) {
				return;
			}

			var individualHeight = height / 3;
			var widthMetricSection = FuncPw / 4;

			var currentY = yStart;

			var enumerator = metrics.GetEnumerator();

			enumerator.Reset();
			// Positions the enumerator on the first element; the Any check above guarantees there
			// is one.
			enumerator.MoveNext();

			// A null first metric ends drawing before any block is placed.
			if (enumerator.Current == null) {
				return;
			}

			for (var y = 0; y < 3; y++) {
				var currentX = XMargin;
				for (var x = 0; x < 4; x++) {
					var metric = enumerator.Current;

					if (metric == null) {
						continue;
					}

					var measurementType = metric.MeasurementIdentifier.Type;
					var measurementName = Translate(metric.MeasurementIdentifier);
					var measurementUnit = "[" + metric.MeasurementUnit.GetShortLabel() + "]";

					// Values are narrowed to float before the measurement type formats them.
					var maxValue = measurementType.FormattedValue((float)metric.Max);
					var minValue = measurementType.FormattedValue((float)metric.Min);
					var avgValue = measurementType.FormattedValue((float)metric.Avg);
					var rowIndex = 0;
					DrawRow(GetRowPoint(currentX, currentY, rowIndex), measurementName, VmColor, 16);
					rowIndex++;
					DrawRow(GetRowPoint(currentX, currentY, rowIndex), measurementUnit, VmColor, 12);
					rowIndex++;
					DrawRow(GetRowPoint(currentX, currentY, rowIndex), TranslationID.Report_Default_Metric_Max, PdfColors.Gray, 12);
					rowIndex++;
					DrawRow(GetRowPoint(currentX, currentY, rowIndex), maxValue, PdfColors.Black, 12);
					rowIndex++;
					DrawRow(GetRowPoint(currentX, currentY, rowIndex), TranslationID.Report_Default_Metric_Min, PdfColors.Gray, 12);
					rowIndex++;
					DrawRow(GetRowPoint(currentX, currentY, rowIndex), minValue, PdfColors.Black, 12);
					rowIndex++;
					DrawRow(GetRowPoint(currentX, currentY, rowIndex), TranslationID.Report_Default_Metric_Average, PdfColors.Gray, 12);
					rowIndex++;
					DrawRow(GetRowPoint(currentX, currentY, rowIndex), avgValue, PdfColors.Black, 12);
					currentX += widthMetricSection;

					if (!enumerator.MoveNext()) {
						return;
					}
				}

				currentY += individualHeight;
			}
		}

		/// <summary>
		/// Rows are spaced 15 units apart; for example, row 3 at y 100 lands at y 145.
		/// </summary>
		private PdfScreenPoint GetRowPoint(double x, double y, double row) {
			return new PdfScreenPoint(x, y + 15 * row);
		}

		/// <summary>
		/// Translates the ID and hands the text to the string overload, so both overloads draw left
		/// and top aligned.
		/// </summary>
		private void DrawRow(PdfScreenPoint pt, TranslationID text, PdfColor color, double fontSize = 12) {
			DrawRow(pt, Translate(text), color, fontSize);
		}

		private void DrawRow(PdfScreenPoint pt, string text, PdfColor color, double fontSize = 12) {
			DrawText(pt, text, color, fontSize, PdfHorizontalAlignment.Left, PdfVerticalAlignment.Top);
		}
	}
}
