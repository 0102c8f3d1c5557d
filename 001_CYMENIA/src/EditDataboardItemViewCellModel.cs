/*
 * Builds one row of the databoard editor for a single measurement. The row has a readable title
 * and two tile view models, one for the label tile and one for the plot tile, and both share the
 * parent page model and measurement id. Synthetic measurement types get the plot switch turned
 * off.
 */
using System;
using CYMENIA.Util;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.UI.Pages.RecordPage.Databoard.EditDataboard;
using CYMENIA.Data.DataBoards;

namespace CYMENIA
{
    public class EditDataboardItemViewCellModel : BaseObservableObject
    {
        private EditDataboardPageModel _parentModel;
        private MeasurementIdentifier _measurementId;

        public EditDataboardItemViewCellModel(EditDataboardPageModel parentModel, MeasurementIdentifier measurementId,
            DataboardTile labelTile, DataboardTile plotTile)
        {
            _parentModel = parentModel;
            _measurementId = measurementId;
            Title = _measurementId.Type.GetUserFriendlyMeasurementTypeName(_measurementId.Channel);

            // A null tile makes that tile model start with its switch off.
            LabelTileItem = new TileItemViewModel(parentModel, measurementId, DataboardTileType.Label, labelTile);
            PlotTileItem = new TileItemViewModel(parentModel, measurementId, DataboardTileType.Plot, plotTile);
            IsLabelEnabled = true;
            // Both switches start enabled; only the synthetic check below turns plotting off, and
            // labels stay available for every type.
            IsPlotEnabled = true;
            
            if(measurementId.Type.IsSyntheticMeasurement())
            {
                IsPlotEnabled = false;
            }
        }

        public string Title { get; private set; }

        public TileItemViewModel LabelTileItem { get; private set; }

        public TileItemViewModel PlotTileItem { get; private set; }

        public bool IsLabelEnabled { get; set; }

        public bool IsPlotEnabled { get; set; }
    }
}
