/*
 * Builds the recording screen as a swipeable carousel: a devices view first, a summary view last,
 * and between them an optional protocol view for the current session plus one view per configured
 * databoard. Session changes and edits to the configured databoard collection both lead into
 * UpdateCarouselLayouts, which rebuilds the protocol view and matches the databoard views to the
 * carousel children. When a session with a protocol plan starts recording, the protocol board's
 * gas tiles switch between CO2 and FEO2 variants according to the bound PeldeTix device.
 * Orientation events rearrange the carousel and command grid, and the page toolbar copies that of
 * the selected carousel view.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data;
using CYMENIA.Data.DataBoards;
using CYMENIA.Data.Model;
using CYMENIA.Data.Protocols;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Carousel;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.UI.Message;
using CYMENIA.UI.Orientation;
using CYMENIA.UI.Pages.RecordPage.Databoard;
using CYMENIA.UI.Pages.RecordPage.Devices;
using CYMENIA.UI.Pages.RecordPage.Protocols;
using CYMENIA.UI.Pages.RecordPage.Summary;
using CYMENIA.UI.Pages.TabPage;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage
{
    public partial class RecordPage : TabPage
    {
        /// <summary>
        /// One view per databoard in ConfigurationManager's collection, in collection order;
        /// UpdateCarouselLayouts uses this list to decide which databoard children the carousel
        /// should hold.
        /// </summary>
        private List<DataboardCarouselView> databoardCarouselViews;
        /// <summary>
        /// Null whenever the current session has no protocol plan; otherwise the view sitting at
        /// carousel index 1, recreated on every layout update.
        /// </summary>
        private ProtocolCarouselView protocolCarouselView;
        /// <summary>
        /// Lets OnSafeAppearing run its toolbar and selection setup on the first appearance only.
        /// </summary>
        private bool isFirstLoad = true;

        /// <summary>
        /// The string passed to the base constructor is the tab page's name; the carousel children
        /// are built here before the page is shown.
        /// </summary>
        public RecordPage() : base("Record Page")
        {
            InitializeComponent();

            NavigationPage.SetBackButtonTitle(this, "Back");

            databoardCarouselViews = new List<DataboardCarouselView>();

            // The two fixed views are added before any databoard or protocol view, so the devices
            // view holds index 0 and the summary view stays last; later insertions in
            // UpdateCarouselLayouts depend on both positions.
            carouselLayout.Indicator = carouselIndicator;
            carouselLayout.Children.Add(new DevicesCarouselView());
            carouselLayout.Children.Add(new SummaryCarouselView());
            // Starts the indicator at the count of the two fixed views; UpdateCarouselLayouts
            // corrects it once protocol and databoard views are added.
            carouselIndicator.Count = carouselLayout.Children.Count;

            // Runs a first layout pass with whatever session is current, before the session event
            // below is subscribed.
            InitDataboard();

            var sessionManager = VO2Application.Current.SessionManager;
            // Removing before adding keeps the handler from being attached twice to the shared
            // session manager.
            sessionManager.SessionChanged -= SessionChanged;
            sessionManager.SessionChanged += SessionChanged;

            // Orientation changes arrive as messages; the call after the subscription applies the
            // current orientation at once so the first layout does not wait for an event.
            MessageHelper.Subscribe<LayoutOrientationEvent>(this, (sender, args) =>
            {
                ChangeLayoutOrientation();
            });

            ChangeLayoutOrientation();
            
        }

        protected override void OnSafeAppearing()
        {
            base.OnSafeAppearing();

            // On the first appearance the carousel already has its children, so the toolbar is
            // filled and the selection command is replayed for the view selected during
            // construction; later appearances skip this.
            if (isFirstLoad)
            {
                carouselLayout.UpdateToolbarItems();
                if (carouselLayout.SelectedView != null)
                {
                    // Runs the selected-view-changed command by hand through TryExecute, as if the
                    // user had just selected the current view.
                    carouselLayout.SelectedViewChangedCommand.TryExecute(carouselLayout.SelectedView);
                }

                isFirstLoad = false;
            }
        }

        /// <summary>
        /// Moves the StateChanged subscription from the old session to the new one so only the
        /// current session can retune the protocol board, then rebuilds the carousel for the new
        /// session's plan.
        /// </summary>
        private void SessionChanged(object sender, SessionChangedEventArgs e)
        {
            if (e.OldSession != null)
            {
                e.OldSession.StateChanged -= SessionStateChanged;
            }

            // The pattern test means a null new session or one that is not a Session gets no state
            // handler, but the carousel is still rebuilt below.
            if (e.NewSession is Session newSession)
            {
                newSession.StateChanged += SessionStateChanged;
            }

            UpdateCarouselLayouts();
        }

        /// <summary>
        /// Reacts only to the switch into Recording; the bound device is checked again at that
        /// point so the protocol board's CO2 or FEO2 tiles match the device then bound.
        /// </summary>
        private void SessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            if (e.NewState == SessionState.Recording)
            {
                var session = CurrentSession;
                if (session != null && session.HasProtocolPlan)
                {
                    // Null when no protocol view exists; both update methods return at once on a
                    // null board.
                    var databoard = GetProtocolDataboard();
                    if (session.ProtocolPlan.Type == ProtocolPlanType.Resting)
                    {
                        UpdateRMRProtocolDataboard(databoard);
                    }
                    else
                    {
                        // Row 3 is the same row CreateProtocolView uses for the gas plot and
                        // labels, so replaced tiles land in the same grid cells.
                        UpdateProtocolDataboard(databoard, 3);
                    }
                }
            }
        }

        /// <summary>
        /// Builds a view for each databoard in the configured collection, then listens for later
        /// edits; with a null collection the list keeps its contents and only the layout pass runs.
        /// </summary>
        private void InitDataboard()
        {
            var databoardCollection = ConfigurationManager.Current.DataboardCollection;
            if (databoardCollection != null)
            {
                // Clearing first keeps a repeat call from leaving two views for the same
                // databoard.
                databoardCarouselViews.Clear();

                foreach (var item in databoardCollection)
                {
                    var view = new DataboardCarouselView
                    {
                        BindingContext = new DataboardCarouselViewModel(new DataboardViewModel(item))
                    };
                    databoardCarouselViews.Add(view);
                }

                // Detach-then-attach keeps a single handler on the collection even if this method
                // runs more than once.
                databoardCollection.CollectionChanged -= DataboardCollection_CollectionChanged;
                databoardCollection.CollectionChanged += DataboardCollection_CollectionChanged;
            }

            UpdateCarouselLayouts();
        }

        /// <summary>
        /// Removes views for boards in OldItems and adds views for boards in NewItems, in that
        /// order, so a Replace event swaps the view; the carousel is then brought in line with the
        /// list.
        /// </summary>
        private void DataboardCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (CYMENIA.Data.DataBoards.Databoard item in e.OldItems)
                {
                    var view = GetDataboardView(databoardCarouselViews, item);
                    if (view != null)
                    {
                        databoardCarouselViews.Remove(view);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (CYMENIA.Data.DataBoards.Databoard item in e.NewItems)
                {
                    // Skips boards that already have a view, so a duplicate add event does not
                    // create a second carousel page for the same board.
                    if (!ContainsDataboard(databoardCarouselViews, item))
                    {
                        var databoardView = new DataboardCarouselView
                        {
                            BindingContext = new DataboardCarouselViewModel(new DataboardViewModel(item))
                        };

                        databoardCarouselViews.Add(databoardView);
                    }
                }
            }

            UpdateCarouselLayouts();
        }

        /// <summary>
        /// Scans views whose binding context is a DataboardCarouselViewModel and compares each
        /// wrapped model to item with ==; a null list or no match gives false.
        /// </summary>
        bool ContainsDataboard(List<DataboardCarouselView> list, CYMENIA.Data.DataBoards.Databoard item)
        {
            if (list == null)
            {
                return false;
            }

            foreach (var view in list)
            {
                if (view?.BindingContext is DataboardCarouselViewModel viewModel)
                {
                    if (viewModel.DataboardViewModel?.Model == item)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Same scan as ContainsDataboard but returns the matching view, or null for a null list or
        /// no match.
        /// </summary>
        DataboardCarouselView GetDataboardView(List<DataboardCarouselView> list, CYMENIA.Data.DataBoards.Databoard item)
        {
            if (list == null)
            {
                return null;
            }

            foreach (var view in list)
            {
                if (view?.BindingContext is DataboardCarouselViewModel viewModel)
                {
                    if (viewModel.DataboardViewModel?.Model == item)
                    {
                        return view;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Read fresh on each access, so callers see the session the manager holds at that moment.
        /// </summary>
        Session CurrentSession => VO2Application.Current.SessionManager.CurrentSession;

        /// <summary>
        /// Rebuilds the protocol view and matches databoard children to databoardCarouselViews; the
        /// work runs inside ThreadHelper.RunOnMainThread because it edits the carousel's children.
        /// </summary>
        void UpdateCarouselLayouts()
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                var children = carouselLayout.Children;
                var session = CurrentSession;
                // The old protocol view is dropped and its binding context passed to
                // DisposeUtil.SafeDispose before a new one is built, so a view tied to an earlier
                // plan is not reused.
                if (protocolCarouselView != null)
                {
                    children.Remove(protocolCarouselView);
                    DisposeUtil.SafeDispose(protocolCarouselView.BindingContext);
                    protocolCarouselView = null;
                }
                if (session != null && session.HasProtocolPlan)
                {
                    // Resting plans get the four-column RMR board; every other plan type gets the
                    // 7x7 board whose intensity tiles follow the plan's IntensityType.
                    if (session.ProtocolPlan.Type == ProtocolPlanType.Resting)
                    {
                        protocolCarouselView = CreateRestingProtocolView();
                    }
                    else
                    {
                        protocolCarouselView = CreateProtocolView(session.ProtocolPlan.IntensityType);
                    }

                    if (!children.Contains(protocolCarouselView))
                    {
                        // Index 1 places the protocol view right after the devices view and ahead
                        // of every databoard view.
                        children.Insert(1, protocolCarouselView);
                    }

                    protocolCarouselView.Title = ProtocolHelper.GetPlanTitle(session.ProtocolPlan.Type);
                }

                // Walks backwards so RemoveAt does not shift children still to be checked, and
                // stops before index 0 so the devices view is never looked at; only databoard
                // views no longer in the list are removed.
                for (int i = children.Count - 1; i > 0; i--)
                {
                    var child = children[i];
                    if (child is DataboardCarouselView)
                    {
                        if (!databoardCarouselViews.Contains<View>(child))
                        {
                            children.RemoveAt(i);
                        }
                    }
                }

                foreach (var item in databoardCarouselViews)
                {
                    if (!children.Contains(item))
                    {
                        // Inserting at Count - 1 keeps the summary view last. Example: [Devices,
                        // Protocol, Summary] with two new boards becomes [Devices, Protocol, DB1,
                        // Summary] and then [Devices, Protocol, DB1, DB2, Summary], a count of 5.
                        children.Insert(children.Count - 1, item);
                    }
                }

                // Keeps the indicator's dot count equal to the number of carousel pages after
                // insertions and removals.
                if (carouselIndicator.Count != children.Count)
                {
                    carouselIndicator.Count = children.Count;
                }
            });
        }

        /// <summary>
        /// Builds the resting board as a 4x3 grid: row 0 holds timer (columns 0–1) and step
        /// remaining time (2–3); row 1 holds tidal volume (0), oxygen uptake (1–2) and the gas tile
        /// (3); row 2 holds breathing frequency (0), tidal flow (1–2) and minute ventilation (3).
        /// </summary>
        ProtocolCarouselView CreateRestingProtocolView()
        {
            var carouselView = new ProtocolCarouselView();

            // CanSelectTiles is false, so this generated board is not meant for tile selection
            // like the configured boards.
            var databoard = new CYMENIA.Data.DataBoards.Databoard { CanSelectTiles = false };
            DataboardTileSettings tileSettings;
            DataboardTile tile;

            tileSettings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.Timer);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(0, 0);

            tileSettings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.StepRemainingTime);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(2, 0);

            tileSettings = new DataboardTileSettings(new Size(1, 1), DataboardTileType.Label, MeasurementType.TidalVolume);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(0, 1);
            
            tileSettings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.OxygenUptake);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(1, 1);

            // Adds the CO2 or FEO2 tile at column 3 of row 1, the cell left free after the 2-wide
            // oxygen uptake tile at column 1.
            UpdateRMRProtocolDataboard(databoard);

            tileSettings = new DataboardTileSettings(new Size(1, 1), DataboardTileType.Label, MeasurementType.BreathingFrequency);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(0, 2);

            tileSettings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.TidalFlow);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(1, 2);

            tileSettings = new DataboardTileSettings(new Size(1, 1), DataboardTileType.Label, MeasurementType.MinuteVentilation);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(3, 2);

            var databoardViewModel = new DataboardViewModel(databoard);

            carouselView.BindingContext = new ProtocolCarouselViewModel(databoardViewModel);

            return carouselView;
        }

        /// <summary>
        /// Builds a 7x7 board in row bands: row 0 labels, rows 1–2 intensity plots, rows 3–4 gas
        /// plot and labels, rows 5–6 breathing plot and labels; the wide plots take columns 0–4 and
        /// the labels or small plot take columns 5–6.
        /// </summary>
        ProtocolCarouselView CreateProtocolView(ProtocolIntensityType intensityType)
        {
            var carouselView = new ProtocolCarouselView();

            var databoard = new CYMENIA.Data.DataBoards.Databoard(7, 7);
            databoard.CanSelectTiles = false;
            DataboardTileSettings tileSettings;
            DataboardTile tile;

            // Oxygen-uptake measurements are the default; a HeartRate intensity plan swaps all
            // three for their heart-rate counterparts so the labels and both plots track the same
            // quantity.
            var selectedProtocolIntensityMeasurementType = MeasurementType.RelativeOxygenUptake;
            var selectedPercentageProtocolIntensityMeasurementType = MeasurementType.PercentagePredictedOxygenUptake;
            var selectedPercentageProtocolIntensityPlotMeasurementType = MeasurementType.PercentagePredictedOxygenUptakePlot;
            if (intensityType == ProtocolIntensityType.HeartRate)
            {
                selectedProtocolIntensityMeasurementType = MeasurementType.HeartRate;
                selectedPercentageProtocolIntensityPlotMeasurementType = MeasurementType.PercentagePredictedHeartRatePlot;
                selectedPercentageProtocolIntensityMeasurementType = MeasurementType.PercentagePredictedHeartRate;
            }

            int row = 0;
            // Row 0 widths add up to the grid's 7 columns: timer 3 (columns 0–2), intensity 2
            // (3–4), percentage 2 (5–6).
            tileSettings = new DataboardTileSettings(new Size(3, 1), DataboardTileType.Label, MeasurementType.Timer);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(0, row);

            tileSettings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, selectedProtocolIntensityMeasurementType);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(3, row);

            tileSettings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, selectedPercentageProtocolIntensityMeasurementType);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(5, row);


            row = 1;
            // The 5x2 plot at rows 1–2 charts the intensity value together with its percentage of
            // predicted; the 2x2 plot beside it fills columns 5–6.
            tileSettings = new DataboardTileSettings(new Size(5, 2), DataboardTileType.Plot, selectedProtocolIntensityMeasurementType, selectedPercentageProtocolIntensityMeasurementType);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(0, row);

            tileSettings = new DataboardTileSettings(new Size(2, 2), DataboardTileType.Plot, selectedPercentageProtocolIntensityPlotMeasurementType);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(5, row);


            row = 3;
            // Row 3 is where the gas plot (rows 3–4) and the VO2 and CO2/FEO2 labels (column 5,
            // rows 3 and 4) are placed; SessionStateChanged passes the same row when it retunes
            // the board.
            UpdateProtocolDataboard(databoard, row);


            row = 5;
            // Rows 5–6 finish the 7-row grid: breathing frequency and tidal volume share one plot,
            // with a label for each stacked in column 5.
            tileSettings = new DataboardTileSettings(new Size(5, 2), DataboardTileType.Plot, MeasurementType.BreathingFrequency, MeasurementType.TidalVolume);
            tileSettings.StrokeThickness = 2;
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(0, row);

            tileSettings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.BreathingFrequency);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(5, row);

            tileSettings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.TidalVolume);
            databoard.AddTile(tileSettings, out tile);
            tile.Location = new Point(5, row + 1);

            // The non-resting board is wrapped in ProtocolDataboardViewModel, while the resting
            // board uses a plain DataboardViewModel; both go into a ProtocolCarouselViewModel.
            var databoardViewModel = new ProtocolDataboardViewModel(databoard);

            carouselView.BindingContext = new ProtocolCarouselViewModel(databoardViewModel);

            return carouselView;
        }

        /// <summary>
        /// Returns the model behind the current protocol view, or null when there is no protocol
        /// view.
        /// </summary>
        CYMENIA.Data.DataBoards.Databoard GetProtocolDataboard()
        {
            return GetProtocolDataboardViewModel()?.Model;
        }

        DataboardViewModel GetProtocolDataboardViewModel()
        {
            // Null when there is no protocol view or its binding context is not a
            // ProtocolCarouselViewModel.
            return (protocolCarouselView?.BindingContext) is ProtocolCarouselViewModel viewModel ? viewModel.DataboardViewModel : null;
        }

        /// <summary>
        /// This returns true when there is no session or no bound device with a PeldeTixHandler, so
        /// CO2 tiles are the default. Only a bound PeldeTix device that reports no CO2 switches the
        /// tiles to FEO2. When several devices are bound, the first match decides.
        /// </summary>
        bool HasConnectedVO2HasCO2()
        {
            bool result = true;

            var session = CurrentSession;
            if (session != null)
            {
                var peldetix = session.GetBoundDevices().Where(x => x.HasServiceHandler<PeldeTixHandler>()).FirstOrDefault();
                if (peldetix != null)
                {
                    result = peldetix.GetServiceHandler<PeldeTixHandler>().HasCO2();
                }
            }

            return result;
        }

        /// <summary>
        /// Ensures the 1x1 gas tile at column 3, row 1 shows CO2 or FEO2 to match
        /// HasConnectedVO2HasCO2, swapping out the other variant; the Identifier strings are what
        /// FindTile looks up, so repeat calls with the same result add nothing.
        /// </summary>
        void UpdateRMRProtocolDataboard(CYMENIA.Data.DataBoards.Databoard databoard)
        {
            if (databoard == null)
            {
                return;
            }

            bool hasCO2 = HasConnectedVO2HasCO2();

            DataboardTile tile = null;

            if (hasCO2)
            {
                if (databoard.FindTile("RMR_CO2_Label") == null)
                {
                    // The opposite variant is removed before adding, since both variants take the
                    // same cell.
                    databoard.RemoveTile(databoard.FindTile("RMR_FEO2_Label"));
                    DataboardTileSettings tileSettings = new DataboardTileSettings(new Size(1, 1), DataboardTileType.Label, MeasurementType.CarbonDioxide);
                    // Location and Identifier are set only when AddTile reports success.
                    if (databoard.AddTile(tileSettings, out tile))
                    {
                        tile.Location = new Point(3, 1);
                        tile.Identifier = "RMR_CO2_Label";
                    }
                }
            }
            else
            {
                if (databoard.FindTile("RMR_FEO2_Label") == null)
                {
                    databoard.RemoveTile(databoard.FindTile("RMR_CO2_Label"));
                    DataboardTileSettings tileSettings = new DataboardTileSettings(new Size(1, 1), DataboardTileType.Label, MeasurementType.FractionalExtractionOfOxygen);
                    if (databoard.AddTile(tileSettings, out tile))
                    {
                        tile.Location = new Point(3, 1);
                        tile.Identifier = "RMR_FEO2_Label";
                    }
                }
            }
        }

        /// <summary>
        /// Keeps the gas plot and gas label in line with HasConnectedVO2HasCO2 and makes sure a VO2
        /// label exists; row is the top of the two-row band, so the plot spans rows row and row+1
        /// and the labels sit in column 5 at row and row+1.
        /// </summary>
        void UpdateProtocolDataboard(CYMENIA.Data.DataBoards.Databoard databoard, int row)
        {
            if (databoard == null)
            {
                return;
            }

            bool hasCO2 = HasConnectedVO2HasCO2();

            DataboardTile tile = null;

            if (hasCO2)
            {
                // Each pair is swapped on its own: a missing CO2 plot causes the FEO2 plot to be
                // removed and the CO2 plot added, independent of the label below.
                if (databoard.FindTile("VO2_CO2_Plot") == null)
                {
                    databoard.RemoveTile(databoard.FindTile("VO2_FEO2_Plot"));
                    DataboardTileSettings tileSettings = new DataboardTileSettings(new Size(5, 2), DataboardTileType.Plot, MeasurementType.OxygenUptake, MeasurementType.CarbonDioxide);
                    tileSettings.StrokeThickness = 2;
                    if (databoard.AddTile(tileSettings, out tile))
                    {
                        tile.Location = new Point(0, row);
                        tile.Identifier = "VO2_CO2_Plot";
                    }
                }

                if (databoard.FindTile("CO2_Label") == null)
                {
                    databoard.RemoveTile(databoard.FindTile("FEO2_Label"));
                    DataboardTileSettings tileSettings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.CarbonDioxide);
                    if (databoard.AddTile(tileSettings, out tile))
                    {
                        tile.Location = new Point(5, row + 1);
                        tile.Identifier = "CO2_Label";
                    }
                }
            }
            else
            {
                if (databoard.FindTile("VO2_FEO2_Plot") == null)
                {
                    databoard.RemoveTile(databoard.FindTile("VO2_CO2_Plot"));
                    DataboardTileSettings tileSettings = new DataboardTileSettings(new Size(5, 2), DataboardTileType.Plot, MeasurementType.OxygenUptake, MeasurementType.FractionalExtractionOfOxygen);
                    tileSettings.StrokeThickness = 2;
                    if (databoard.AddTile(tileSettings, out tile))
                    {
                        tile.Location = new Point(0, row);
                        tile.Identifier = "VO2_FEO2_Plot";
                    }
                }

                if (databoard.FindTile("FEO2_Label") == null)
                {
                    databoard.RemoveTile(databoard.FindTile("CO2_Label"));
                    DataboardTileSettings tileSettings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.FractionalExtractionOfOxygen);
                    if (databoard.AddTile(tileSettings, out tile))
                    {
                        tile.Location = new Point(5, row + 1);
                        tile.Identifier = "FEO2_Label";
                    }
                }
            }

            // The VO2 label does not change with CO2 support, so it is only added once, at column
            // 5 of the band's first row, above the gas label at row+1.
            if (databoard.FindTile("VO2_Label") == null)
            {
                DataboardTileSettings tileSettings = new DataboardTileSettings(new Size(2, 1), DataboardTileType.Label, MeasurementType.OxygenUptake);
                if (databoard.AddTile(tileSettings, out tile))
                {
                    tile.Location = new Point(5, row);
                    tile.Identifier = "VO2_Label";
                }
            }
        }

        /// <summary>
        /// Replaces the page toolbar with the selected carousel view's items; clearing first keeps
        /// items of a previously selected view from staying.
        /// </summary>
        protected override void OnUpdateToolbarButtons()
        {
            ToolbarItems?.Clear();
            if (carouselLayout.SelectedView != null && carouselLayout.SelectedView.ToolbarItems != null)
            {
                foreach (var item in carouselLayout.SelectedView.ToolbarItems)
                {
                    ToolbarItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Places the carousel and the command controls for the current orientation; both branches
        /// set span, column and row for the same nine controls so no value from the other
        /// orientation remains. The indexing needs at least five column and five row definitions in
        /// commandLayout.
        /// </summary>
        void ChangeLayoutOrientation()
        {
            var layoutOrientationManager = CYMENIA.Util.DefaultServiceLocator.Get<LayoutOrientationManager>();
            // With no LayoutOrientationManager registered the layout stays as last set, which on
            // first call is the XAML layout.
            if (layoutOrientationManager == null)
            {
                return;
            }

            if (layoutOrientationManager.CurrentLayoutOrientation == LayoutOrientation.Landscape)
            {
                // Landscape: the carousel fills column 0 over both rows and the command panel
                // takes column 1 over both rows.
                Grid.SetColumnSpan(carouselLayout, 1);
                Grid.SetRowSpan(carouselLayout, 2);

                Grid.SetColumnSpan(commandPanel, 1);
                Grid.SetColumn(commandPanel, 1);
                Grid.SetRow(commandPanel, 0);
                Grid.SetRowSpan(commandPanel, 2);

                commandPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
                commandPanel.VerticalOptions = LayoutOptions.FillAndExpand;

                // Column 0 is fixed at 64 units for the labels and indicator and column 1 sizes to
                // the buttons; columns 2–4 are Auto with nothing placed in them in this
                // orientation.
                commandLayout.ColumnDefinitions[0].Width = new GridLength(64, GridUnitType.Absolute);
                commandLayout.ColumnDefinitions[1].Width = GridLength.Auto;
                commandLayout.ColumnDefinitions[2].Width = GridLength.Auto;
                commandLayout.ColumnDefinitions[3].Width = GridLength.Auto;
                commandLayout.ColumnDefinitions[4].Width = GridLength.Auto;

                // Star weights 1, 1, 1.3, 1, 0.3 split the panel height, so the row with the
                // calibration indicator and next button gets the largest share and the indicator
                // row the smallest.
                commandLayout.RowDefinitions[0].Height = new GridLength(1, GridUnitType.Star);
                commandLayout.RowDefinitions[1].Height = new GridLength(1, GridUnitType.Star);
                commandLayout.RowDefinitions[2].Height = new GridLength(1.3, GridUnitType.Star);
                commandLayout.RowDefinitions[3].Height = new GridLength(1, GridUnitType.Star);
                commandLayout.RowDefinitions[4].Height = new GridLength(0.3, GridUnitType.Star);

                // The larger bottom margin applies only in landscape; the portrait branch sets it
                // back to 2 on all sides.
                stepRemainingTimeLabel.Margin = new Thickness(2, 2, 2, 20);
                Grid.SetColumnSpan(stepRemainingTimeLabel, 1);
                Grid.SetColumn(stepRemainingTimeLabel, 0);
                Grid.SetRow(stepRemainingTimeLabel, 0);
                Grid.SetRowSpan(stepRemainingTimeLabel, 1);

                Grid.SetColumnSpan(elapsedTimeLabel, 1);
                Grid.SetColumn(elapsedTimeLabel, 0);
                Grid.SetRow(elapsedTimeLabel, 1);
                Grid.SetRowSpan(elapsedTimeLabel, 1);

                Grid.SetColumnSpan(calibrationIndicator, 1);
                Grid.SetColumn(calibrationIndicator, 0);
                Grid.SetRow(calibrationIndicator, 2);
                Grid.SetRowSpan(calibrationIndicator, 1);

                Grid.SetColumnSpan(athleteInfoLabel, 1);
                Grid.SetColumn(athleteInfoLabel, 0);
                Grid.SetRow(athleteInfoLabel, 3);
                Grid.SetRowSpan(athleteInfoLabel, 1);

                // The indicator spans both columns in the last row, under the labels and the
                // buttons.
                Grid.SetColumnSpan(carouselIndicator, 2);
                Grid.SetColumn(carouselIndicator, 0);
                Grid.SetRow(carouselIndicator, 4);
                Grid.SetRowSpan(carouselIndicator, 1);

                Grid.SetColumnSpan(finishButton, 1);
                Grid.SetColumn(finishButton, 1);
                Grid.SetRow(finishButton, 0);
                Grid.SetRowSpan(finishButton, 1);

                Grid.SetColumnSpan(pauseButton, 1);
                Grid.SetColumn(pauseButton, 1);
                Grid.SetRow(pauseButton, 1);
                Grid.SetRowSpan(pauseButton, 1);

                Grid.SetColumnSpan(nextButton, 1);
                Grid.SetColumn(nextButton, 1);
                Grid.SetRow(nextButton, 2);
                Grid.SetRowSpan(nextButton, 1);

                Grid.SetColumnSpan(previousButton, 1);
                Grid.SetColumn(previousButton, 1);
                Grid.SetRow(previousButton, 3);
                Grid.SetRowSpan(previousButton, 1);
            }
            else
            {
                // Portrait: the carousel spans both columns of the top row and the command panel
                // spans both columns of row 1 beneath it.
                Grid.SetColumnSpan(carouselLayout, 2);
                Grid.SetRowSpan(carouselLayout, 1);

                Grid.SetColumnSpan(commandPanel, 2);
                Grid.SetColumn(commandPanel, 0);
                Grid.SetRow(commandPanel, 1);
                Grid.SetRowSpan(commandPanel, 1);

                commandPanel.HorizontalOptions = LayoutOptions.FillAndExpand;
                commandPanel.VerticalOptions = LayoutOptions.FillAndExpand;

                // Star widths 1, 0.9, 1.2, 0.9, 1 split the width across five columns, the middle
                // one slightly widest.
                commandLayout.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Star);
                commandLayout.ColumnDefinitions[1].Width = new GridLength(0.9, GridUnitType.Star);
                commandLayout.ColumnDefinitions[2].Width = new GridLength(1.2, GridUnitType.Star);
                commandLayout.ColumnDefinitions[3].Width = new GridLength(0.9, GridUnitType.Star);
                commandLayout.ColumnDefinitions[4].Width = new GridLength(1, GridUnitType.Star);

                // Every row becomes Auto, dropping the star heights from landscape, so each row
                // sizes to its content.
                foreach (var rowDefinition in commandLayout.RowDefinitions)
                {
                    rowDefinition.Height = GridLength.Auto;
                }

                // Row 0 gives the athlete info the full five-column width; row 1 holds step
                // remaining time, the indicator over columns 1–3 and the calibration indicator.
                Grid.SetColumnSpan(athleteInfoLabel, 5);
                Grid.SetColumn(athleteInfoLabel, 0);
                Grid.SetRow(athleteInfoLabel, 0);
                Grid.SetRowSpan(athleteInfoLabel, 1);

                stepRemainingTimeLabel.Margin = new Thickness(2);
                Grid.SetColumnSpan(stepRemainingTimeLabel, 1);
                Grid.SetColumn(stepRemainingTimeLabel, 0);
                Grid.SetRow(stepRemainingTimeLabel, 1);
                Grid.SetRowSpan(stepRemainingTimeLabel, 1);

                Grid.SetColumnSpan(carouselIndicator, 3);
                Grid.SetColumn(carouselIndicator, 1);
                Grid.SetRow(carouselIndicator, 1);
                Grid.SetRowSpan(carouselIndicator, 1);

                Grid.SetColumnSpan(calibrationIndicator, 1);
                Grid.SetColumn(calibrationIndicator, 4);
                Grid.SetRow(calibrationIndicator, 1);
                Grid.SetRowSpan(calibrationIndicator, 1);

                // Row 2 is the control row: elapsed time in column 0, then previous, next, pause
                // and finish in columns 1–4.
                Grid.SetColumnSpan(elapsedTimeLabel, 1);
                Grid.SetColumn(elapsedTimeLabel, 0);
                Grid.SetRow(elapsedTimeLabel, 2);
                Grid.SetRowSpan(elapsedTimeLabel, 1);

                Grid.SetColumnSpan(previousButton, 1);
                Grid.SetColumn(previousButton, 1);
                Grid.SetRow(previousButton, 2);
                Grid.SetRowSpan(previousButton, 1);

                Grid.SetColumnSpan(nextButton, 1);
                Grid.SetColumn(nextButton, 2);
                Grid.SetRow(nextButton, 2);
                Grid.SetRowSpan(nextButton, 1);

                Grid.SetColumnSpan(pauseButton, 1);
                Grid.SetColumn(pauseButton, 3);
                Grid.SetRow(pauseButton, 2);
                Grid.SetRowSpan(pauseButton, 1);

                Grid.SetColumnSpan(finishButton, 1);
                Grid.SetColumn(finishButton, 4);
                Grid.SetRow(finishButton, 2);
                Grid.SetRowSpan(finishButton, 1);
            }
        }
    }
}
