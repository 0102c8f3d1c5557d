/*
 * Builds the protocol page of the recording carousel: a view model that holds a tile grid, plus a
 * factory that lays out that grid according to the session's protocol plan. Create picks a resting
 * layout for RestingTest plans and a 12-by-15 exercise layout for every other plan type, or
 * returns null when there is no plan. Both layouts place fixed tiles first and then call an update
 * routine that swaps sensor-dependent tiles, found by string identifier, so the same routine can
 * be called again later on an existing board. The view model owns the grid's view model and
 * disposes it, and its single toolbar action opens session mark editing.
 */
using System;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data;
using CYMENIA.Data.DataBoards;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Carousel;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.UI.Pages.RecordPage.Databoard.EditSessionMarks;
using CYMENIA.UI.Pages.RecordPage.Summary;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Protocols
{
    using Databoard = CYMENIA.Data.DataBoards.Databoard;

    /// <summary>
    /// Carousel page that wraps one databoard view model and adds a toolbar action for editing
    /// marks on the running session.
    /// </summary>
    public class ProtocolCarouselViewModel : CarouselLayoutViewModel
    {
        /// <summary>
        /// The caller hands over ownership of databoardViewModel; it is disposed along with this
        /// view model.
        /// </summary>
        public ProtocolCarouselViewModel(DataboardViewModel databoardViewModel)
        {
            this.DataboardViewModel = databoardViewModel;

            // One toolbar item, Mark, wired to MarkSession_Clicked.
            this.ToolbarItems = new System.Collections.ObjectModel.ObservableCollection<ToolbarItem>()
            {
                new DynamicToolbarItem("Mark", null, MarkSession_Clicked)
                {
                    Priority = 0
                },
            };
        }

        /// <summary>
        /// Set only by the constructor and cleared on dispose, so it is null after disposal.
        /// </summary>
        public DataboardViewModel DataboardViewModel { get; private set; }

        #region Overrides

        /// <summary>
        /// The carousel lifecycle callbacks are overridden with empty bodies, so showing or hiding
        /// this page runs no extra work here.
        /// </summary>
        public override void Shown()
        {
        }

        public override void Showing()
        {
        }

        public override void Hidden()
        {
        }

        public override void Hiding()
        {
        }

        /// <summary>
        /// Opens the mark editor for the current session, or shows an alert when no session is
        /// running.
        /// </summary>
        private void MarkSession_Clicked()
        {
            // Does nothing while the finish-session page is on top of the navigation stack, so the
            // editor is not pushed over it.
            if (this.NavigationTop is FinishSessionPage)
                return;

            // The session is read at click time from the service locator rather than stored, so
            // the action follows whichever session is current when tapped.
            var recordSession = DefaultServiceLocator.Get<SessionManager>().CurrentSession;
            if (recordSession != null)
            {
                // The push is started without awaiting it; the click handler returns immediately.
                ThreadHelper.Forget( NavigationUtil.PushAsync(ViewModel.GetNavigation(), new EditSessionMarkPage(recordSession)) );
            }
            else
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("No Active Session", "Start a session to add marks.", "OK"));
            }
        }

        /// <summary>
        /// Runs base disposal first, then disposes the owned databoard view model and clears the
        /// reference; the null-conditional call lets a second dispose pass without touching it
        /// again.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            this.DataboardViewModel?.Dispose();
            this.DataboardViewModel = null;
        }

        #endregion
    }

    /// <summary>
    /// Builds carousel view models for a session's protocol plan and keeps the plan-dependent tiles
    /// in step with the connected sensors.
    /// </summary>
    public static class ProtocolCarouselViewModelFactory
    {
        #region Data

        /// <summary>
        /// Returns null for a null session or a session without a protocol plan, so callers must
        /// handle a missing protocol page.
        /// </summary>
        public static ProtocolCarouselViewModel Create(Session session)
        {
            if ((session != null) && session.HasProtocolPlan)
            {
                // RestingTest gets the small resting layout; every other plan type gets the
                // exercise layout, shaped by its intensity type and whether the plan has an
                // incline value.
                if (session.ProtocolPlan.Type == ProtocolPlanType.RestingTest)
                {
                    return CreateRestingProtocolView();
                }
                else
                {
                    return CreateProtocolView(session.ProtocolPlan.IntensityType, session.ProtocolPlan.HasInclineValue);
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Lays out a four-column resting board: each row adds up to four units, for example row 2
        /// is 1 + 2 + 1 wide at x = 0, 1 and 3.
        /// </summary>
        private static ProtocolCarouselViewModel CreateRestingProtocolView()
        {
            var databoard = new Databoard();
            // Tiles are display only; selection is switched off.
            databoard.CanSelectTiles = false;

            DataboardTile tile;

            // Timer
            var tileSetting = new DataboardTileSettings(
                new Size(2, 1), DataboardTileType.Label, MeasurementType.RemainingStepTime);
            // Here the AddTile result is not checked before the returned tile is positioned.
            databoard.AddTile(tileSetting, out tile);
            tile.Location = new Point(0.0, 0.0);

            tileSetting = new DataboardTileSettings(
                new Size(2, 1), DataboardTileType.Label, MeasurementType.PhaseType);
            databoard.AddTile(tileSetting, out tile);
            tile.Location = new Point(2.0, 0.0);

            // Minutes
            {
                tileSetting = new DataboardTileSettings(
                    new Size(1, 1), DataboardTileType.Label, MeasurementType.Ventilation);
                databoard.AddTile(tileSetting, out tile);
                tile.Location = new Point(0.0, 1.0);

                tileSetting = new DataboardTileSettings(
                    new Size(2, 1), DataboardTileType.Label, MeasurementType.OxygenConsumptionByWeight);
                databoard.AddTile(tileSetting, out tile);
                tile.Location = new Point(1.0, 1.0);

                // Fills the fourth cell of row 1, at (3, 1), with a gas label chosen by the sensor
                // check, completing the row of 1 + 2 + 1 units.
                UpdateRMRProtocolDataboard(databoard);
            }

            tileSetting = new DataboardTileSettings(
                new Size(1, 1), DataboardTileType.Label, MeasurementType.CarbonDioxideProduction);
            databoard.AddTile(tileSetting, out tile);
            tile.Location = new Point(0.0, 2.0);

            tileSetting = new DataboardTileSettings(
                new Size(2, 1), DataboardTileType.Label, MeasurementType.FractionOfExpiredCO2);
            databoard.AddTile(tileSetting, out tile);
            tile.Location = new Point(1.0, 2.0);

            tileSetting = new DataboardTileSettings(
                new Size(1, 1), DataboardTileType.Label, MeasurementType.RespiratoryExchangeRatio);
            databoard.AddTile(tileSetting, out tile);
            tile.Location = new Point(3.0, 2.0);

            return new ProtocolCarouselViewModel(new DataboardViewModel(databoard));
        }

        /// <summary>
        /// Lays out the exercise board on a 12-by-15 grid: each row band fills 12 columns, and the
        /// bands at rows 0, 1, 3, 7 and 11 end at 11 + 4 = 15.
        /// </summary>
        private static ProtocolCarouselViewModel CreateProtocolView(ProtocolIntensityType intensityType, bool showIncline)
        {
            var databoard = new Databoard(12, 15);
            databoard.CanSelectTiles = false;

            DataboardTile tile = null;

            // Defaults apply to every intensity type except Speed, which swaps in a different set
            // of three measurements.
            MeasurementType left = MeasurementType.FatOxidation;
            MeasurementType right = MeasurementType.CyclingPower;
            MeasurementType plot = MeasurementType.HeartRate;

            if (intensityType == ProtocolIntensityType.Speed)
            {
                left = MeasurementType.CarbohydrateOxidation;
                plot = MeasurementType.OxygenConsumptionByWeight;
                right = MeasurementType.OxygenConsumptionCalorie;
            }

            int row = 0;

            // Timer
            if (databoard.AddTile(new DataboardTileSettings(
                new Size(6, 1), DataboardTileType.Label, MeasurementType.RemainingStepTime), out tile))
            {
                tile.Location = new Point(0, row);
            }

            // Total Time
            if (databoard.AddTile(new DataboardTileSettings(
                new Size(6, 1), DataboardTileType.Label, MeasurementType.Elapsed), out tile))
            {
                tile.Location = new Point(6, row);
            }

            // Row 1 holds 2-high tiles, so the next band starts at row 3.
            row = 1;

            // Without incline the two measurements each take half the width (6 + 6); with incline
            // four 3-wide tiles share the 12 columns.
            if (!showIncline)
            {
                // Left Tile
                if (databoard.AddTile(new DataboardTileSettings(
                        new Size(6, 2), DataboardTileType.Label, left), out tile))
                {
                    tile.Location = new Point(0, row);
                }

                // Right Tile
                if (databoard.AddTile(new DataboardTileSettings(
                        new Size(6, 2), DataboardTileType.Label, right), out tile))
                {
                    tile.Location = new Point(6, row);
                }
            }
            else
            {
                // Incline
                if (databoard.AddTile(new DataboardTileSettings(
                        new Size(3, 2), DataboardTileType.Label, MeasurementType.Inclination), out tile))
                {
                    tile.Location = new Point(0, row);
                }

                // Speed
                if (databoard.AddTile(new DataboardTileSettings(
                        new Size(3, 2), DataboardTileType.Label, MeasurementType.Speed), out tile))
                {
                    tile.Location = new Point(3, row);
                }

                // Left Tile
                if (databoard.AddTile(new DataboardTileSettings(
                        new Size(3, 2), DataboardTileType.Label, left), out tile))
                {
                    tile.Location = new Point(6, row);
                }

                // Right Tile
                if (databoard.AddTile(new DataboardTileSettings(
                        new Size(3, 2), DataboardTileType.Label, right), out tile))
                {
                    tile.Location = new Point(9, row);
                }
            }

            row = 3;

            // The 8-by-4 plot draws both the left and right measurements as two series, beside a
            // 4-by-4 plot of the third measurement.
            if (databoard.AddTile(new DataboardTileSettings(
                new Size(8, 4), DataboardTileType.Plot, left, right), out tile))
            {
                tile.Location = new Point(0, row);
            }

            // CHO
            if (databoard.AddTile(new DataboardTileSettings(
                new Size(4, 4), DataboardTileType.Plot, plot), out tile))
            {
                tile.Location = new Point(8, row);
            }

            // Rows 7 to 10 are filled by UpdateProtocolDataboard, which sets its own row to 7.
            row = 7;

            // Must run after the fixed tiles so the sensor-dependent plot and labels go in the
            // band left free for them.
            UpdateProtocolDataboard(databoard);

            row = 11;

            var tileSetting = new DataboardTileSettings(
                new Size(8, 4), DataboardTileType.Plot, MeasurementType.CarbonDioxideProduction, MeasurementType.Ventilation);
            // Line width 2 matches the sensor-dependent plot added in UpdateProtocolDataboard.
            tileSetting.StrokeThickness = 2;
            if (databoard.AddTile(tileSetting, out tile))
            {
                tile.Location = new Point(0, row);
            }

            // Coke Image
            tileSetting = new DataboardTileSettings(
                new Size(4, 2), DataboardTileType.Label, MeasurementType.CarbonDioxideProduction);
            if (databoard.AddTile(tileSetting, out tile))
            {
                tile.Location = new Point(8, row);
            }

            tileSetting = new DataboardTileSettings(
                new Size(4, 2), DataboardTileType.Label, MeasurementType.Ventilation);
            if (databoard.AddTile(tileSetting, out tile))
            {
                // Two 2-high meters stacked at rows 11 and 13 sit beside the 4-high plot that
                // starts at row 11.
                tile.Location = new Point(8, row + 2);
            }

            // The exercise board is wrapped in a ProtocolDataboardViewModel, while the resting
            // board uses a plain DataboardViewModel.
            return new ProtocolCarouselViewModel(new ProtocolDataboardViewModel(databoard));
        }

        /// <summary>
        /// Toggles between views when a connector is plugged or unplugged.
        /// </summary>
        public static void UpdateProtocolDataboard(ProtocolPlanType type, Databoard databoard)
        {
            switch (type)
            {
                case ProtocolPlanType.StepTest:
                case ProtocolPlanType.IntervalTest:
                case ProtocolPlanType.FiveOneFiveTest:
                    UpdateProtocolDataboard(databoard);
                    break;

                case ProtocolPlanType.RestingTest:
                    UpdateRMRProtocolDataboard(databoard);
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Keeps exactly one of two 1-by-1 labels at (3, 1): fraction of expired CO2 when the
        /// sensor check is true, fraction of expired oxygen otherwise.
        /// </summary>
        private static void UpdateRMRProtocolDataboard(Databoard databoard)
        {
            if (databoard == null)
                return;

            bool hasConnectedCO2MM = HasConnectedVO2HasCO2();

            DataboardTile tile = null;

            if (hasConnectedCO2MM)
            {
                // A tile is rebuilt only when the wanted identifier is missing, so repeated calls
                // with the same sensor state change nothing.
                if(databoard.FindTile("RMR_CO2_Label") == null)
                {
                    // The opposite label is removed first so the new one can take the same cell.
                    databoard.RemoveTile(databoard.FindTile("RMR_FEO2_Label"));
                    {
                        var tileSetting = new DataboardTileSettings(
                            new Size(1, 1), DataboardTileType.Label, MeasurementType.FractionOfExpiredCO2);
                        if (databoard.AddTile(tileSetting, out tile))
                        {
                            tile.Location = new Point(3, 1);
                            // The identifier is set only after a successful add; it is what later
                            // calls look up to detect the current state.
                            tile.Identifier = "RMR_CO2_Label";
                        }
                    }
                }
            }
            else
            {
                if (databoard.FindTile("RMR_FEO2_Label") == null)
                {
                    databoard.RemoveTile(databoard.FindTile("RMR_CO2_Label"));
                    {
                        var tileSetting = new DataboardTileSettings(
                            new Size(1, 1), DataboardTileType.Label, MeasurementType.FractionOfExpiredOxygen);
                        if (databoard.AddTile(tileSetting, out tile))
                        {
                            tile.Location = new Point(3, 1);
                            tile.Identifier = "RMR_FEO2_Label";
                        }
                    }
                }
            }
        }

            /// <summary>
            /// Maintains the band at rows 7 to 10 of the exercise board: an 8-by-4 plot at (0, 7),
            /// a VO2 label at (8, 7) and a gas label at (8, 9).
            /// </summary>
            private static void UpdateProtocolDataboard(Databoard databoard)
        {
            // Rows 0-6 are static content
            int row = 7;

            if (databoard == null)
                return;

            bool hasConnectedCO2MM = HasConnectedVO2HasCO2();

            DataboardTile tile = null;

            if (hasConnectedCO2MM)
            {
                // Plot and label are checked separately, so each is swapped on its own if only one
                // of them is missing.
                if(databoard.FindTile("VO2_CO2_Plot") == null)
                {
                    // Removing the plot for the other sensor state before adding this one keeps
                    // the (0, 7) area for a single plot.
                    databoard.RemoveTile(databoard.FindTile("VO2_FEO2_Plot"));
                    {
                        // Left Tile
                        var tileSetting = new DataboardTileSettings(
                            new Size(8, 4), DataboardTileType.Plot, MeasurementType.OxygenConsumptionByWeight, MeasurementType.FractionOfExpiredCO2);
                        tileSetting.StrokeThickness = 2;
                        if (databoard.AddTile(tileSetting, out tile))
                        {
                            tile.Location = new Point(0, row);
                            tile.Identifier = "VO2_CO2_Plot";
                        }
                    }
                }

                if (databoard.FindTile("CO2_Label") == null)
                {
                    databoard.RemoveTile(databoard.FindTile( "FEO2_Label"));
                    {
                        var tileSetting = new DataboardTileSettings(
                            new Size(4, 2), DataboardTileType.Label, MeasurementType.FractionOfExpiredCO2);
                        if(databoard.AddTile(tileSetting, out tile))
                        {
                            // row + 2 is 9, placing this 2-high label directly below the VO2 label
                            // at row 7.
                            tile.Location = new Point(8, row + 2);
                            tile.Identifier = "CO2_Label";
                        }
                    }
                }
            }
            else
            {
                if (databoard.FindTile("VO2_FEO2_Plot") == null)
                {
                    databoard.RemoveTile(databoard.FindTile("VO2_CO2_Plot"));
                    {
                        // Left Tile
                        var tileSetting = new DataboardTileSettings(
                            new Size(8, 4), DataboardTileType.Plot, MeasurementType.OxygenConsumptionByWeight, MeasurementType.FractionOfExpiredOxygen);
                        tileSetting.StrokeThickness = 2;
                        if (databoard.AddTile(tileSetting, out tile))
                        {
                            tile.Location = new Point(0, row);
                            tile.Identifier = "VO2_FEO2_Plot";
                        }
                    }
                }

                if (databoard.FindTile("FEO2_Label") == null)
                {
                    databoard.RemoveTile(databoard.FindTile("CO2_Label"));
                    {
                        var tileSetting = new DataboardTileSettings(
                            new Size(4, 2), DataboardTileType.Label, MeasurementType.FractionOfExpiredOxygen);
                        if (databoard.AddTile(tileSetting, out tile))
                        {
                            tile.Location = new Point(8, row + 2);
                            tile.Identifier = "FEO2_Label";
                        }
                    }
                }
            }

            // The VO2 label does not depend on the sensor check; it is added once, on the first
            // call, and later calls find it and skip it.
            if (databoard.FindTile("VO2_Label") == null)
            {
                var tileSetting = new DataboardTileSettings(new Size(4, 2), DataboardTileType.Label, MeasurementType.OxygenConsumptionByWeight);
                if (databoard.AddTile(tileSetting, out tile))
                {
                    tile.Location = new Point(8, row);
                    tile.Identifier = "VO2_Label";
                }
            }
        }

        /// <summary>
        /// Decides between the CO2 and expired-oxygen variants in both update routines.
        /// </summary>
        private static bool HasConnectedVO2HasCO2()
        {
            return false;
        }

        #endregion
    }
}
