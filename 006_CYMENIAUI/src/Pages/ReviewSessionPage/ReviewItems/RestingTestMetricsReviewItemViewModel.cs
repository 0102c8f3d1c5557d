/*
 * Computes resting metabolic test metrics for a session and exposes four of them, resting heart
 * rate, RMR, metabolism percentage and body mass index, as ReportMetricViewModel rows. Loading
 * wraps the session and its athlete in a reporting session, configures an RMR report builder with
 * all tables and summaries off, and asks it for metrics rather than a full report. Numeric values
 * are set first and then replaced by the metrics formatter's strings. Without a session model
 * every value is set to 0, which displays as "-".
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using CYMENIA.Common.Analysis;
using CYMENIA.Common.Analysis.Studies;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting.Reports;
using CYMENIA.Common.Reporting;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.ReportItems.Plot;
using CYMENIA.OxyPlot;
using CYMENIA.Common.Util;
using CYMENIA.Common.Analysis.Studies.Rmr;
using CYMENIA.Common.Reporting.Reports.RmrReport;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class RestingTestMetricsReviewItemViewModel : ReviewItemViewModel
    {
        public RestingTestMetricsReviewItemViewModel(Session session)
            : base(session)
        {
            // The rows exist from construction and the properties are get-only, so loading only
            // updates these same objects in place.
            RestingHeartRate = new ReportMetricViewModel("Resting Heart Rate", "bpm", "#.##");
            RestingEnergyExpenditure = new ReportMetricViewModel("RMR", "kcal/day", "#.##");
            Metabolism = new ReportMetricViewModel("Metabolism", "%", "#.##");
            BodyMassIndex = new ReportMetricViewModel("Body Mass Index", "", "#.##");
        }

        public ReportMetricViewModel RestingEnergyExpenditure { get; }

        public ReportMetricViewModel Metabolism { get; }

        public ReportMetricViewModel RestingHeartRate { get; }

        public ReportMetricViewModel BodyMassIndex { get; }

        protected override async Task OnLoadAsync()
        {
            if (Model != null)
            {
                var athlete = await Model.FindAthleteForSessionAsync();
                var session = new ReportingSessionModel(Model.OrganizationForSession, athlete, Model.Meta, Model.Data);

                var builder = new RmrReportBuilder();
                builder.AverageInterval(TimeSpan.FromSeconds(1.0));
                builder.MeasurementUnitTable(Data.Reporting.SessionReportHelper.CreateUnitConversionTable());
                builder.Session(session);
                builder.MeasurementFactory(new ReportingMeasurementFactory());
                builder.PlotFactory(DefaultServiceLocator.Get<IMeasurementPlotFactory>());
                builder.IncludeAnalysisReport(false);
                builder.IncludeSummary(false);
                builder.IncludeAveragedMeasurementsTables(false);
                builder.IncludeRawMeasurementsTables(false);
                builder.IncludeProtocolDataTables(false);
                builder.IncludeDeviceDiagnosticsTables(false);
                builder.IncludeSessionDiagnosticsTables(false);
                builder.IncludeSessionMarksTables(false);

                // When CreateMetrics returns null the rows keep whatever values and text they
                // already had.
                var metrics = builder.CreateMetrics(null);
                if (metrics != null)
                {
                    RestingHeartRate.Value = metrics.RestingHr;
                    RestingEnergyExpenditure.Value = metrics.Ree;
                    Metabolism.Value = metrics.ReeVsPopulation;
                    BodyMassIndex.Value = metrics.Bmi;

                    // This must follow the Value assignments: each Value setter rewrites
                    // FormattedValue, so reversing the order would let the setters overwrite the
                    // formatter's strings.
                    var formatter = new RmrMetricsFormatter(metrics);
                    RestingHeartRate.FormattedValue = formatter.RestingHrString;
                    RestingEnergyExpenditure.FormattedValue = formatter.ReeString;
                    Metabolism.FormattedValue = formatter.ReeVsPopulationString;
                    BodyMassIndex.FormattedValue = formatter.BmiString;
                }
            }
            else
            {
                // A row whose Value is already 0 is not reformatted, so its text stays as it was.
                RestingHeartRate.Value = 0;
                RestingEnergyExpenditure.Value = 0;
                Metabolism.Value = 0;
                BodyMassIndex.Value = 0;
            }
        }
    }
}
