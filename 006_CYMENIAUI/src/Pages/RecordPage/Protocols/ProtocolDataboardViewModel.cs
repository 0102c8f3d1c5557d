/*
 * Specialises databoard tiles for a protocol. Label tiles show received values without units and,
 * for most measurements, in the measurement's colour. Plot tiles show a window of 60 with the Y
 * axis hidden. When a new model arrives, one plot is made the slave of another so both share the
 * master's Y scale. The first choice is heart rate under oxygen consumption by weight; the
 * fallback is oxygen consumption by weight under absolute oxygen consumption. Theme updates
 * recolour every label tile and pass other tiles to their own OnUpdateTheme.
 */
using System;
using Xamarin.Forms;
using Xamarin.Essentials;

using CYMENIA.BaseTypes;
using CYMENIA.Data.DataBoards;
using CYMENIA.IO.Bluetooth;
using CYMENIA.UI.Controls.Carousel;
using CYMENIA.Util;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;

namespace CYMENIA.UI.Pages.RecordPage.Protocols
{
    using Databoard = CYMENIA.Data.DataBoards.Databoard;

    /// <summary>
    /// Databoard view model for a test protocol: builds label and plot tiles and pairs the
    /// heart-rate and PeldeTix plots so they share one axis scale.
    /// </summary>
    class ProtocolDataboardViewModel : DataboardViewModel
    {
        public ProtocolDataboardViewModel(Databoard databoard)
            : base(databoard)
        {
        }

        protected override void OnModelChanged(Databoard newModel, Databoard oldModel)
        {
            // The base handler runs first; the pairing below then looks up tiles with FindTile.
            base.OnModelChanged(newModel, oldModel);

            if (newModel != null)
            {
                var tilePlotHrViewModel = FindTile(DataboardTileType.Plot, MeasurementType.HeartRate) as DataboardTilePlotViewModel;
                var tilePlotVo2ViewModel = FindTile(DataboardTileType.Plot, MeasurementType.OxygenConsumptionByWeight) as DataboardTilePlotViewModel;

                // If either first-choice plot is missing, both lookups are redone. The variable
                // named for heart rate then holds the oxygen-consumption-by-weight plot, which
                // becomes the slave of the absolute oxygen-consumption plot.
                if (tilePlotHrViewModel == null || tilePlotVo2ViewModel == null)
                {
                    tilePlotHrViewModel = FindTile(DataboardTileType.Plot, MeasurementType.OxygenConsumptionByWeight) as DataboardTilePlotViewModel;
                    tilePlotVo2ViewModel = FindTile(DataboardTileType.Plot, MeasurementType.OxygenConsumption) as DataboardTilePlotViewModel;
                }

                // If neither pair is complete, no tiles are linked and each plot keeps its own
                // scaling.
                if (tilePlotHrViewModel != null && tilePlotVo2ViewModel != null)
                {
                    // The slave stops scaling its own Y axis and records its master. The master
                    // records the slave as its linked tile and then rescales for its own series
                    // with the link in place.
                    tilePlotHrViewModel.ScaleYAxis = false;
                    tilePlotHrViewModel.MasterTile = tilePlotVo2ViewModel;

                    tilePlotVo2ViewModel.LinkedTile = tilePlotHrViewModel;
                    tilePlotVo2ViewModel.ScaleSeriesYAxis(tilePlotVo2ViewModel.Model.MeasurementIdentifier);
                }
            }
        }

        protected override DataboardTileViewModel CreateTileViewModel(DataboardTile databoardTile)
        {
            // Only Label and Plot tiles are supported; any other type throws
            // NotSupportedException.
            switch (databoardTile.Type)
            {
                case DataboardTileType.Label:
                    var viewModel = new DataboardTileLabelViewModel(databoardTile, DataboardValueMode.Received);
                    // The colour is computed for every label, but only the default branch uses it.
                    var color = databoardTile.MeasurementIdentifier.Color();

                    // Oxygen consumption by weight, heart rate and elapsed labels keep the default
                    // text colours.
                    switch(databoardTile.MeasurementType)
                    {
                        case MeasurementType.OxygenConsumptionByWeight:
                        case MeasurementType.HeartRate:
                        case MeasurementType.Elapsed:
                            break;

                        default:
                            // The int overload of FromRgb takes channels from 0 to 255, and the
                            // cast truncates any fraction, so 200.7 becomes 200.
                            viewModel.ValueTextColor = viewModel.LabelTextColor = Color.FromRgb((int)color.Red, (int)color.Green, (int)color.Blue);
                            break;
                    }

                    // Units are hidden on every label tile, whatever its measurement.
                    viewModel.UnitsVisible = false;
                    return viewModel;

                case DataboardTileType.Plot:
                    var tileViewModel = new DataboardTilePlotViewModel(databoardTile);

                    tileViewModel.VisibleTimespanPerTile = 60;
                    tileViewModel.YAxisVisible = false;

                    // Only the listed measurements show the time-span label on the X axis; all
                    // others hide it.
                    switch (databoardTile.MeasurementType)
                    {
                        case MeasurementType.HeartRate:
                        case MeasurementType.OxygenConsumptionByWeight:
                        case MeasurementType.OxygenConsumption:
                        case MeasurementType.Elapsed:
                        case MeasurementType.RemainingStepTime:
                            tileViewModel.XAxisTimeSpanLabelVisible = true;
                            break;

                        default:
                            tileViewModel.XAxisTimeSpanLabelVisible = false;
                            break;
                    }

                    return tileViewModel;

                default:
                    throw new NotSupportedException();
            }
        }

        protected override void OnUpdateTheme()
        {
            // Returns without work before any tiles exist. Below, disposed or model-less tiles are
            // skipped so no colours are written to them.
            if (Tiles == null)
            {
                return;
            }

            foreach(var tileViewModel in Tiles)
            {
                if(tileViewModel.IsDisposed || tileViewModel.Model == null)
                {
                    continue;
                }

                switch(tileViewModel.Model.Type)
                {
                    case DataboardTileType.Label:
                        // Label tiles are created as DataboardTileLabelViewModel by
                        // CreateTileViewModel, and the as-cast depends on that.
                        var tileLabelViewModel = tileViewModel as DataboardTileLabelViewModel;
                        var color = tileViewModel.Model.MeasurementIdentifier.Color();

                        // Unlike creation, this recolours every label tile, including the three
                        // measurement types that CreateTileViewModel left in default colours.
                        tileLabelViewModel.ValueTextColor = tileLabelViewModel.LabelTextColor = Color.FromRgb((int)color.Red, (int)color.Green, (int)color.Blue);
                        tileLabelViewModel.UnitsVisible = false;
                        break;
                    default:
                        // Plot tiles and any other types apply the theme themselves.
                        tileViewModel.OnUpdateTheme();
                        break;
                }
            }
        }
    }
}
