/*
 * Builds the step-test report output from a session's analysis package. StepTestReportBuilder
 * extends the basic measurement report: it adds the step-test study to the package when a section
 * needs it, computes step-test metrics for each comparison session by running a separate builder
 * on that session, and appends the PDF, metric tables and performance plots. StepTestPdfBuilder
 * assembles the PDF itself, marking the thresholds and VO2 max on the exported plots and placing
 * the current session's performance data ahead of the comparison sessions'. The PDF is produced
 * only for step-test protocol sessions whose package holds all the required data sets.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Analysis.Studies;
using CYMENIA.Common.Analysis.Studies.MaximalMetrics;
using CYMENIA.Common.Analysis.Studies.MeasurementStatistics;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Analysis.Studies.Smooth;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Analysis.Studies.TrainingZones;
using CYMENIA.Common.Analysis.Studies.VentilatoryThreshold;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.Reports.BasicMeasurementReport;
using CYMENIA.Common.Reporting.Reports.PdfPages;
using CYMENIA.Common.Reporting.Tables;
using CYMENIA.Common.Util;
using CYMENIA.PDF;

namespace CYMENIA.Common.Reporting.Reports.StepTestReport
{
    public static class StepTestPdfBuilder
    {
        /// <summary>
        /// Returns null, meaning no PDF, when the session's plan is not a step test or when the
        /// package lacks the step-test metrics, raw data, smoothed data or measurement statistics.
        /// Threshold and protocol-actual results are optional.
        /// </summary>
        public static Pdf.PdfReportItem Create(
            IPdfFactory pdfFactory,
            IMeasurementPlotFactory plotFactory,
            IReportImageFactory imageFactory,
            ReportSettings settings,
            AnalysisPackage package,
            IMeasurementSession session,
            IEnumerable<StepTestSessionData> sessionsToCompare)
        {
            var metrics = package.FindByType<StepTestMetrics>();
            var rawDataSet = package.FindByType<RawMeasurementDataSet>();
            var averageDataSet = package.FindByType<SmoothMeasurementDataSet>();
            var measurementStatistics = package.FindByType<MeasurementStatisticMetrics>();
            var vtMetrics = package.FindByType<VentilatoryThresholdMetrics>();
            var acutalData = package.FindByType<ProtocolActualData>();
            // A session without a plan counts as None and so fails the step-test check below.
            var planType = (session.ProtocolPlan != null ? session.ProtocolPlan.Type : ProtocolPlanType.None);

            if (metrics == null || planType != ProtocolPlanType.StepTest || rawDataSet == null || averageDataSet == null || measurementStatistics == null)
            {
                return null;
            }

            var maximalData = new MaximalMetricsDataSelector(session, metrics);
            var trainingZoneData = new TrainingZoneDataSelector(session, metrics, vtMetrics, maximalData.Values);

            // The intensity type stays null when there is no plan or for resting tests, and is
            // passed to the export plots.
            ProtocolIntensityType? intensityType = null;
            if (session.ProtocolPlan != null && planType != ProtocolPlanType.RestingTest)
            {
                intensityType = session.ProtocolPlan.IntensityType;
            }

            var annotations = new List<IPlotAnnotation>();
            var vt1Color = RGBAColor.FromUint(0xFF909090);
            var vt2Color = RGBAColor.FromUint(0xFF808080);

            // A threshold whose time is zero is treated as not located and gets no vertical line.
            if (trainingZoneData.VT1 != null)
            {
                if (!trainingZoneData.VT1.Value.TimeInSeconds.IsZero())
                {
                    annotations.Add(new PlotVerticalLineAnnotation() { X = trainingZoneData.VT1.Value.TimeInSeconds, Label = "VT 1", LineColor = vt1Color, TextLinePosition = 0.9 });
                }
            }

            if (trainingZoneData.VT2 != null)
            {
                if (!trainingZoneData.VT2.Value.TimeInSeconds.IsZero())
                {
                    annotations.Add(new PlotVerticalLineAnnotation() { X = trainingZoneData.VT2.Value.TimeInSeconds, Label = "VT 2", LineColor = vt2Color, TextLinePosition = 0.9 });
                }
            }

            // The VO2 max line needs both a non-zero value and a non-zero time. For example, with
            // VT2 at 600 s and an edited maximum at 540 s, showMaximal turns false and no line is
            // drawn; an unedited maximum that passes both checks is always shown, using the VT1
            // colour.
            if (!maximalData.Values.Vo2.Value.IsZero())
            {
                if (!maximalData.Values.Vo2.TimeInSeconds.IsZero())
                {
                    var showMaximal = true;
                    if (maximalData.Values.IsEdited)
                    {
                        // If the max has been edited in hindsight, only show it when it lies after the thresholds
                        if (trainingZoneData.VT1 != null)
                        {
                            if (maximalData.Values.Vo2.TimeInSeconds < trainingZoneData.VT1.Value.TimeInSeconds)
                            {
                                showMaximal = false;
                            }
                        }

                        if (trainingZoneData.VT2 != null)
                        {
                            if (maximalData.Values.Vo2.TimeInSeconds < trainingZoneData.VT2.Value.TimeInSeconds)
                            {
                                showMaximal = false;
                            }
                        }
                    }
                    if (showMaximal)
                    {
                        annotations.Add(new PlotVerticalLineAnnotation() { X = maximalData.Values.Vo2.TimeInSeconds, Label = "VO2 max", LineColor = vt1Color, TextLinePosition = 1.0 });
                    }
                }
            }


            var plots = plotFactory.CreateExportPdfPlots(averageDataSet.DataSet, rawDataSet.DataSet, measurementStatistics.Data, intensityType, annotations);
            // The current session comes first and carries the threshold data; each comparison
            // session follows with its metrics and with ThresholdMetrics left null.
            var data = new List<PerformancePlotData>();
            if (metrics != null && trainingZoneData != null)
            {
                data.Add(new PerformancePlotData() { Metrics = metrics, ThresholdMetrics = trainingZoneData });
                foreach (var comparsion in sessionsToCompare)
                {
                    data.Add(new PerformancePlotData() { Metrics = comparsion.Metrics, ThresholdMetrics = null });
                }
            }

            var performancePlots = plotFactory.CreatePerformancePlots(data);

            // The builder receives the factories and data sets before any page is added. The main
            // step-test page comes first, then the explainer page, then the export plots,
            // performance plots, session-mark tables and device information as item pages, which
            // are added only when at least one item was created.
            var builder = new PdfBuilder();
            builder.Name(DefaultReportFactory.PrimaryPdfReportName);
            builder.Factory(pdfFactory);
            builder.PlotFactory(plotFactory);
            builder.ReportImageFactory(imageFactory);
            builder.Session(session);
            builder.AveragedData(averageDataSet.DataSet);
            builder.RawData(rawDataSet.DataSet);
            builder.ProtocolData(acutalData);
            builder.AddPage(new PdfPageStepTest(settings, session, averageDataSet.DataSet, rawDataSet.DataSet, acutalData, measurementStatistics.Data, metrics, trainingZoneData, maximalData));
            builder.AddPage(new PdfPageStepTestExplainer(settings, session, averageDataSet.DataSet, rawDataSet.DataSet, acutalData, metrics));
            var pdfGraphItems = new List<PdfItem>();
            pdfGraphItems.AddRange(builder.CreateGraphItems(plots));
            pdfGraphItems.AddRange(builder.CreateGraphItems(performancePlots));
            pdfGraphItems.AddRange(builder.CreateSessionMarksTablesForPdf(session));
            pdfGraphItems.AddRange(builder.CreateDeviceInformationForPdf(session));
            if (pdfGraphItems.Any())
            {
                builder.AddPdfItemPages(pdfGraphItems, settings);
            }
            return new Pdf.PdfReportItem(builder.Create(), false);
        }


    }

    public class StepTestReportBuilder : BasicMeasurementReportBuilder
    {
        /// <summary>
        /// Builds the basic report first. When the analysis report is enabled, it then adds the
        /// step-test PDF with comparison data. When metric tables are enabled, it adds one table
        /// item per step-test table, which needs both step-test and threshold metrics in the
        /// package.
        /// </summary>
        public override Model.Report Create(IReportBuilderProgress progress)
        {
            var settings = GetSettings();
            var package = CreateReportAnalysisPackage(settings);
            var report = CreateBasicReport(settings, package, progress);

            if (settings.IncludeAnalysisReport)
            {
                var sessionsForComparison = new List<StepTestSessionData>();
                if (_sessionsToCompare != null)
                {
                    foreach (var session in _sessionsToCompare)
                    {
                        // Comparison sessions for which no step-test metrics can be computed are
                        // dropped, not added with null metrics.
                        var metric = CreateMetricsForComparsion(session, _convertTable);
                        if (metric != null)
                        {
                            sessionsForComparison.Add(new StepTestSessionData() { Session = session, Metrics = metric });
                        }
                    }
                }


                report.Add(StepTestPdfBuilder.Create(_pdfFactory, _plotfactory, _imageFactory, settings, package, _session, sessionsForComparison));
            }

            if (settings.IncludeReportMetricTables)
            {
                var metrics = package.FindByType<StepTestMetrics>();
                var thresholds = package.FindByType<VentilatoryThresholdMetrics>();
                if (metrics != null && thresholds != null)
                {
                    var metricTables = StepTestMetricsTableBuilder.Create(_session, metrics, thresholds);
                    foreach (var table in metricTables)
                    {
                        report.Add(new TableReportItem(table, _tableEncoder, false));
                    }
                }
            }

            return report;
        }

        /// <summary>
        /// The step-test study is added only when a section that reads its metrics is enabled:
        /// summary, analysis report, metric tables or plots.
        /// </summary>
        protected override AnalysisPackage CreateReportAnalysisPackage(Model.ReportSettings settings)
        {
            var package = base.CreateReportAnalysisPackage(settings);
            if (settings.IncludeSummary || settings.IncludeAnalysisReport || settings.IncludeReportMetricTables || settings.IncludePlots)
            {
                StepTestStudy.Create(package, _session);
            }

            return package;
        }

        /// <summary>
        /// Adds the base plots, then performance plots for this session alone, with no threshold
        /// data.
        /// </summary>
        protected override void AddPlots(Model.Report report, Model.ReportSettings settings, AnalysisPackage package, IMeasurementSession session)
        {
            base.AddPlots(report, settings, package, session);
            var metrics = package.FindByType<StepTestMetrics>();
            if (metrics != null)
            {
                var data = new PerformancePlotData[] {
                    new PerformancePlotData(){ Metrics = metrics, ThresholdMetrics = null},};
                var plots = _plotfactory.CreatePerformancePlots(data);
                foreach (var plot in plots)
                {
                    report.Add(new ReportItems.Plot.PlotReportItem(plot, "", false));
                }
            }
        }

        // Mainly used for testing the metric and actual data is correct
        public AnalysisPackage CreateMetrics(IReportBuilderProgress progress)
        {
            var settings = GetSettings();
            var package = CreateReportAnalysisPackage(settings);
            CreateBasicReport(settings, package, progress);
            StepTestStudy.Create(package, _session);

            return package;
        }

        /// <summary>
        /// Computes step-test metrics for another session by running a fresh builder over it with 1
        /// s averaging, smoothed data enabled, and the summary, analysis report and data tables
        /// turned off, then reads the metrics from its package. Returns null when the study
        /// produced none.
        /// </summary>
        private StepTestMetrics CreateMetricsForComparsion(IMeasurementSession session, MeasurementUnitConvertTable convertTable)
        {

            var builder = new StepTestReportBuilder();
            builder.AverageInterval(TimeSpan.FromSeconds(1.0));
            builder.MeasurementUnitTable(convertTable);
            builder.Session(session);
            builder.MeasurementFactory(new CYMENIA.Common.Reporting.Model.ReportingMeasurementFactory());
            builder.IncludeAnalysisReport(false);
            builder.IncludeSummary(false);
            builder.IncludeAveragedMeasurementsTables(false);
            builder.IncludeRawMeasurementsTables(false);
            builder.IncludeProtocolDataTables(false);
            builder.IncludeDeviceDiagnosticsTables(false);
            builder.IncludeSessionDiagnosticsTables(false);
            builder.IncludeSessionMarksTables(false);
            builder.IncludeSmoothData(true);
            var package = builder.CreateMetrics(null);

            return package.FindByType<StepTestMetrics>();
        }

    }

}
