/*
 * Builds a resting metabolic rate report on top of the basic measurement report. Create gets the
 * settings, builds the analysis package (with the RMR study added when any of three settings asks
 * for it) and creates the basic report. It then appends an analysis PDF and metric tables as the
 * settings request. CreateMetrics follows the same steps but returns only the metrics result.
 */
using CYMENIA.PDF;
using CYMENIA.Common.Data;
using CYMENIA.Common.DataProcessing;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Tables;
using CYMENIA.Common.Translation;
using CYMENIA.Common.Reporting.Pdf;
using CYMENIA.Common.Reporting.Tables;
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Analysis.Studies.Rmr;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.Reports.PdfPages;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Reporting.Reports.Tables;

namespace CYMENIA.Common.Reporting.Reports.RmrReport
{
    public class RmrReportBuilder : BasicMeasurementReportBuilder
    {
        public override Model.Report Create(IReportBuilderProgress progress)
        {
            var settings = GetSettings();
            var analysis = CreateReportAnalysisPackage(settings);
            var report = CreateBasicReport(settings, analysis, progress);
            if (settings.IncludeAnalysisReport)
            {
                // The PDF uses the same analysis package as the basic report, so both show the
                // same study results.
                report.Add(RmrPdfBuilder.Create(_pdfFactory, _plotfactory, _imageFactory, settings, analysis, _session));
            }
            if (settings.IncludeReportMetricTables)
            {
                // Create checks for a null result, so reports without an RMR metrics result just
                // skip the tables.
                var metrics = analysis.FindByType<RmrMetrics>(null);
                if (metrics != null)
                {
                    var tables = RmrMetricsTableBuilder.Create(_session, metrics);
                    foreach (var subTable in tables)
                    {
                        // Each sub-table becomes a separate report item, in the order the table
                        // builder returns them.
                        report.Add(new TableReportItem(subTable, _tableEncoder, false));
                    }
                }
            }
            return report;
        }


        protected override AnalysisPackage CreateReportAnalysisPackage(ReportSettings settings)
        {
            var result = base.CreateReportAnalysisPackage(settings);
            // The study is added only if the summary, the analysis PDF or the metric tables need
            // it.
            if (settings.IncludeSummary || settings.IncludeAnalysisReport || settings.IncludeReportMetricTables)
            {

                RmrStudy.Create(result, _session);

            }
            return result;
        }

        public RmrMetrics CreateMetrics(IReportBuilderProgress progress)
        {
            var settings = GetSettings();
            var analysis = CreateReportAnalysisPackage(settings);
            // The basic report is built only for its effect on the analysis package; the report
            // itself is discarded.
            CreateBasicReport(settings, analysis, progress);

            // Runs the study whatever the settings say, so metrics can be returned even when none
            // of the three flags is set. The result can still be null, as the null check in Create
            // allows.
            RmrStudy.Create(analysis, _session);
            return analysis.FindByType<RmrMetrics>(null);

        }
    }
}
