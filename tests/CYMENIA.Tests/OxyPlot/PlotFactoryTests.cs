/*
 * Builds a synthetic ten-minute session and checks the export plots that DefaultPlotFactory makes
 * from it. One test checks that the plots render into a serialized one-page PDF. The other checks
 * that the Metabolic plot's OxyPlot model keys series, axes and colours by measurement, and places
 * a vertical annotation where the PDF's time axis maps its time. Each test builds its own session
 * and passes the same data set as both data arguments.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using CYMENIA.Common.Analysis.Studies.MeasurementStatistics;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Plot.Scale;
using CYMENIA.OxyPlot;
using CYMENIA.OxyPlot.PDF;
using CYMENIA.PDF;
using Xunit;
using OxyAxis = global::OxyPlot.Axes.Axis;
using LineAnnotation = global::OxyPlot.Annotations.LineAnnotation;
using LineSeries = global::OxyPlot.Series.LineSeries;

namespace CYMENIA.Tests.OxyPlot
{
    public class PlotFactoryTests
    {
        static readonly MeasurementIdentifier Hr = MeasurementIdentifier.Create(MeasurementType.HeartRate);
        static readonly MeasurementIdentifier Vo2Kg = MeasurementIdentifier.Create(MeasurementType.OxygenConsumptionByWeight);
        /// <summary>
        /// VO2 and VO2/kg are both present so the tests can check which of the two the factory
        /// keeps.
        /// </summary>
        static readonly MeasurementIdentifier Vo2 = MeasurementIdentifier.Create(MeasurementType.OxygenConsumption);
        static readonly MeasurementIdentifier Ve = MeasurementIdentifier.Create(MeasurementType.Ventilation);

        // Ten minutes of one-second samples; the statistics are taken from the points themselves.
        static (MeasurementDataSet, MeasurementStatisticSet) Session()
        {
            var factory = new DefaultMeasurementFactory();
            var set = new MeasurementDataSet();
            var stats = new MeasurementStatisticSet();
            void Add(MeasurementIdentifier id, MeasurementUnit unit, Func<int, float> value)
            {
                // Range(0, 601) yields seconds 0 to 600 inclusive, so every series ends at 600 s,
                // the time-axis maximum asserted below.
                var data = factory.Create(id, unit, Enumerable.Range(0, 601).Select(s => factory.CreateDataPoint(TimeSpan.FromSeconds(s), value(s), true)));
                set.Add(data);
                var values = data.Select(p => (double)p.Value).ToList();
                // The statistics come from the same points. For heart rate, 80 + s/6 gives a
                // minimum of 80 at s = 0, a maximum of 180 at s = 600 and an average of 130.
                stats.Add(id, new MeasurementStatistic(id, unit, values.Min(), values.Max(), values.Average()));
            }
            Add(Hr, MeasurementUnit.BeatsPerMinute, s => 80 + s / 6f);
            Add(Vo2Kg, MeasurementUnit.MillilitersPerKilogramPerMinute, s => 10 + s / 20f);
            // VO2 rises from 700 to 1600 mL/min over the session.
            Add(Vo2, MeasurementUnit.MillilitersPerMinute, s => 700 + s * 1.5f);
            Add(Ve, MeasurementUnit.LitersPerMinute, s => 15 + s / 10f);
            return (set, stats);
        }

        [Fact]
        public void MeasurementPlotsAreWrittenAsARealPdfPage()
        {
            var (data, stats) = Session();
            // Only the Metabolic and Ventilation plots are expected, in that order.
            var plots = new DefaultPlotFactory(new DefaultMeasurementPlotScale()).CreateExportPdfPlots(data, data, stats);
            Assert.Equal(new[] { MeasurementPlotIdentifier.Metabolic, MeasurementPlotIdentifier.Ventilation }, plots.Select(p => p.Identifier));

            var document = new DefaultPdfDocument(null, "plots");
            document.AddPage(PdfPageSize.A4);
            var page = new PdfPage();
            page.Render(document);
            // The two graphs are 250 high at y 60 and y 360, so the first ends at 310, above the
            // second.
            page.DrawGraph(new PdfScreenPoint(40, 60), 500, 250, plots[0]);
            page.DrawGraph(new PdfScreenPoint(40, 360), 500, 250, plots[1]);

            var stream = new MemoryStream();
            document.Serialize(stream);
            // ASCII decoding is enough to find the header and the page-type markers.
            var text = Encoding.ASCII.GetString(stream.ToArray());
            Assert.StartsWith("%PDF", text);
            // The \b keeps "/Type /Pages" from matching, so exactly one page object must be
            // present.
            Assert.Single(System.Text.RegularExpressions.Regex.Matches(text, @"/Type /Page\b"));
            // The size threshold requires the file to hold more than an almost empty page.
            Assert.True(stream.Length > 5000);
        }

        [Fact]
        public void EachMeasurementHasItsKeyedSeriesAndAnnotationsSitWhereThePdfPutsTheirTime()
        {
            var (data, stats) = Session();
            // X is 240 s, which is 240 / 600 = 0.4 of the session.
            var vt1 = new PlotVerticalLineAnnotation { Tag = "vt1", X = 240, Label = "VT1", LineColor = RGBAColors.Gray, TextLinePosition = 0.9 };
            var plot = new DefaultPlotFactory(new DefaultMeasurementPlotScale())
                .CreateExportPdfPlots(data, data, stats, null, new[] { vt1 })
                .Single(p => p.Identifier == MeasurementPlotIdentifier.Metabolic);
            // The cast reaches the underlying OxyPlot model.
            var model = ((IOxyPlot)plot).Plot;

            // VO2 is left out because VO2/kg is there; one series and one y axis per measurement,
            // keyed and coloured by the measurement, with its statistics as plot items.
            Assert.Equal(new[] { Vo2Kg, Hr }, plot.PlotItems.Select(i => i.Identifier));
            foreach (var id in new[] { Vo2Kg, Hr })
            {
                // Single throws on zero or several matches, so this also proves exactly one series
                // per measurement.
                var series = model.Series.OfType<LineSeries>().Single(s => ((SeriesMeasurement)s.Tag).Id == id);
                Assert.Equal(OxyPlotHelper.GetSeriesKey(id), series.YAxisKey);
                Assert.Equal(id.Color().ToOxyColor(), series.Color);
                Assert.Contains(model.Axes, a => a.Key == series.YAxisKey);
            }

            // Time runs from 0 to the end of the data between the axis positions; the annotation
            // lands where PdfGraphItem puts that time: width * start + X / duration * data width.
            var time = plot.GetTimeXAxis();
            Assert.Equal(0, time.Minimum);
            Assert.Equal(600, time.Maximum);

            var document = new DefaultPdfDocument(null, "plot");
            document.AddPage();
            var page = new PdfPage();
            page.Render(document);
            // Drawing first lays out the axis, so the transform below uses the positions the PDF
            // gave it.
            page.DrawGraph(new PdfScreenPoint(0, 0), 500, 250, plot);

            var line = model.Annotations.OfType<LineAnnotation>().Single();
            Assert.Equal("vt1", line.Tag);
            OxyAxis axis = model.Axes.Single(a => a.Key == OxyPlotHelper.XaxisKey);
            double dataWidth = 500 * (time.EndPosition - time.StartPosition);
            // For example, with a start position of 0.1 and an end position of 0.9, the data width
            // is 400, so the expected x is 50 + 0.4 * 400 = 210, compared to six digits.
            Assert.Equal(500 * time.StartPosition + 240 / 600.0 * dataWidth, axis.Transform(line.X), 6);
        }
    }
}
