using System;

using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Data.DataBoards;
using CYMENIA.UI.Controls.Databoard;

namespace CYMENIA.UI.Controls.Databoard
{
    /// <summary>
    /// Protocol Databoard View
    /// </summary>
    public class ProtocolDataboardViewModel : DataboardViewModel
    {
        /// <summary>
        /// Create a new instance of a ProtocolDataboardViewModel.
        /// </summary>
        /// <param name="databoard">The databoard model for this widget.</param>
        public ProtocolDataboardViewModel(CYMENIA.Data.DataBoards.Databoard databoard)
            : base(databoard)
        {
        }

        /// <summary>
        /// Setup the plots to share the scale, master/linked axis.
        /// </summary>
        /// <param name="newModel">The newModel</param>
        /// <param name="oldModel">The oldModel</param>
        protected override void OnModelChanged(CYMENIA.Data.DataBoards.Databoard newModel, CYMENIA.Data.DataBoards.Databoard oldModel)
        {
            // The tile lookups below run only after the base handler has processed the new model.
            base.OnModelChanged(newModel, oldModel);

            if (newModel != null)
            {
                // Setup the plots to share the scale, master/linked axis.
                var vO2 = FindTile(DataboardTileType.Plot, Common.Data.MeasurementType.VO2) as DataboardTilePlotViewModel;
                // If either plot of the VO2/CymeNia pair is missing, both variables are replaced. A
                // lone VO2 plot is therefore never paired with a METs plot.
                var cymeNia = FindTile(DataboardTileType.Plot, Common.Data.MeasurementType.CymeNia) as DataboardTilePlotViewModel;
                if (vO2 == null || cymeNia == null)
                {
                    vO2 = FindTile(DataboardTileType.Plot, Common.Data.MeasurementType.VO2mmkg) as DataboardTilePlotViewModel;
                    cymeNia = FindTile(DataboardTileType.Plot, Common.Data.MeasurementType.METs) as DataboardTilePlotViewModel;
                }

                // Linking happens only when both tiles of one pair exist. Otherwise every plot
                // keeps scaling its own Y axis.
                if (vO2 != null && cymeNia != null)
                {
                    // The first tile stops scaling its own Y axis and takes its scale from the
                    // master tile.
                    vO2.ScaleYAxis = false;
                    vO2.MasterTile = cymeNia;
                    cymeNia.LinkedTile = vO2;

                    // The master is scaled from its own measurement. The linked tile has Y scaling
                    // switched off.
                    cymeNia.ScaleSeriesYAxis(cymeNia.Model.MeasurementIdentifier);
                }
            }
        }

        /// <summary>
        /// Create an <see cref="DataboardTileViewModel"/> for this databoard tile.
        /// </summary>
        /// <param name="databoardTile">The databoard tile model.</param>
        /// <returns>Returns an <see cref="DataboardTileViewModel"/> for this tile.</returns>
        protected override DataboardTileViewModel CreateTileViewModel(DataboardTile databoardTile)
        {
            switch (databoardTile.Type)
            {
                case DataboardTileType.Plot:
                    {
                        // Every plot tile shows a visible span of 60 and has its Y axis hidden.
                        var viewModel = new DataboardTilePlotViewModel(databoardTile)
                        {
                            VisibleTimespanPerTile = 60,
                            YAxisVisible = false,
                        };

                        // Only the four oxygen-uptake plots show the time-span label on the X
                        // axis.
                        switch (databoardTile.MeasurementType)
                        {
                            case Common.Data.MeasurementType.VO2:
                            case Common.Data.MeasurementType.CymeNia:
                            case Common.Data.MeasurementType.VO2mmkg:
                            case Common.Data.MeasurementType.METs:
                                viewModel.XAxisTimeSpanLabelVisible = true;
                                break;
                            default:
                                viewModel.XAxisTimeSpanLabelVisible = false;
                                break;
                        }

                        return viewModel;
                    }
                case DataboardTileType.Label:
                    {
                        var viewModel = new DataboardTileLabelViewModel(databoardTile);

                        var color = databoardTile.MeasurementIdentifier.Color();
                        // VO2 and VO2mmkg labels keep their default text colour when created.
                        // OnUpdateTheme gives every label, these included, its measurement colour.
                        if (databoardTile.MeasurementType != Common.Data.MeasurementType.VO2 && databoardTile.MeasurementType != Common.Data.MeasurementType.VO2mmkg)
                        {
                            // The value and the label text share one colour, built from the
                            // measurement colour's red, green and blue parts.
                            viewModel.ValueTextColor = viewModel.LabelTextColor = Xamarin.Forms.Color.FromRgb((int)color.Red, (int)color.Green, (int)color.Blue);
                        }

                        viewModel.UnitsVisible = false;

                        return viewModel;
                    }
                default:
                    // Only plot and label tiles are supported. Any other tile type throws.
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// The theme has been updated, so update tile colors.
        /// </summary>
        protected override void OnUpdateTheme()
        {
            if (Tiles == null)
                return;

            foreach (var tile in Tiles)
            {
                // Disposed tiles and tiles without a model are skipped.
                if (tile.IsDisposed || tile.Model == null)
                    continue;

                // Label tiles are recoloured here, and the continue below keeps their own
                // OnUpdateTheme from running.
                if (tile.Model.Type == DataboardTileType.Label)
                {
                    var viewModel = (DataboardTileLabelViewModel)tile;

                    var color = tile.Model.MeasurementIdentifier.Color();
                    viewModel.ValueTextColor = viewModel.LabelTextColor = Xamarin.Forms.Color.FromRgb((int)color.Red, (int)color.Green, (int)color.Blue);

                    viewModel.UnitsVisible = false;
                    continue;
                }
                tile.OnUpdateTheme();
            }
        }
    }
}
