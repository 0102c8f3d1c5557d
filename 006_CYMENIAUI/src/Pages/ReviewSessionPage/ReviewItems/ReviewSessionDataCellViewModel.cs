/*
 * Wraps one report plot as a review cell: the cell's model is the plot's OxyPlot PlotModel,
 * restyled whenever that model changes, plus a list of min, max and average statistics built from
 * each measurement series. A command opens a full-page plot review for the same session.
 * MeasurementStatisticViewModel turns a single plot item into a title and a statistics line.
 */
using System;
using System.Threading.Tasks;
using System.Linq;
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
using CYMENIA.Common.Data.TypeExtensions;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems
{
    public class ReviewSessionDataCellViewModel : ViewModel<PlotModel>
    {
        private readonly Session _session;

        private IPlot _plot;

        /// <summary>
        /// Plots that are not IOxyPlot give a null model, which leaves the cell without a PlotModel
        /// and makes the review command return at once.
        /// </summary>
        public ReviewSessionDataCellViewModel(Session session, IPlot plot) : base((plot as IOxyPlot)?.Plot)
        {
            _session = session;
            _plot = plot;
            ReviewPlotGraphCommand = new AsyncCommand(OnReviewPlotGraphAsync);
            Statistics = new List<MeasurementStatisticViewModel>();

            // Only measurement plots contribute statistics; other plots leave the list empty.
            if (plot is IMeasurementPlot measurementPlot)
            {
                foreach (var item in measurementPlot.PlotItems)
                {
                    Statistics.Add(new MeasurementStatisticViewModel(item));
                }
            }
        }

        public IBaseCommand ReviewPlotGraphCommand {get;}

        public List<MeasurementStatisticViewModel> Statistics {get;}

        protected override void OnModelChanged(PlotModel newModel, PlotModel oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            if (newModel != null)
            {
                // Each new model gets a thin light gray border, automatic margins from NaN and
                // light gray tick lines on every axis, before GraphHelper sets the axis colors.
                newModel.PlotAreaBorderThickness = new OxyThickness(1u);
                newModel.PlotAreaBorderColor = OxyColors.LightGray;
                newModel.PlotMargins = new OxyThickness(double.NaN);
                foreach (var axis in newModel.Axes)
                {
                    axis.TicklineColor = OxyColors.LightGray;
                }

                GraphHelper.SetAxisColorForUI(newModel, true, false);
            }
        }

        private async Task OnReviewPlotGraphAsync()
        {
            if (Model == null)
            {
                return;
            }

            // The detail page is built from PlotModelCopy() together with the cell's session and
            // pushed on this view model's navigation.
            var pageModel = new ReviewPlotGraphPageModel(Model.PlotModelCopy());
            var page = new Pages.ReviewSessionPage.ReviewPlotGraph.ReviewPlotGraphPage(_session, pageModel);
            await NavigationUtil.PushAsync(GetNavigation(), page);
        }
    }

    public class MeasurementStatisticViewModel
    {
        public MeasurementStatisticViewModel(MeasurementPlotItem value)
        {
            var measurementType = value.Identifier.Type;
            var shortName = MeasurementTypeNames.ShortDisplayName(value.Identifier);
            var deviceName = MeasurementTypeDeviceType.GetUserFriendlyMeasurementTypeName(value.Identifier.Type);
            var shortLabel = MeasurementUnitNames.GetShortLabel(value.Units);
            // Units are bracketed only when a label exists and differs from the device-type name;
            // an empty label leaves a trailing space in the title.
            if (!string.IsNullOrEmpty(shortLabel) && shortLabel != deviceName)
            {
                shortLabel = "[" + shortLabel + "]";
            }
            var maxValue = MeasurementTypeStringFormat.FormattedValue(measurementType, value.Statistics.Max);
            var minValue = MeasurementTypeStringFormat.FormattedValue(measurementType, value.Statistics.Min);
            var avgValue = MeasurementTypeStringFormat.FormattedValue(measurementType, value.Statistics.Avg);

            // Example: with short name "X" and units "u", a differing device name gives "X [u]",
            // while an equal one gives "X - X [u]".
            if (deviceName != shortName)
            {
                Title = $"{shortName} {shortLabel}";
            }
            else
            {
                Title = $"{deviceName} - {shortName} {shortLabel}";
            }

            Details = $"Min: {minValue}   Max: {maxValue}   Avg: {avgValue}";
        }

        public string Title { get; }
        public string Details { get; }
    }
}
