/*
 * Hosts the record screen as a carousel whose children are the devices view first, any protocol
 * and trainer views for the current session next, the configured databoard views after those, and
 * the summary view last. Session changes, session state changes, connected-device changes and
 * databoard collection changes all funnel into UpdateCarouselLayouts. That method rebuilds the
 * ordering on the main thread and keeps the indicator count equal to the child count. On first
 * appearance the page restores a session left in progress. Layout-orientation messages rearrange
 * the grid placement of the carousel, indicator and command panel.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.Data.DataBoards;
using CYMENIA.Data.Model;
using CYMENIA.Data.Protocols;
using CYMENIA.IO.Devices;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.UI.Orientation;
using CYMENIA.UI.Pages.RecordPage.Databoard;
using CYMENIA.UI.Pages.RecordPage.Protocols;
using CYMENIA.UI.Pages.RecordPage.Trainers;
using CYMENIA.UI.Pages.TabPage;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using DataboardModel = CYMENIA.Data.DataBoards.Databoard;

namespace CYMENIA.UI.Pages.RecordPage
{
    public partial class RecordPage : TabPage.TabPage
    {
        /// <summary>
        /// The devices view sits at this index, and the cleanup loop in UpdateCarouselLayouts stops
        /// before index 0, so it is never removed.
        /// </summary>
        public const int DEVICES_PAGE_INDEX = 0;
        /// <summary>
        /// Trainer and protocol views are both inserted at this index, trainer first, so the
        /// protocol view ends up ahead of the trainer view, directly after the devices view.
        /// </summary>
        public const int FIRST_DATABOARD_PAGE_INDEX = 1;

        /// <summary>
        /// One view per configured databoard, in collection order; any DataboardCarouselView child
        /// not in this list is dropped from the carousel on the next layout update.
        /// </summary>
        private List<DataboardCarouselView> databoardCarouselViews;
        /// <summary>
        /// Null whenever the current session yields no protocol view model; replaced with a fresh
        /// instance on every layout update.
        /// </summary>
        private ProtocolCarouselView protocolCarouselView;
        /// <summary>
        /// Null when the session has no trainer view model; OnConnectedDevicesChanged uses a null
        /// value here to decide whether a newly connected trainer needs a page.
        /// </summary>
        private TrainerCarouselView trainerCarouselView;

        /// <summary>
        /// Keeps carousel initialisation and session restore to the first OnSafeAppearing rather
        /// than every appearance.
        /// </summary>
        private bool isFirstLoad = true;

        public RecordPage()
            : base("Record Page")
        {
            InitializeComponent();
            BindingContext = new RecordPageModel();

            NavigationPage.SetBackButtonTitle(this, "Back");

            databoardCarouselViews = new List<DataboardCarouselView>();

            carouselLayout.Indicator = carouselIndicator;
            carouselLayout.Children.Add(new Devices.DevicesCarouselView());
            // Summary is added after devices so it is the last child; databoard views are later
            // inserted at Count - 1 to stay in front of it.
            carouselLayout.Children.Add(new Summary.SummaryCarouselView());
            // Starts at 2 here; UpdateCarouselLayouts resynchronises it whenever children are
            // added or removed.
            carouselIndicator.Count = carouselLayout.Children.Count;

            // Builds the databoard views and ends by posting a full layout rebuild to the main
            // thread.
            InitDataboard();

            SessionManager sessionManager = DefaultServiceLocator.Get<SessionManager>();
            // Removing before adding keeps a single SessionChanged handler attached even if this
            // subscription runs more than once.
            sessionManager.SessionChanged -= SessionChanged;
            sessionManager.SessionChanged += SessionChanged;

            DefaultServiceLocator.Get<DeviceCentral>().ConnectedDevicesChanged += OnConnectedDevicesChanged;
            MessageHelper.Subscribe<LayoutOrientationEvent>(this, (sender, args) =>
            {
                ChangeLayoutOrientation();
            });

            // Applies the orientation current at construction; the message subscription above
            // handles later changes.
            ChangeLayoutOrientation();
        }

        protected override void OnSafeAppearing()
        {
            base.OnSafeAppearing();

            // Restore runs here rather than in the constructor, so an alert it raises comes from a
            // page that is already showing.
            if (isFirstLoad)
            {
                isFirstLoad = false;
                InitializeCarouselLayout();
                RestoreInProgressSession();
            }

            RecordPageModel pageModel = this.BindingContext as RecordPageModel;
            if(pageModel != null)
            {
                // Runs on every appearance so command buttons reflect the current session state.
                pageModel.UpdateCommandButtons();
            }
        }

        protected override void OnIsCurrentTabChanged()
        {
            base.OnIsCurrentTabChanged();

            RecordPageModel pageModel = this.BindingContext as RecordPageModel;
            if (pageModel != null)
            {
                // Refreshes command buttons whenever the page becomes or stops being the current
                // tab.
                pageModel.UpdateCommandButtons();
            }
        }

        private void InitializeCarouselLayout()
        {
            this.carouselLayout.UpdateToolbarItems();

            if (this.carouselLayout.SelectedView != null)
            {
                // Re-runs the selection-changed command for the view already selected, so logic
                // bound to selection changes also covers the initial view, which no swipe has
                // selected.
                this.carouselLayout.SelectedViewChangedCommand.TryExecute(this.carouselLayout.SelectedView);
            }
        }
        private void RestoreInProgressSession()
        {
            // Forget discards the task, so OnSafeAppearing returns without waiting for the restore
            // or the alert; runInline false queues the work instead of running it inside this
            // call.
            ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(
                    async () =>
                    {
                        SessionManager sessionMgr = DefaultServiceLocator.Get<SessionManager>();
                        Athlete athlete = DefaultServiceLocator.Get<AthleteProfileManager>().Current;

                        // A restore is only attempted when no session is active, so an existing
                        // session is never replaced; a restored session that is already Complete
                        // is ignored.
                        if (!sessionMgr.HasCurrentSession)
                        {
                            //check for session left in progress from last app. ie. app suddenly killed.
                            Session session = await sessionMgr.RestoreInProgressSessionAsync(athlete);
                            if (session != null && session.State != SessionState.Complete)
                            {
                                await sessionMgr.UpdateCurrent(session);

                                // Shown only after UpdateCurrent has completed, so the restored
                                // session is already current when the user reads the alert.
                                await UIHelper.ShowAlertAsync("Restored Session", 
                                    "A previous session was restored. Connect your devices and continue the session or start a new one.", 
                                    "OK");
                            }
                        }
                    }, runInline: false));
        }
        private void SessionChanged(object sender, SessionChangedEventArgs e)
        {
            Session newSession = e.NewSession;
            Session oldSession = e.OldSession;
            // Moves the StateChanged subscription from the old session to the new one, so only the
            // current session's state changes reach this page.
            if (oldSession != null)
                oldSession.StateChanged -= this.SessionStateChanged;
            if(newSession != null)
            {
                // Remove-then-add prevents a double subscription if the same session is reported
                // as new again.
                newSession.StateChanged -= SessionStateChanged;
                newSession.StateChanged += SessionStateChanged;
            }

            ThreadHelper.RunOnMainThread(() =>
            {
                UpdateCarouselLayouts();
            });
        }
        /// <summary>
        /// Acts only on transitions into Recording, pushing the session's protocol plan type into
        /// the databoard owned by the protocol view.
        /// </summary>
        private void SessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                if(e.NewState == SessionState.Recording)
                {
                    Session session = this.CurrentSession;
                    if (session != null && session.HasProtocolPlan)
                    {
                        // Null when no protocol view exists; that null is passed on to the factory
                        // as is.
                        DataboardModel databoard = GetProtocolDataboard();

                        ProtocolCarouselViewModelFactory.UpdateProtocolDataboard(
                            session.ProtocolPlan.Type, databoard);
                    }
                }
            });
        }
        private void OnConnectedDevicesChanged(object sender, EventArgs e)
        {
            // Waits 5 seconds, then rebuilds only when a session exists, no trainer page exists
            // yet and a trainer is connected; a disconnect never removes the trainer page through
            // this handler.
            ThreadHelper.Forget(
                ThreadHelper.RunOnMainThreadAsync(
                    async () =>
                    {
                        //wait for connecting device to be added to connectedDevice, otherwise trainer page may not be updated properly.
                        await Task.Delay(5000);

                        if (this.CurrentSession != null && 
                            trainerCarouselView == null && 
                            TrainerCarouselViewModelFactory.HasConnectedTrainer())
                        {
                            UpdateCarouselLayouts();
                        }
                    },
                    runInline: false));
        }

        private void InitDataboard()
        {
            // If the configuration holds no collection, the list stays empty and no change handler
            // is attached.
            ObservableCollection<DataboardModel> databoardCollection
                = ConfigurationManager.Current.DataboardCollection;
            if (databoardCollection != null)
            {
                databoardCarouselViews.Clear();
                foreach (var item in databoardCollection)
                {
                    // Wrapping the model in DataboardViewModel and then DataboardCarouselViewModel
                    // is the chain that ContainsDataboard and GetDataboardView follow to match
                    // views back to models.
                    DataboardCarouselView view 
                        = new DataboardCarouselView()
                        {
                            BindingContext = new DataboardCarouselViewModel(new DataboardViewModel(item))
                        };
                    databoardCarouselViews.Add(view);
                }

                databoardCollection.CollectionChanged -= DataboardCollection_CollectionChanged;
                databoardCollection.CollectionChanged += DataboardCollection_CollectionChanged;
            }

            UpdateCarouselLayouts();
        }
        /// <summary>
        /// Removals are handled before additions, so a model that is both removed and added in one
        /// event gets a new view appended at the end of the list.
        /// </summary>
        private void DataboardCollection_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (DataboardModel item in e.OldItems)
                {
                    DataboardCarouselView view = GetDataboardView(databoardCarouselViews, item);
                    if (view != null)
                    {
                        this.databoardCarouselViews.Remove(view);
                    }
                }
            }

            if (e.NewItems != null)
            {
                foreach (DataboardModel item in e.NewItems)
                {
                    // Skips models that already have a view, so the same databoard never gets two
                    // carousel pages.
                    if (!ContainsDataboard(this.databoardCarouselViews, item))
                    {
                        DataboardCarouselView view = new DataboardCarouselView()
                        {
                            BindingContext = new DataboardCarouselViewModel(new DataboardViewModel(item))
                        };
                        this.databoardCarouselViews.Add(view);
                    }
                }
            }

            UpdateCarouselLayouts();
        }
        /// <summary>
        /// Matches with == against the model held two binding contexts deep; entries that are null
        /// or carry a different binding context are skipped.
        /// </summary>
        private bool ContainsDataboard(List<DataboardCarouselView> list, DataboardModel item)
        {
            if (list == null)
                return false;

            foreach (DataboardCarouselView view in list)
            {
                if (view != null)
                {
                    DataboardCarouselViewModel viewModel = view.BindingContext as DataboardCarouselViewModel;
                    if (viewModel != null)
                    {
                        if (viewModel.DataboardViewModel?.Model == item)
                            return true;
                    }
                }
            }

            return false;
        }
        /// <summary>
        /// Same matching as ContainsDataboard but returns the first matching view, or null when
        /// none matches or the list is null.
        /// </summary>
        private DataboardCarouselView GetDataboardView(List<DataboardCarouselView> list, DataboardModel item)
        {
            if (list == null)
                return null;

            foreach (DataboardCarouselView view in list)
            {
                if (view != null)
                {
                    DataboardCarouselViewModel viewModel = view.BindingContext as DataboardCarouselViewModel;
                    if (viewModel != null)
                    {
                        if (viewModel.DataboardViewModel?.Model == item)
                            return view;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Read from the SessionManager on each access, never cached.
        /// </summary>
        private Session CurrentSession => DefaultServiceLocator.Get<SessionManager>().CurrentSession;

        private void UpdateCarouselLayouts()
        {
            // Rebuild example: starting from [Devices, DB1, DB2, Summary] with a session that has
            // both views, trainer goes in at 1, then protocol at 1, giving [Devices, Protocol,
            // Trainer, DB1, DB2, Summary] and an indicator count of 6.
            ThreadHelper.RunOnMainThread(() =>
            {
                IList<View> children = carouselLayout.Children;

                Session currentSession = this.CurrentSession;

                // remove protocol/trainer views from carousel layout
                if (protocolCarouselView != null)
                {
                    children.Remove(protocolCarouselView);
                    // The old view model is disposed because a new one is created below on every
                    // rebuild.
                    DisposeUtil.SafeDispose(protocolCarouselView.BindingContext as IDisposable);
                    protocolCarouselView = null;
                }

                if (trainerCarouselView != null)
                {
                    children.Remove(trainerCarouselView);
                    DisposeUtil.SafeDispose(trainerCarouselView.BindingContext as IDisposable);
                    trainerCarouselView = null;
                }

                //insert quick tests (ie. protocol and trainer views) to carousel layout after device view if session exerts quick test
                if (currentSession != null)
                {
                    //protocol view
                    ProtocolCarouselViewModel protocolViewModel
                        = ProtocolCarouselViewModelFactory.Create(currentSession);
                    if (protocolViewModel != null)
                    {
                        protocolCarouselView = new ProtocolCarouselView();
                        protocolCarouselView.BindingContext = protocolViewModel;
                    }

                    //trainer view
                    TrainerCarouselViewModel trainerViewModel
                        = TrainerCarouselViewModelFactory.Create(currentSession);
                    if (trainerViewModel != null)
                    {
                        trainerCarouselView = new TrainerCarouselView();
                        trainerCarouselView.BindingContext = trainerViewModel;
                    }

                    if (trainerCarouselView != null && !children.Contains(trainerCarouselView))
                    {
                        children.Insert(FIRST_DATABOARD_PAGE_INDEX, trainerCarouselView);
                    }

                    if (protocolCarouselView != null)
                    {
                        //insert protocol carousel view right after device view, ahead of trainer view if trainer is used
                        if (!children.Contains(protocolCarouselView))
                        {
                            children.Insert(FIRST_DATABOARD_PAGE_INDEX, protocolCarouselView);
                        }

                        // Title comes from the plan type with no subtype.
                        protocolCarouselView.Title = ProtocolHelper.GetPlanTitle(currentSession.ProtocolPlan.Type, ProtocolPlanSubType.None);
                    }
                }

                //remove databoards no longer configured from carousel layout, keep device view
                for (int i = children.Count - 1; i > 0; i--)
                {
                    View view = children[i];
                    if (view is DataboardCarouselView && !databoardCarouselViews.Contains(view))
                    {
                        children.RemoveAt(i);
                    }
                }

                //add databoards to carousel layout before last one (ie. summary page)
                foreach (DataboardCarouselView view in databoardCarouselViews)
                {
                    if (!children.Contains(view))
                    {
                        // Views already present keep their position, and each missing one lands
                        // just before summary; from [Devices, DB1, Summary] with list [DB1, DB2],
                        // DB2 goes to index 2.
                        children.Insert(children.Count - 1, view);
                    }
                }

                if (carouselIndicator.Count != children.Count)
                {
                    carouselIndicator.Count = children.Count;
                }
            });
        }
        private DataboardModel GetProtocolDataboard()
        {
            DataboardViewModel viewModel = GetProtocolDataboardViewModel();
            // Null when there is no protocol view, when its binding context is not a
            // ProtocolCarouselViewModel, or when that view model has no databoard.
            return viewModel?.Model;
        }
        private DataboardViewModel GetProtocolDataboardViewModel()
        {
            ProtocolCarouselViewModel viewModel 
                = protocolCarouselView?.BindingContext as ProtocolCarouselViewModel;
            if (viewModel == null)
                return null;

            return viewModel.DataboardViewModel;
        }

        protected override void OnUpdateToolbarButtons()
        {
            // Clearing first stops items of the previously selected view from lingering after the
            // selection changes.
            ToolbarItems?.Clear();

            if (this.carouselLayout.SelectedView != null &&
                   this.carouselLayout.SelectedView.ToolbarItems != null)
            {
                foreach (ToolbarItem item in this.carouselLayout.SelectedView.ToolbarItems)
                {
                    ToolbarItems.Add(item);
                }
            }
        }

        /// <summary>
        /// Landscape puts the carousel and indicator in a single column with the command panel in
        /// column 1 spanning three rows from row 0; portrait widens both to two columns and moves
        /// the panel below them into row 2.
        /// </summary>
        void ChangeLayoutOrientation()
        {
            LayoutOrientationManager manager = DefaultServiceLocator.Get<LayoutOrientationManager>();
            // Without an orientation manager the grid placement is left unchanged.
            if (manager == null)
                return;

            if (manager.CurrentLayoutOrientation == LayoutOrientation.Landscape)
            {
                Grid.SetColumnSpan(carouselLayout, 1);
                Grid.SetRowSpan(carouselLayout, 2);
                Grid.SetColumnSpan(carouselIndicator, 1);
                Grid.SetRow(carouselIndicator, 2);

                Grid.SetRow(commandPanel, 0);
                Grid.SetRowSpan(commandPanel, 3);
                Grid.SetColumnSpan(commandPanel, 1);
                Grid.SetColumn(commandPanel, 1);
            }
            else
            {
                Grid.SetColumnSpan(carouselLayout, 2);
                Grid.SetRowSpan(carouselLayout, 1);
                Grid.SetColumnSpan(carouselIndicator, 2);
                Grid.SetRow(carouselIndicator, 1);

                Grid.SetColumnSpan(commandPanel, 2);
                Grid.SetColumn(commandPanel, 0);
                Grid.SetRow(commandPanel, 2);
                Grid.SetRowSpan(commandPanel, 1);
            }
        }
    }
}
