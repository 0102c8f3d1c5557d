/*
 * Builds the row model for one measurement on the databoard edit page, pairing a label-tile toggle
 * with a plot-tile toggle. Both tile models get the same parent page model and measurement
 * identifier, so switching either one creates or removes tiles through that parent. Both switches
 * start enabled, except that plot is disabled for synthetic measurement types.
 */
using System;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Data.DataBoards;
using CYMENIA.UI.Pages.RecordPage.Databoard.EditDataboard;

namespace CYMENIA
{
    public class EditDataboardItemViewCellModel : BaseObservableObject
    {
        private readonly EditDataboardPageModel _parentModel;
        private readonly MeasurementIdentifier _measurementId;

        public EditDataboardItemViewCellModel(EditDataboardPageModel parentModel, MeasurementIdentifier measurementId, DataboardTile labelTile, DataboardTile plotTile)
        {
            _parentModel = parentModel;
            _measurementId = measurementId;
            // The display title is derived from the measurement type together with its channel.
            Title = _measurementId.Type.GetUserFriendlyMeasurementTypeName(_measurementId.Channel);
            LabelTileItem = new TileItemViewModel(parentModel, measurementId, DataboardTileType.Label, labelTile);
            PlotTileItem = new TileItemViewModel(parentModel, measurementId, DataboardTileType.Plot, plotTile);
            IsLabelEnabled = true;
            IsPlotEnabled = true;

            // Synthetic measurement types get no plot option, while their label option stays
            // enabled.
            if (measurementId.Type.IsSyntheticMeasurement())
            {
                IsPlotEnabled = false;
            }
        }

        public string Title { get; }

        public TileItemViewModel LabelTileItem { get; }

        public TileItemViewModel PlotTileItem { get; }

        /// <summary>
        /// These are plain auto-properties, so changing them after construction raises no change
        /// notification.
        /// </summary>
        public bool IsLabelEnabled { get; set; }

        public bool IsPlotEnabled { get; set; }
    }
}
