/*
 * Assembles the PDF report for a resting test from an analysis package. It first takes the
 * metrics, raw and smoothed data, statistics and protocol data out of the package. It returns null
 * unless the session's protocol plan is a resting test and every one of these except the protocol
 * data was found. It then gives a PdfBuilder the factories, session and data, adds the main RMR
 * page and an explainer page, and appends pages of plots, session marks and device details. The
 * built document is returned as a report item that is not marked private.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Analysis.Studies;
using CYMENIA.Common.Analysis.Studies.Rmr;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.Pdf;
using CYMENIA.Common.Reporting.Reports.PdfPages;
using CYMENIA.Common.Tables;
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting.Reports.RmrReport
{
    public static class RmrPdfBuilder
    {
        public static PdfReportItem Create(IPdfFactory pdfFactory, IMeasurementPlotFactory plotFactory, IReportImageFactory imageFactory, ReportSettings settings, AnalysisPackage package, IMeasurementSession session)
        {
            var summaryData = package.FindByType<RmrMetrics>();

            var raw = package.FindByType<RawMeasurementDataSet>();
            var averaged = package.FindByType<Analysis.Studies.Smooth.SmoothMeasurementDataSet>();
            var stats = package.FindByType<Analysis.Studies.MeasurementStatistics.MeasurementStatisticMetrics>();
            var protocolData = package.FindByType<Analysis.Studies.Protocol.ProtocolActualData>();


            // A session without a protocol plan is treated as None, so it fails the resting-test
            // check below and yields null.
            var protocolType = session.ProtocolPlan != null ? session.ProtocolPlan.Type : Data.Protocols.ProtocolPlanType.None;

            // The protocol data is not part of this check, so it can be null when it is passed to
            // the builder and to both pages.
            if(summaryData == null || protocolType != ProtocolPlanType.RestingTest || raw == null || averaged == null || stats == null)
            {
                return null;
            }

            // The export plots are built from the smoothed and raw data sets together with the
            // statistics data.
            var plotTablesForPdf = plotFactory.CreateExportPdfPlots(averaged.DataSet, raw.DataSet, stats.Data);

            var builder = new PdfBuilder();

            builder.Name(DefaultReportFactory.PrimaryPdfReportName);
            builder.Factory(pdfFactory);
            builder.PlotFactory(plotFactory);
            builder.ReportImageFactory(imageFactory);
            builder.Session(session);
            builder.AveragedData(averaged.DataSet);
            builder.RawData(raw.DataSet);
            builder.ProtocolData(protocolData);

            // The fuel sources plot uses the average carbohydrate and fat percentages, and it
            // appears only on the main RMR page.
            var fatPercentagePlot = plotFactory.CreateFuelSourcesPlot(summaryData.AvgChoPercentage, summaryData.AvgFatPercentage);

            // Main pages
            builder.AddPage(new PdfPageRmr(settings, session, averaged.DataSet, raw.DataSet, protocolData, summaryData, fatPercentagePlot));

            builder.AddPage(new PdfPageRmrExplainer(settings, session, averaged.DataSet, raw.DataSet, protocolData));

            var pdfItems = new List<PdfItem>();

            pdfItems.AddRange(builder.CreateGraphItems(plotTablesForPdf));

            pdfItems.AddRange(builder.CreateSessionMarksTablesForPdf(session));

            pdfItems.AddRange(builder.CreateDeviceInformationForPdf(session));

            // The extra pages are added only when the graph, session-mark and device lists
            // together yield at least one item.
            if (pdfItems.Any())
            {
                builder.AddPdfItemPages(pdfItems, settings);
            }

            return new PdfReportItem(builder.Create(), isprivate: false);
        }
    }
}
