/*
 * Draws one plot into a rectangle: a strip of metric text on top and the graph below it. The
 * height of the strip grows with the number of plot items, and the graph gets what is left.
 * Rendering runs in two passes. Pass 1 draws the shaded background, protocol stages, session
 * marks, the title frame and the metrics. Pass 2 draws the graph itself, so when a page calls pass
 * 1 before pass 2 the graph sits above its background. All drawing goes through the page passed
 * in, which also supplies the session, protocol data and translations.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Tables;
using CYMENIA.PDF;
using CYMENIA.Common.Translation;
using CYMENIA.Common.Reporting.Pdf;
using CYMENIA.Common.Analysis.Studies.Protocol;

namespace CYMENIA.Common.Reporting.Reports.PdfPages
{
    public class PdfGraphItem : PdfItem
    {
        /// <summary>
        /// Each metric row holds two metrics, one per column.
        /// </summary>
        const double metricRowHeight = 15;
        const double metricYMargin = 10;
        IMeasurementPlot _plot;
        public PdfGraphItem(IMeasurementPlot plot)
            : base()
        {
            _plot = plot;
        }

        public override void Render(PdfPageBase page, IPdfDocument document, PdfRect rect, int renderPass)
        {
            // Height reserved for the metric strip, in points. For 3 plot items: ceil(3/2) = 2
            // rows, 2 * 15 + 10 = 40. With a null plot only the 10 margin is kept.
            var numberOfMetricRows = Math.Ceiling((double)(_plot?.PlotItems.Count() ?? 0) / 2) * metricRowHeight + metricYMargin;

            var plotHeight = rect.Height - numberOfMetricRows;
            var plotWidth = rect.Width;
            // The graph starts below the metric strip, so the strip occupies the top of the rect.
            var plotStartPoint = new PdfScreenPoint(rect.Left, rect.Top + numberOfMetricRows);
            //Draw Plot
            if (renderPass == 1)
            {
                DrawGraphBackground(page, plotStartPoint, plotWidth, plotHeight, _plot);

                // Equals rect.Top, because the reserved height is subtracted again.
                var metricsStartPoint = new PdfScreenPoint(plotStartPoint.X, plotStartPoint.Y - numberOfMetricRows);
                // This tolerates a missing _plot, like the reserved-height
                // calculation above.
                DrawMetrics(page, metricsStartPoint, plotWidth, _plot?.PlotItems);
            }
            if (renderPass == 2)
            {
                DrawCustomGraph(page, plotStartPoint, plotWidth, plotHeight, _plot);
            }
        }

        /// <summary>
        /// Clears the plot's Title on the shared plot object before drawing, so the title is shown
        /// only by the frame drawn in pass 1.
        /// </summary>
        void DrawCustomGraph(PdfPageBase context, PdfScreenPoint pt, double plotWidth, double plotHeight, IMeasurementPlot plot)
        {
            if (plot == null)
            {
                return;
            }

            plot.Title = null;
            pt = new PdfScreenPoint(pt.X, pt.Y);

            context.DrawGraph(pt, plotWidth, plotHeight, plot);
        }

        /// <summary>
        /// A plot without a time X axis gets only the titled frame and no shading, protocol stages
        /// or session marks.
        /// </summary>
        void DrawGraphBackground(PdfPageBase context, PdfScreenPoint pt, double plotWidth, double plotHeight, IMeasurementPlot plot)
        {
            if (plot == null)
            {
                return;
            }

            var timeXAxis = plot.GetTimeXAxis();
            if (timeXAxis != null)
            {
                context.DrawRectangle(
                    new PdfRect(pt.X, pt.Y, plotWidth, plotHeight),
                    fill: PdfColors.WhiteHalfSmoke,
                    stroke: PdfColors.Transparent,
                    thickness: 0);

                //Protocol stages

                var leftOffset = plotWidth * timeXAxis.StartPosition;
                var rightOffset = plotWidth * (1 - timeXAxis.EndPosition);

                var graphStartpoint = new PdfScreenPoint(pt.X + leftOffset, pt.Y);
                var graphWidth = plotWidth - leftOffset - rightOffset;

                // The axis span (Maximum - Minimum) lets the stage times map onto graphWidth;
                // context.Session must be set on this path.
                context.DrawGraphProtocolBackground(
                    graphStartpoint, 
                    graphWidth, 
                    plotHeight, 
                    context.Session,
                    context.ProtocolData,
                    (timeXAxis.Maximum - timeXAxis.Minimum), 
                    true);

                // Selects log records by IsSessionMark(), and these marks are drawn over the same
                // time span as the stages.
                var startTimes = context.Session.LogData.Where(x => x.Type.IsSessionMark());

                context.DrawGraphSessionMarksBackground(graphStartpoint,
                                                        graphWidth,
                                                        plotHeight,
                                                        startTimes,
                                                        timeXAxis.Maximum - timeXAxis.Minimum);
            }

            context.DrawTitleRectangle(context.Translate(plot.Identifier), 12, pt.X, pt.Y, plotWidth, plotHeight,
                    fill: PdfColors.Transparent, stroke: PdfColors.Gray);
        }
        /// <summary>
        /// Lays out metrics two per row, right-aligned text stepping left by d. The first metric of
        /// each pair starts at the right edge (xMax) and the second starts at x2, the right edge of
        /// the left column. Example, width 480: margin 15, colWidth (480 - 15 - 20) / 2 = 222.5, x2
        /// = origin.X + 237.5 and d ≈ 31.8.
        /// </summary>
        void DrawMetrics(PdfPageBase context, PdfScreenPoint origin, double width, IEnumerable<MeasurementPlotItem> metrics)
        {
            // A zero or negative width would give no usable columns, so nothing is drawn.
            if (metrics == null || width < double.Epsilon)
            {
                return;
            }

            var metricIndex = 0;
            var secondColMargin = width / 32;
            var colWidth = (width - secondColMargin - 20) / 2;
            double x2 = origin.X + secondColMargin + colWidth;
            double xMax = origin.X + width;
            var x = xMax;
            // The text is centred vertically in a 15-point row, so the first baseline is 7.5 below
            // the strip top.
            double y = origin.Y + metricRowHeight / 2;
            // Seven pieces of text per metric (value, label, max, label, min, label, name) share
            // the column width equally.
            double d = colWidth / 7;
            foreach (var metric in metrics)
            {
                var measurementType = metric.Identifier.Type;
                var measurementColor = metric.Identifier.Color().ToPdfColor();
                double fontSize = 12;

                //Draw value;
                var valueString = measurementType.FormattedValue((float)metric.Statistics.Avg);
                PdfScreenPoint screenPoint = new PdfScreenPoint(x, y);
                context.DrawText(screenPoint, valueString, measurementColor, fontSize, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Middle);

                //Draw average;
                var avgString = context.Translate(TranslationID.Report_Default_Metric_Average) + ":";
                x = x - d;
                screenPoint = new PdfScreenPoint(x, y);
                context.DrawText(screenPoint, avgString, measurementColor, fontSize, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Middle);

                //Draw Max value
                var maxValueString = measurementType.FormattedValue((float)metric.Statistics.Max);
                x = x - d;
                screenPoint = new PdfScreenPoint(x, y);
                context.DrawText(screenPoint, maxValueString, measurementColor, fontSize, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Middle);

                //Draw Max label
                var maxString = context.Translate(TranslationID.Report_Default_Metric_Max) + ":";
                x = x - d;
                screenPoint = new PdfScreenPoint(x, y);
                context.DrawText(screenPoint, maxString, measurementColor, fontSize, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Middle);

                //Draw Min value
                var minValueString = measurementType.FormattedValue((float)metric.Statistics.Min);
                x = x - d;
                screenPoint = new PdfScreenPoint(x, y);
                context.DrawText(screenPoint, minValueString, measurementColor, fontSize, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Middle);

                //Draw Min label
                var minString = context.Translate(TranslationID.Report_Default_Metric_Min) + ":";
                x = x - d;
                screenPoint = new PdfScreenPoint(x, y);
                context.DrawText(screenPoint, minString, measurementColor, fontSize, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Middle);

                //Draw VO2/VCO2/etc.
                var typeString = context.Translate(metric.Identifier);
                x = x - d;
                screenPoint = new PdfScreenPoint(x, y);
                context.DrawText(screenPoint, typeString, measurementColor, fontSize, PdfHorizontalAlignment.Right, PdfVerticalAlignment.Middle);

                // After every second metric, x returns to the right edge and y moves down one row.
                // Otherwise x jumps to the left column.
                metricIndex++;
                if ((metricIndex % 2) == 0)
                {
                    x = xMax;
                    y += metricRowHeight;
                }
                else
                {
                    x = x2;
                }
            }
        }
    }
}
