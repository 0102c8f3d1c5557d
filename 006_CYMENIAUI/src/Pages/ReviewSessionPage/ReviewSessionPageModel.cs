/*
 * Runs a Xamarin.Forms page for reviewing one recorded session across three tabs: details,
 * protocol and data plots. Assigning a session detaches the previous one and rebuilds the detail
 * items, protocol items and plot view model on the main thread. The list bound to the page is then
 * swapped to match the selected tab. Items for the shown tab load in the background one at a time,
 * and failures are logged. An action sheet and per-item commands open report preview, share,
 * email, move, delete and editing modals; the athlete, maximal metrics, threshold and zones modals
 * rebuild the items when they complete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.Data.Email;
using CYMENIA.Data.Model;
using CYMENIA.Data.Protocols;
using CYMENIA.Data.Reporting;
using CYMENIA.IO;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Converters;
using CYMENIA.UI.Pages.MoveSessionPage;
using CYMENIA.UI.Pages.ProtocolPage;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewAthlete;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewDevices;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewMaximalMetrics;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewReport;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewSessionMarks;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewTrainingZones;
using CYMENIA.UI.Pages.ShareOptionsPage;
using CYMENIA.UI.ViewCells;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage
{
    /// <summary>
    /// Starts with no session; the page gets its content when Model is assigned, which runs
    /// OnModelChanged.
    /// </summary>
    public class ReviewSessionPageModel : PageViewModel<Data.Session>
    {
        /// <summary>
        /// Tab positions as reported by SelectedTabIndex. UpdateSelectedTabContent treats any value
        /// other than 1 or 2 as the details tab.
        /// </summary>
        private const int DATA_TAB_INDEX = 2;
        private const int PROTOCOL_TAB_INDEX = 1;
        private const int DETAIL_TAB_INDEX = 0;

        /// <summary>
        /// Backing field for ListViewItems. It holds the same list object as _detailsItems or
        /// _protocolItems, a new empty list for the data tab, or null.
        /// </summary>
        private IList _items;
        /// <summary>
        /// UpdateModel replaces this list with a new instance rather than clearing it, so a list
        /// already bound to the view is never changed in place.
        /// </summary>
        private List<ViewModel<Session>> _detailsItems;
        private List<ViewModel> _protocolItems;
        private int _selectedTabIndex;
        private bool _isDataTabVisible;
        private PlotsReviewItemViewModel _plotViewModels;

        /// <summary>
        /// Passes null to the base, so no session is bound until Model is set. The theme
        /// subscription is registered with this instance as subscriber.
        /// </summary>
        public ReviewSessionPageModel() : base(null)
        {
            ActionsCommand = new BaseCommand(ShowActionsMenu);
            ItemTemplateSelector = new ReviewSessionDataTemplateSelector();
            _detailsItems = new List<ViewModel<Session>>();
            _protocolItems = new List<ViewModel>();
            // Stays null until a session arrives and UpdateSelectedTabContent picks a list.
            ListViewItems = null;
            MessageHelper.Subscribe<ThemeChangedEvent>(
                this,
                (sender, message) =>
                {
                    OnUpdateTheme();
                });
        }

        public IBaseCommand ActionsCommand { get; }

        public DataTemplateSelector ItemTemplateSelector { get; }

        public IList ListViewItems
        {
            get { return _items; }
            set { SetProperty(ref _items, value); }
        }

        public int SelectedTabIndex
        {
            get { return _selectedTabIndex; }
            set
            {
                // SetProperty returns true only when the value changes. Setting the tab that is
                // already selected therefore does not reload content, which is why UpdateModel
                // refreshes explicitly.
                if (SetProperty(ref _selectedTabIndex, value))
                {
                    UpdateSelectedTabContent();
                }
            }
        }

        public bool IsDataTabVisible
        {
            get { return _isDataTabVisible; }
            // Only UpdateSelectedTabContent sets this value. It is true exactly while the data tab
            // is selected.
            private set
            {
                SetProperty(ref _isDataTabVisible, value);
            }
        }

        public PlotsReviewItemViewModel PlotViewModels
        {
            get { return _plotViewModels; }
            private set
            {
                SetProperty(ref _plotViewModels, value);
            }
        }

        /// <summary>
        /// The old session's handler is removed and its list and plots are cleared before the base
        /// stores the new model. Without this, nothing from the old session stays bound. If the tab
        /// was not 0, setting it to 0 refreshes once with the existing lists. UpdateModel then
        /// rebuilds the lists and refreshes again.
        /// </summary>
        protected override void OnModelChanged(Data.Session newModel, Data.Session oldModel)
        {
            if (oldModel != null)
            {
                oldModel.PropertyChanged -= OnModelPropertyChanged;
                ListViewItems = null;
                PlotViewModels = null;
            }

            base.OnModelChanged(newModel, oldModel);

            if (newModel != null)
            {
                SelectedTabIndex = 0;
                UpdateModel(newModel);
            }
        }

        /// <summary>
        /// Selects the list for the current tab, then starts background loading without awaiting
        /// it. The busy scope here closes before loading finishes, so LoadViewModelsAsync opens its
        /// own.
        /// </summary>
        private void UpdateSelectedTabContent()
        {
            using (BeginBusy(""))
            {
                // Clearing to null first means that assigning the same list object again still
                // counts as a change and raises a notification.
                ListViewItems = null;
                switch (SelectedTabIndex)
                {
                    case DATA_TAB_INDEX:
                        // The data tab shows an empty list. Its content comes from PlotViewModels,
                        // which is shown because IsDataTabVisible is true.
                        ListViewItems = new List<object>();
                        IsDataTabVisible = true;
                        break;
                    case PROTOCOL_TAB_INDEX:
                        ListViewItems = _protocolItems;
                        IsDataTabVisible = false;
                        break;
                    case DETAIL_TAB_INDEX:
                    default:
                        ListViewItems = _detailsItems;
                        IsDataTabVisible = false;
                        break;
                }

                ThreadHelper.Forget(LoadViewModelsAsync());
            }
        }

        private async Task LoadViewModelsAsync()
        {
            using (BeginBusy(""))
            {
                // Builds a separate list of items to load, so reassigning ListViewItems during the
                // awaits below does not alter this loop. Protocol tab items are never loaded here.
                var viewModelsToLoad = new ArrayList();
                if (ListViewItems != null && SelectedTabIndex == DETAIL_TAB_INDEX)
                {
                    viewModelsToLoad.AddRange(ListViewItems);
                }

                if (PlotViewModels != null && SelectedTabIndex == DATA_TAB_INDEX)
                {
                    viewModelsToLoad.Add(PlotViewModels);
                }

                foreach (var viewModel in viewModelsToLoad)
                {
                    // Only ReviewItemViewModel instances are loaded; other cells are skipped.
                    if (viewModel is ReviewItemViewModel reviewViewModel)
                    {
                        // Each load runs on the thread pool and is awaited before the next one
                        // starts. An exception is logged and the remaining items still load.
                        await Task
                            .Run(async () =>
                            {
                                try
                                {
                                    await reviewViewModel.LoadAsync();
                                }
                                catch (Exception ex)
                                {
                                    Log.Error("Failed to load session", ex);
                                }
                            });
                    }
                }
            }
        }

        /// <summary>
        /// When called off the main thread, this re-posts itself to the main thread and returns at
        /// once, so the caller does not wait for the rebuild.
        /// </summary>
        private void UpdateModel(Data.Session model)
        {
            if (model != null)
            {
                if (!ThreadHelper.IsOnMainThread)
                {
                    ThreadHelper.RunOnMainThread(() => UpdateModel(model));
                    return;
                }

                // New lists are created before the Create methods fill them.
                // UpdateSelectedTabContent then binds the new objects in place of the old ones.
                _detailsItems = new List<ViewModel<Session>>();
                _protocolItems = new List<ViewModel>();

                // Removing and then adding keeps exactly one subscription, even when the modals
                // call this again for the same session.
                model.PropertyChanged -= OnModelPropertyChanged;
                model.PropertyChanged += OnModelPropertyChanged;

                // Title comes from Meta.Name here, while OnModelPropertyChanged later updates it
                // from Model.Name.
                Title = model.Meta.Name;

                CreateDetailItems(model);
                CreateProtocolItems(model);
                CreateDataItems(model);

                UpdateSelectedTabContent();
            }
        }

        /// <summary>
        /// Adds metrics items only when the session has a protocol plan. Step tests get an item
        /// whose three edit commands open modals on that same item. Resting tests get a read-only
        /// item, and other plan types add nothing.
        /// </summary>
        private void CreateAnalysisItems(Data.Session model)
        {
            if (model.Meta.HasProtocolPlan)
            {
                var planType = model.Meta.ProtocolPlan.Type;
                switch (planType)
                {
                    case ProtocolPlanType.StepTest:
                        var stepMetrics = new StepTestMetricsReviewItemViewModel(model);
                        stepMetrics.EditMaximalMetricsCommand = new AsyncCommand(() => ShowMaximalMetricsModal(stepMetrics));
                        stepMetrics.EditVentilatoryThresholdsCommand = new AsyncCommand(() => ShowVentilatoryThresholdModal(stepMetrics));
                        stepMetrics.EditTrainingZonesCommand = new AsyncCommand(() => ShowTrainingZonesModal(stepMetrics));
                        _detailsItems.Add(stepMetrics);
                        break;
                    case ProtocolPlanType.RestingTest:
                        _detailsItems.Add(new RestingTestMetricsReviewItemViewModel(model));
                        break;
                }
            }
        }

        /// <summary>
        /// The order of the Add calls is the display order. For a complete session with an athlete
        /// the order is: time, name, athlete, activity type, View Report, analysis items, optional
        /// marks and devices, summary excluded, five meta rows, notes, and an optional map. An
        /// incomplete session gets time, name, the optional athlete, View Report, in progress, and
        /// the five meta rows.
        /// </summary>
        private void CreateDetailItems(Data.Session model)
        {
            // One converter instance is shared by the three meta rows that use dashString.
            var dashString = new StringConverter("-");
            var complete = model.IsComplete;

            _detailsItems.Add(new ReviewSessionTimeViewModel(model));
            _detailsItems.Add(new SessionNameReviewItemViewModel(model, complete));

            if (model.AthleteForSession != null)
            {
                // Tapping the athlete opens ShowAthleteDetails. That method does nothing for
                // incomplete sessions.
                _detailsItems.Add(new AthleteReviewItemViewModel(model, complete, () => ShowAthleteDetails()));
            }

            if (complete)
            {
                _detailsItems.Add(new SessionActivityTypeReviewItemViewModel(model));
            }
            _detailsItems.Add(new CommandReviewItemViewModel(model, "View Report", null, () => CreateReport(ShareMode.View)));

            if (!complete)
            {
                var inProgress = new SessionInProgressReviewItemViewModel(model);
                _detailsItems.Add(inProgress);
            }

            if (complete)
            {
                CreateAnalysisItems(model);

                // The marks row appears only if at least one log entry's type is a session mark.
                if (model.Data.LogData.Any(x => x.Type.IsSessionMark()))
                {
                    _detailsItems.Add(new CommandReviewItemViewModel(model, "Session Marks", "\uF024", () => ShowSessionMarks()));
                }

                // The devices row appears only when the session metadata lists at least one
                // device.
                if (model.Meta.Devices.Any())
                {
                    _detailsItems.Add(new CommandReviewItemViewModel(model, "Devices", "\uF3CD", () => ShowDeviceInfo()));
                }

                _detailsItems.Add(new SummaryExcludedReviewItemViewModel(model));
            }

			_detailsItems.Add(new ReviewSessionMetaCellViewModel(model, "Start Time", new Binding("Model.StartTime", BindingMode.OneWay, stringFormat: "{0:hh:mm tt}"), false, Keyboard.Default));
            _detailsItems.Add(new ReviewSessionMetaCellViewModel(model, "Elapsed Time", new Binding("Model.ElapsedTime", BindingMode.OneWay, converter: new HumanTimeFormatConverter()), false, Keyboard.Default));
            _detailsItems.Add(new ReviewSessionMetaCellViewModel(model, "User Piece", new Binding("Model.Meta.VO2VenturiSize", BindingMode.OneWay, converter: dashString), false, Keyboard.Default));
            _detailsItems.Add(new ReviewSessionMetaCellViewModel(model, "Mask Size", new Binding("Model.Meta.VO2MaskSize", BindingMode.OneWay, converter: dashString), false, Keyboard.Default));
            _detailsItems.Add(new ReviewSessionMetaCellViewModel(model, "Volume Correction", new Binding("Model.Meta.VO2VolumeCorrectionMode", BindingMode.OneWay, converter: dashString), false, Keyboard.Default));
            if (complete)
            {
                // Notes uses a TwoWay binding, so edits are written back to Model.Notes. The
                // length limit comes from Meta.NotesMaxLength.
                _detailsItems.Add(new ReviewSessionMetaMultilineTextCellViewModel(model, "Notes", new Binding("Model.Notes", mode: BindingMode.TwoWay), true, Keyboard.Default, model.Meta.NotesMaxLength));
                // The map row needs both the iOS runtime and recorded latitude measurements.
                if (Device.RuntimePlatform == Device.iOS && model.Data.ContainsMeasurementData(MeasurementType.Latitude))
                {
                    _detailsItems.Add(new ReviewSessionMapCellViewModel(model));
                }
            }
        }

        /// <summary>
        /// The protocol name row is always added, including when plan is null. The description
        /// needs non-blank text. Meta fields and phases are listed only for a complete session with
        /// a protocol plan.
        /// </summary>
        private void CreateProtocolItems(Data.Session model)
        {
            var plan = model.Meta.ProtocolPlan;
            var complete = model.IsComplete;

            _protocolItems.Add(new ReviewSessionMetaCellViewModel(model, "Protocol Name", ProtocolHelper.GetPlanTitle(plan)));

            if (plan != null && !string.IsNullOrWhiteSpace(plan.Description))
            {
                _protocolItems.Add(new ReviewSessionMetaCellViewModel(model, "Description", plan.Description));
            }

            if (complete && model.Meta.HasProtocolPlan)
            {
                var intensityType = plan.IntensityType;
                foreach (var field in plan.MetaFields)
                {
                    // The factory can return null for a field; those fields are skipped.
                    var viewModel = ProtocolFieldEntryFactory.CreateViewModel(intensityType, field, model.Meta);
                    if (viewModel != null)
                    {
                        _protocolItems.Add(viewModel);
                    }
                }

                foreach (var phase in plan.Phases)
                {
                    // Each phase gets a header row with an empty value. Its settings follow as
                    // rows whose titles are indented by four spaces. For example, two phases with
                    // three settings each add eight rows.
                    _protocolItems.Add(new ReviewSessionMetaCellViewModel(model, ProtocolHelper.GetPhaseTitle(phase.PhaseType), ""));
                    foreach (var setting in phase.Settings)
                    {
                        var settingTitle = ProtocolHelper.GetSettingTitle(intensityType, phase.PhaseType, setting.Type);
                        var value = DisplayMeasurementUnitHelper.GetFormattedDisplayValue(setting, intensityType);
                        _protocolItems.Add(new ReviewSessionMetaCellViewModel(model, "    " + settingTitle, value));
                    }
                }
            }
        }

        private void CreateDataItems(Data.Session model)
        {
            // The plot view model is created for every session but only loaded when the data tab
            // is selected.
            PlotViewModels = new PlotsReviewItemViewModel(model);
        }

        void OnModelPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only changes to Name update the title; all other property changes are ignored.
            if (e.PropertyName == nameof(Model.Name))
            {
                Title = Model.Name;
            }
        }

        void OnUpdateTheme()
        {
        }

        /// <summary>
        /// Shows the report actions, plus Move or Copy for complete sessions. The destructive
        /// Delete button is offered only for complete sessions; otherwise null is passed.
        /// </summary>
        private void ShowActionsMenu()
        {
            var buttons = new List<string>();
            buttons.Add("Email Report");
            buttons.Add("Share Report");
            buttons.Add("View Report");
            if (Model.IsComplete)
            {
                buttons.Add("Move or Copy Session");
            }

            // The continuation compares the chosen label text with the strings added above, so
            // each label must match exactly. Any other result, such as Cancel, does nothing.
            UIHelper.ShowActionSheetAsync(Model.IsComplete ? "Delete" : null, "Cancel", buttons.ToArray()).ContinueWith(task =>
            {
                var button = task.Result;
                if (button == "Email Report")
                {
                    CreateReport(ShareMode.Email);
                }
                else if (button == "Share Report")
                {
                    CreateReport(ShareMode.Share);
                }
                else if (button == "View Report")
                {
                    CreateReport(ShareMode.View);
                }
                else if (button == "Move or Copy Session")
                {
                    ThreadHelper.Forget(MoveSession());
                }
                else if (button == "Delete")
                {
                    ThreadHelper.Forget(Delete());
                }
            });
        }

        /// <summary>
        /// Refuses to run while the session manager has a current session. Otherwise it shows the
        /// move page and waits for its Completed task. The finally block pops navigation even if
        /// that task faults.
        /// </summary>
        private async Task MoveSession()
        {
            var manager = DefaultServiceLocator.Get<SessionManager>();
            if (manager.HasCurrentSession)
            {
                await UIHelper.ShowAlertAsync("Active Session", "Cannot complete operation while there is an active session", "OK");
                return;
            }

            var moveSessionVM = new MoveSessionPageViewModel(Model);

            await NavigationUtil.PushModalAsync(Navigation, new MoveSessionPage.MoveSessionPage(moveSessionVM));
            try
            {
                await moveSessionVM.Completed;
            }
            finally
            {
                await NavigationUtil.PopAsync(Navigation);
            }
        }

        private async Task Delete()
        {
            // The alert returns the tapped button text. Deletion happens only when it is "Delete".
            var response = await UIHelper.ShowAlertAsync("Delete Recording", "Are you sure you want to delete '" + Model.Name + "'?", null, "Delete", "Cancel", true);
            try
            {
                if (response == "Delete")
                {
                    // Model is cleared before deleting. OnModelChanged then detaches the handler
                    // and empties the list while the session is removed, and the page is popped on
                    // the main thread afterwards.
                    var deleteSession = Model;
                    Model = null;
                    await DefaultServiceLocator.Get<SessionManager>().DeleteAsync(deleteSession);
                    ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () => await Navigation.PopAsync(), true));
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error during share " + ex.Message, ex);
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "Unexpected error during share.", "OK", null));
            }
        }

        /// <summary>
        /// Opens the athlete modal and waits for it to complete. It then rebuilds all items so that
        /// any changes appear. Incomplete sessions return without opening anything.
        /// </summary>
        private async Task ShowAthleteDetails()
        {
            if (!Model.IsComplete) return;

            var viewModel = new ReviewAthleteViewModel(Model);

            await NavigationUtil.PushModalAsync(Navigation, new ReviewAthletePage(viewModel));
            await viewModel.Completed;

            UpdateModel(Model);
        }

        /// <summary>
        /// Pushed without awaiting; errors from the navigation task are not observed here.
        /// </summary>
        private void ShowSessionMarks()
        {
            ThreadHelper.Forget(NavigationUtil.PushAsync(
                Navigation,
                new ReviewSessionMarksPage(new ReviewSessionMarksViewModel(Model)),
                false));
        }

        private void ShowDeviceInfo()
        {
            ThreadHelper.Forget(NavigationUtil.PushAsync(
                Navigation,
                new ReviewDevicesPage(new ReviewDevicesViewModel(Model)),
                false));
        }

        /// <summary>
        /// The modal receives the step test item that invoked it. After completion the whole item
        /// list is rebuilt from Model.
        /// </summary>
        private async Task ShowMaximalMetricsModal(StepTestMetricsReviewItemViewModel metrics)
        {
            var viewModel = new ReviewMaximalMetricsViewModel(Model, metrics);
            await NavigationUtil.PushModalAsync(Navigation, new ReviewMaximalMetrics.ReviewMaximalMetricsPage(viewModel));
            await viewModel.Completed;

            UpdateModel(Model);
        }

        /// <summary>
        /// Uses the same view model type as the training zones modal but a different page. The list
        /// is rebuilt afterwards in the same way.
        /// </summary>
        private async Task ShowVentilatoryThresholdModal(StepTestMetricsReviewItemViewModel metrics)
        {
            var viewModel = new ReviewTrainingZonesViewModel(Model, metrics);
            await NavigationUtil.PushModalAsync(Navigation, new ReviewVentilatoryThresholdsPage(viewModel));
            await viewModel.Completed;

            UpdateModel(Model);
        }

        private async Task ShowTrainingZonesModal(StepTestMetricsReviewItemViewModel metrics)
        {
            var viewModel = new ReviewTrainingZonesViewModel(Model, metrics);
            await NavigationUtil.PushModalAsync(Navigation, new ReviewTrainingZonesPage(viewModel));
            await viewModel.Completed;

            UpdateModel(Model);
        }

        /// <summary>
        /// The whole body runs on the main thread, and the caller does not wait for it. A complete
        /// session with unsaved changes is saved first so the report reflects them.
        /// </summary>
        private void CreateReport(ShareMode mode)
        {
            ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                try
                {
                    if (Model.IsComplete && Model.IsModified)
                    {
                        await DefaultServiceLocator.Get<SessionManager>().SaveAsync(Model, false);
                    }

                    // Any mode other than View or Share falls through to email.
                    Action shareAction = () =>
                    {
                        if (mode == ShareMode.View)
                        {
                            ThreadHelper.Forget(CompletePreviewAction());
                        }
                        else if (mode == ShareMode.Share)
                        {
                            ThreadHelper.Forget(CompleteShareAction());
                        }
                        else
                        {
                            ThreadHelper.Forget(CompleteEmailAction());
                        }
                    };

                    // When the prompt is enabled, the options page receives the action and runs it
                    // later; otherwise the action runs immediately.
                    if (ConfigurationManager.Current.ShowShareOptionsPrompt)
                    {
                        var vm = new ShareOptionsPageModel(shareAction);
                        await NavigationUtil.PushAsync(Navigation, new ShareOptionsPage.ShareOptionsPage(vm), false);
                    }
                    else
                    {
                        shareAction();
                    }
                }
                catch (Exception ex)
                {
                    Log.Error("Unexpected error during share " + ex.Message, ex);
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "Unexpected error during share.", "OK", null));
                }
            }, true);
        }

        private async Task CompleteEmailAction()
        {
            await SessionReportHelper.CompleteEmailAction(Model, null, null);
        }

        /// <summary>
        /// With no argument, null email data is passed to the helper.
        /// </summary>
        private async Task CompleteShareAction(EmailData data = null)
        {
            await SessionReportHelper.CompleteShareAction(Model, null, data);
        }

        /// <summary>
        /// success stays false when report generation returns null or any step throws, and either
        /// case ends in an error alert.
        /// </summary>
        private async Task CompletePreviewAction()
        {
            var success = false;
            try
            {
                var data = await SessionReportHelper.GenerateSessionReportAsync(Model, null);
                if (data != null)
                {
                    // Android hands the report to an external viewer. Other platforms write a
                    // temporary PDF and push a report page with the navigation returned by
                    // ViewModel.GetNavigation.
                    if (Device.RuntimePlatform == Device.Android)
                    {
                        SessionReportHelper.OpenChartsExternal(data);
                    }
                    else
                    {
                        var reportPath = EmailDataHelper.CreateTemporyChartsPDF(data);
                        await NavigationUtil.PushAsync(ViewModels.ViewModel.GetNavigation(), new ReviewReportPage(data, reportPath), false);
                    }

                    success = true;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Unexpected error during share " + ex.Message, ex);
            }

            if (!success)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "Unexpected error.", "OK"));
            }
        }

        /// <summary>
        /// Pairs each item view model type placed in the lists with the cell that renders it.
        /// </summary>
        internal class ReviewSessionDataTemplateSelector : BaseDataTemplateSelector
        {
            public ReviewSessionDataTemplateSelector()
            {
                Register(typeof(ReviewSessionMetaTextCellViewModel), new DataTemplate(typeof(ReviewSessionMetaTextViewCell)));
                Register(typeof(ReviewSessionMapCellViewModel), new DataTemplate(typeof(ReviewSessionMapViewCell)));
                Register(typeof(ReviewSessionMetaMultilineTextCellViewModel), new DataTemplate(typeof(ReviewSessionMetaMultilineTextViewCell)));
                Register(typeof(ReviewSessionMetaDateCellViewModel), new DataTemplate(typeof(ReviewSessionMetaDateViewCell)));
                Register(typeof(ReviewSessionMetaNumberCellViewModel), new DataTemplate(typeof(ReviewSessionMetaNumberViewCell)));
                Register(typeof(ReviewSessionMetaCellViewModel), new DataTemplate(typeof(ReviewSessionMetaViewCell)));
                Register(typeof(NumberViewCellViewModel), new DataTemplate(typeof(NumberViewCell)));
                Register(typeof(ValuePickerViewCellViewModel), new DataTemplate(typeof(ValuePickerViewCell)));
                Register(typeof(TextViewCellViewModel), new DataTemplate(typeof(TextViewCell)));
                Register(typeof(StepTestMetricsReviewItemViewModel), new DataTemplate(typeof(StepTestMetricsViewCell)));
                Register(typeof(RestingTestMetricsReviewItemViewModel), new DataTemplate(typeof(RestingTestMetricsViewCell)));
                Register(typeof(CommandReviewItemViewModel), new DataTemplate(typeof(CommandViewCell)));
                Register(typeof(AthleteReviewItemViewModel), new DataTemplate(typeof(AthleteViewCell)));
                Register(typeof(SessionNameReviewItemViewModel), new DataTemplate(typeof(SessionNameReviewViewCell)));
                Register(typeof(SessionActivityTypeReviewItemViewModel), new DataTemplate(typeof(ReviewSessionActivityTypeViewCell)));
                Register(typeof(ReviewSessionTimeViewModel), new DataTemplate(typeof(ReviewSessionTimeViewCell)));
                Register(typeof(SummaryExcludedReviewItemViewModel), new DataTemplate(typeof(ReviewSessionSummaryExcludedViewCell)));
                Register(typeof(SessionInProgressReviewItemViewModel), new DataTemplate(typeof(ReviewSessionInProgressViewCell)));
            }
        }
    }
}
