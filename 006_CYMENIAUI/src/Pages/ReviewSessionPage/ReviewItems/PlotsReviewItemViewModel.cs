/*
 * Builds the plots for a session review by running the default report builder with every section
 * except plots switched off, then wrapping each OxyPlot-based plot in a cell view model. Loading
 * awaits the session's athlete, wraps organization, athlete, meta and data in a reporting session,
 * configures the builder, creates the report and filters its items twice: first to plot report
 * items, then to plots that implement IOxyPlot. The finished list replaces Items in one assignment
 * followed by a change notification.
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
using System.Collections.Generic;
using CYMENIA.OxyPlot;
using CYMENIA.Common.Util;
using OxyPlot;
using CYMENIA.UI.Controls;
using CYMENIA.Common.Data;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class PlotsReviewItemViewModel : ReviewItemViewModel
    {
        public PlotsReviewItemViewModel(Session session)
            : base(session)
        {
        }

        public List<ViewModel<PlotModel>> Items { get; private set; }

        protected override async Task OnLoadAsync()
        {
            var athlete = await Model.FindAthleteForSessionAsync();
            var session = new ReportingSessionModel(Model.OrganizationForSession, athlete, Model.Meta, Model.Data);

            var builder = DefaultReportFactory.CreateBuilder(session);
            // Measurements are averaged over one-second intervals for the plotted series.
            builder.AverageInterval(TimeSpan.FromSeconds(1.0));
            builder.MeasurementUnitTable(Data.Reporting.SessionReportHelper.CreateUnitConversionTable());
            builder.Session(session);
            builder.MeasurementFactory(new ReportingMeasurementFactory());

            var plotFactory = DefaultServiceLocator.Get<IMeasurementPlotFactory>();
            builder.PlotFactory(plotFactory);

            builder.IncludeAnalysisReport(false);
            builder.IncludeSummary(false);
            builder.IncludeAveragedMeasurementsTables(false);
            builder.IncludeRawMeasurementsTables(false);
            builder.IncludeProtocolDataTables(false);
            builder.IncludeDeviceDiagnosticsTables(false);
            builder.IncludeSessionDiagnosticsTables(false);
            builder.IncludeSessionMarksTables(false);
            builder.IncludePlots(true);

            var items = new List<IPlot>();

            var report = builder.Create(null);
            foreach (var item in report.Items)
            {
                var reportItem = item as PlotReportItem;
                if (reportItem != null)
                {
                    items.Add(reportItem.Content);
                }
            }

            var viewmodels = new List<ViewModel<PlotModel>>();
            // Plots not implementing IOxyPlot are dropped here, since the cell view model takes
            // its PlotModel from IOxyPlot.
            foreach (var item in items)
            {
                if (item is IOxyPlot)
                {
                    viewmodels.Add(new ReviewSessionDataCellViewModel(Model, item));
                }
            }

            // Items has a private setter that raises nothing, so the view learns of the new list
            // only through the explicit RaisePropertyChanged below.
            Items = viewmodels;
            RaisePropertyChanged(nameof(Items));
        }
    }
}
