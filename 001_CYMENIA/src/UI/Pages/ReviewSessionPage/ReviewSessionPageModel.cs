/*
 * Shows one recorded session on four tabs: details, athlete, protocol and data graphs. When a
 * session is assigned, OnModelChanged resets to the first tab, and UpdateModel rebuilds one item
 * list per tab on the main thread and hooks the session's events. UpdateSelectedTabContent then
 * points ListViewItems, or PlotViewModels on the data tab, at the list for the chosen tab, and the
 * nested template selector picks a view cell for each row. The actions menu leads to emailing,
 * sharing or viewing a report, or to deleting the session; report actions first save pending
 * edits. An athlete weight change offers to recalculate, rebuild and save the session.
 */
#region

using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Command;
using CYMENIA.Common.Data.Measurements;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data;
using CYMENIA.Data.Email;
using CYMENIA.Data.Model;
using CYMENIA.Data.Protocols;
using CYMENIA.Data.Reporting;
using CYMENIA.Hardware;
using CYMENIA.Hardware.Devices;
using CYMENIA.IO;
using CYMENIA.PDF;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Message;
using CYMENIA.UI.Pages.ProtocolPage;
using CYMENIA.UI.Pages.RecordPage.GraphMenu;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewReport;
using CYMENIA.UI.Pages.ShareOptionsPage;
using CYMENIA.UI.ViewCells;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Data;
using CYMENIA.Data.Helpers;


using CYMENIA.OxyPlot;
using System.Linq;
using CYMENIA.Common.Data.Analysis;

using OxyPlot;
using OxyPlot.Axes;

using System.Runtime.CompilerServices;

using System.Reactive;
using System.Reactive.Disposables;

using Xamarin.Forms;

#endregion



namespace CYMENIA.UI.Pages.ReviewSessionPage
{
  /// <summary>
  /// Page model for the ReviewSessionPage.
  /// </summary>
  public class ReviewSessionPageModel : PageViewModel<Session>
  {
    // ==================================================
    // Fields
    // ==================================================

    #region Fields

    IList _items;
    /// <summary>
    /// Each per-tab list is replaced with a new instance on every UpdateModel rather than cleared,
    /// so anything still bound to an old list keeps the old rows.
    /// </summary>
    List<ViewModel<Session>> _detailsItems;
    List<ViewModel<Session>> _athleteItems;
    List<ViewModel> _protocolItems;
    List<ViewModel<PlotModel>> _dataItems;

    /// <summary>
    /// Tab 1 is athlete, 2 is protocol and 3 is data; any other value, including 0, shows the
    /// details list.
    /// </summary>
    int _selectedTabIndex;
    /// <summary>
    /// True only while tab 3 is selected.
    /// </summary>
    bool _isDataTabVisible;

    /// <summary>
    /// Assigned only when tab 3 is selected and otherwise left pointing at the last data list.
    /// </summary>
    IList _plotItems;

    #endregion

    // ==================================================
    // Public
    // ==================================================

    #region Public

    public ReviewSessionPageModel() 
      : base()
    {
      ActionsCommand = new BaseCommand(ShowActionsMenu);
      ItemTemplateSelector = new ReviewSessionDataTemplateSelector();

      _detailsItems = new List<ViewModel<Session>>();
      _athleteItems = new List<ViewModel<Session>>();
      _dataItems = new List<ViewModel<PlotModel>>();
      _protocolItems = new List<ViewModel>();

      // Stays null until a session is assigned, so the list shows nothing before then.
      ListViewItems = null;

      // Graph colours are set when plots are built, so a theme change has to re-colour the
      // existing plots.
      MessageHelper.Subscribe<ThemeChangedEvent>(this, (s, m) =>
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
        // The content is rebuilt only when the index actually changes; selecting the current tab
        // again does nothing.
        if (SetProperty(ref _selectedTabIndex, value))
        {
          UpdateSelectedTabContent();
        }
      }
    }

    public bool IsDataTabVisible
    {
      get { return _isDataTabVisible; }
      private set { SetProperty(ref _isDataTabVisible, value); }
    }

    public IList PlotViewModels
    {
      get { return _plotItems; }
      set { SetProperty(ref _plotItems, value); }
    }

    #endregion

    // ==================================================
    // Private
    // ==================================================

    #region Private

    protected override void OnModelChanged(Session newModel, Session oldModel)
    {
      // Detaching the old session's handlers stops its name and weight events from reaching this
      // page after a switch.
      if (oldModel != null)
      {
        oldModel.PropertyChanged -= OnModelPropertyChanged;
        oldModel.AthleteWeightChanged -= OnAthleteWeightChanged;

        ListViewItems = null;
      }

      base.OnModelChanged(newModel, oldModel);

      if (newModel != null)
      {
        // If the index changes here, the setter refreshes the content from the lists still held,
        // and UpdateModel then rebuilds the lists and refreshes again.
        SelectedTabIndex = 0;
        UpdateModel(newModel);
      }
    }

    /// <summary>
    /// Maps each row's view model type to the view cell that renders it, with one template instance
    /// per cell type reused for every row.
    /// </summary>
    internal class ReviewSessionDataTemplateSelector : DataTemplateSelector
    {
      readonly DataTemplate _metaTemplate;
      readonly DataTemplate _metaTextTemplate;
      readonly DataTemplate _metaMultiTextTemplate;
      readonly DataTemplate _metaDateTemplate;
      readonly DataTemplate _dataTemplate;
      readonly DataTemplate _metaNumTemplate;

      readonly DataTemplate _mapTemplate;

      readonly DataTemplate _protoNumTemplate;
      readonly DataTemplate _protoValuePickerTemplate;
      readonly DataTemplate _protoTextTemplate;

      public ReviewSessionDataTemplateSelector() : base()
      {
        _metaTemplate = new DataTemplate(typeof(ReviewSessionMetaViewCell));
        _metaTextTemplate = new DataTemplate(typeof(ReviewSessionMetaTextViewCell));
        _metaMultiTextTemplate = new DataTemplate(typeof(ReviewSessionMetaMultilineTextViewCell));
        _metaDateTemplate = new DataTemplate(typeof(ReviewSessionMetaDateViewCell));
        _dataTemplate = new DataTemplate(typeof(ReviewSessionDataViewCell));
        _metaNumTemplate= new DataTemplate(typeof(ReviewSessionMetaNumberViewCell));

        _mapTemplate = new DataTemplate(typeof(ReviewSessionMapViewCell));

        _protoNumTemplate = new DataTemplate(typeof(NumberViewCell));
        _protoValuePickerTemplate = new DataTemplate(typeof(ValuePickerViewCell));
        _protoTextTemplate = new DataTemplate(typeof(TextViewCell));
      }

      /// <summary>
      /// Checks run from top to bottom and the first match wins, so a view model that is an
      /// instance of several listed types gets the earliest matching template.
      /// </summary>
      protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
      {
        if (item is ReviewSessionMetaTextCellViewModel)
        {
          return _metaTextTemplate;
        }
        else if (item is ReviewSessionMapCellViewModel)
        {
          return _mapTemplate;
        }
        else if (item is ReviewSessionMetaMultilineTextCellViewModel)
        {
          return _metaMultiTextTemplate;
        }
        else if (item is ReviewSessionMetaDateCellViewModel)
        {
          return _metaDateTemplate;
        }
        else if (item is ReviewSessionMetaNumberCellViewModel)
        {
            return _metaNumTemplate;
        }
        else if (item is ReviewSessionMetaCellViewModel)
        {
          return _metaTemplate;
        }
        else if (item is ReviewSessionDataCellViewModel)
        {
          return _dataTemplate;
        }
        else if (item is NumberViewCellViewModel)
        {
          return _protoNumTemplate;
        }
        else if (item is ValuePickerViewCellViewModel)
        {
          return _protoValuePickerTemplate;
        }
        else if (item is TextViewCellViewModel)
        {
          return _protoTextTemplate;
        }

        // A row whose view model matches none of the types above throws, so every new kind of cell
        // view model needs its own branch here.
        throw new InvalidOperationException();
      }
    }

    void UpdateSelectedTabContent()
    {
      // Null is assigned first so that setting the same list instance again still counts as a
      // change.
      ListViewItems = null;

      switch (SelectedTabIndex)
      {
        case 3:
          // The data tab shows graphs through PlotViewModels instead, so the row list is given an
          // empty list rather than null.
          ListViewItems = new List<object>();
          PlotViewModels = _dataItems;
          IsDataTabVisible = true;
          break;
        case 2:
          ListViewItems = _protocolItems;
          IsDataTabVisible = false;
          break;
        case 1:
          ListViewItems = _athleteItems;
          IsDataTabVisible = false;
          break;
        default:
          ListViewItems = _detailsItems;
          IsDataTabVisible = false;
          break;
      }
    }

    void UpdateModel(Session model)
    {
      if (model == null)
      {
        return;
      }

      // The lists feed bound UI, so a call from another thread is re-posted to the main thread and
      // returns at once; the rebuild happens later.
      if (!ThreadHelper.IsOnMainThread)
      {
        ThreadHelper.RunOnMainThread(() => UpdateModel(model));
        return;
      }

      // Fresh lists are needed because the Create methods only append to them.
      _detailsItems = new List<ViewModel<Session>>();
      _athleteItems = new List<ViewModel<Session>>();
      _dataItems = new List<ViewModel<PlotModel>>();
      _protocolItems = new List<ViewModel>();

      // Removing before adding keeps exactly one subscription when UpdateModel runs again for the
      // same session, as it does after a weight recalculation.
      model.PropertyChanged -= OnModelPropertyChanged;
      model.PropertyChanged += OnModelPropertyChanged;

      model.AthleteWeightChanged -= OnAthleteWeightChanged;
      model.AthleteWeightChanged += OnAthleteWeightChanged;

      Title = model.Meta.Name;

      // All four lists are filled before the refresh below, so the selected tab never sees a
      // half-built list.
      CreateAthleteItems(model);
      CreateDetailItems(model);
      CreateProtocolItems(model);
      CreateDataItems(model);

      UpdateSelectedTabContent();
    }

    /// <summary>
    /// With a session athlete this yields seven rows: a profile header, name, age, sex, a session
    /// header, height and weight. Without one, only the session header is added.
    /// </summary>
    void CreateAthleteItems(Session model)
    {
      var athlete = model.AthleteForSession;
      if (athlete != null)
      {
        _athleteItems.Add(new ReviewSessionMetaCellViewModel(model, "Values from Athlete Profile", ""));

        _athleteItems.Add(new ReviewSessionMetaCellViewModel(model, "   Name", athlete.Name ?? ""));
        // An age of 34 is shown as "34 yrs".
        _athleteItems.Add(new ReviewSessionMetaCellViewModel(model, "   Age", string.Format("{0} yrs", athlete.Age)));
        _athleteItems.Add(new ReviewSessionMetaCellViewModel(model, "   Sex", string.Format("{0}", athlete.Sex)));
      }

      _athleteItems.Add(new ReviewSessionMetaCellViewModel(model, "Values for this Session", ""));

      // These rows read the session athlete's units, so they are added only when a session
      // athlete is present.
      if (athlete != null)
      {
        _athleteItems.Add(new ReviewSessionMetaHeightViewModel(model, "   Height " + HeightUnitHelper.ToShortString(model.AthleteForSession.HeightUnit), 1, 500));
        _athleteItems.Add(new ReviewSessionMetaWeightViewModel(model, "   Weight " + (WeightUnitHelper.ToShortString(model.AthleteForSession.WeightUnit, model.AthleteForSession.Weight)), 1, 500));
      }
    }

    void CreateDetailItems(Session model)
    {
      // Name is bound two-way and editable, with its length limited by the session meta.
      _detailsItems.Add(new ReviewSessionMetaTextCellViewModel(model, "Name", new Binding("Model.Name", BindingMode.TwoWay), true, keyboard: Keyboard.Default, maxLengthOverride : model.Meta.NameMaxLength));

      // The short-date and long-time formats follow the device culture; elapsed time uses hours,
      // minutes and seconds, so 1 h 5 min 9 s reads "01:05:09".
      _detailsItems.Add(new ReviewSessionMetaCellViewModel(model, "Date", new Binding("Model.StartTime", stringFormat: "{0:d}"), false));
      _detailsItems.Add(new ReviewSessionMetaCellViewModel(model, "Start Time", new Binding("Model.StartTime", stringFormat: "{0:T}")));
      _detailsItems.Add(new ReviewSessionMetaCellViewModel(model, "Elapsed Time", new Binding("Model.ElapsedTime", stringFormat: "{0:hh\\:mm\\:ss}")));

      _detailsItems.Add(new ReviewSessionMetaCellViewModel(model, "User Piece", new Binding("Model.Meta.VO2VenturiSize")));
      _detailsItems.Add(new ReviewSessionMetaCellViewModel(model, "Mask Size", new Binding("Model.Meta.VO2MaskSize")));
      _detailsItems.Add(new ReviewSessionMetaCellViewModel(model, "VO2 Volume Correction", new Binding("Model.Meta.VO2VolumeCorrectionMode")));

      _detailsItems.Add(new ReviewSessionMetaMultilineTextCellViewModel(model, "Notes", new Binding("Model.Notes", BindingMode.TwoWay), true, keyboard: Keyboard.Default, maxLengthOverride: model.Meta.NotesMaxLength));

      // The map row is added only on iOS and only when the session holds location measurements.
      if (Device.RuntimePlatform == "iOS" && model.Data.ContainsMeasurementData(MeasurementType.Location))
      {
        _detailsItems.Add(new ReviewSessionMapCellViewModel(model));
      }
    }

    void CreateProtocolItems(Session model)
    {
      // Sessions without a plan still get a Type row, titled as the "None" plan type.
      string title = ProtocolHelper.GetPlanTitle(ProtocolPlanType.None);
      if (model.Meta.HasProtocolPlan)
      {
        title = ProtocolHelper.GetPlanTitle(model.Meta.ProtocolPlan.Type);
      }

      _protocolItems.Add(new ReviewSessionMetaCellViewModel(model, "Type", title));

      if (model.Meta.HasProtocolPlan)
      {
        // The plan's intensity type decides how meta fields, setting titles and setting values are
        // built and formatted.
        var planInterensityType = model.Meta.ProtocolPlan.IntensityType;

        foreach (var metaField in model.Meta.ProtocolPlan.MetaFields)
        {
          var fieldEntry = ProtocolFieldEntryFactory.CreateViewModel(planInterensityType, metaField, model.Meta);
          // The factory can return null for a meta field, and such fields are skipped.
          if (fieldEntry != null)
          {
            _protocolItems.Add(fieldEntry);
          }
        }

        foreach (var phase in model.Meta.ProtocolPlan.Phases)
        {
          // Each phase adds a header row with an empty value, and its settings follow as indented
          // rows.
          _protocolItems.Add(new ReviewSessionMetaCellViewModel(model, ProtocolHelper.GetPhaseTitle(phase.PhaseType), ""));

          foreach (var setting in phase.Settings)
          {
            var settingTitle = ProtocolHelper.GetSettingTitle(planInterensityType, phase.PhaseType, setting.Type);
            var settingVal = DisplayMeasurementUnitHelper.GetFormattedDisplayValue(setting, planInterensityType);

            _protocolItems.Add(new ReviewSessionMetaCellViewModel(model, "    " + settingTitle, settingVal));
          }
        }
      }
    }

    /// <summary>
    /// Builds one plot per measurement that has samples and is visible in the report, then wraps
    /// each plot in a cell view model for the data tab.
    /// </summary>
    void CreateDataItems(Session model)
    {
      var list = new List<PlotModel>();

      foreach (MeasurementData internalData in model.Data.GetMeasurements())
      {
        // Measurements with no samples would give an empty graph and are skipped.
        if (internalData.Count <= 0)
          continue;

        // Don't show NativeVO2 or NativeVCO2 graphs if showing calculated.
        if (internalData.MeasurementType == MeasurementType.NativeVO2 &&
          model.Data.ContainsMeasurementData(MeasurementType.VO2))
        {
          continue;
        }

        if (internalData.MeasurementType == MeasurementType.NativeVCO2 &&
          model.Data.ContainsMeasurementData(MeasurementType.VCO2))
        {
          continue;
        }

        // Only show graphs visible in the report
        if (!internalData.MeasurementType.IsVisibleInReport())
        {
          continue;
        }

        // convert internal data to display data
        MeasurementData data = DisplayMeasurementUnitHelper.ConvertInternalToDisplay(internalData);
        var model2 = GraphHelper.CreatePlotModel(data.MeasurementIdentifier, data.MeasurementUnit, data);
        GraphHelper.SetAxisColorForUI(model2);
        // The time axis is pinned from zero to the session's elapsed time so every graph spans the
        // same range; for a 20-minute session, a measurement that stopped at 15 minutes still
        // draws on a 0–20 minute axis.
        var xAxis = GraphHelper.GetTimeXAxis(model2);
        if (xAxis != null)
        {
          var elapsedTime = model.ElapsedTime;
          xAxis.Minimum = TimeSpanAxis.ToDouble(TimeSpan.Zero);
          xAxis.Maximum = TimeSpanAxis.ToDouble(elapsedTime);
        }
        list.Add(model2);
      }

      // Reordering happens before wrapping, so the data tab follows the order that helper sets
      // rather than the order measurements were read in.
      MeasurementDataHelper.Reorder(list);

      foreach (var viewModel in list)
      {
        _dataItems.Add(new ReviewSessionDataCellViewModel(model, viewModel));
      }
    }

    void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
      // Keeps the page title in step with edits made through the two-way Name binding.
      if (e.PropertyName == nameof(Model.Name))
      {
        Title = Model.Name;
      }
    }

    private void OnUpdateTheme()
    {
      foreach (var data in _dataItems)
      {
        // Disposed cells and cells without a plot are skipped so that invalidation only touches
        // live plots.
        if (!data.IsDisposed && data.Model != null)
        {
          GraphHelper.SetAxisColorForUI(data.Model);

          data.Model.SafePlotModelInvalidate();
        }
      }
    }

    void ShowActionsMenu()
    {
      var primaryActions = new List<string>();
      primaryActions.Add("Email Report");
      primaryActions.Add("Share Report");
      primaryActions.Add("View Report");

      // The returned label is matched against the strings below; Cancel or any other result does
      // nothing. The continuation is not scheduled on the main thread, which is why CreateReport
      // marshals its work there.
      UIHelper.ShowActionSheetAsync("Delete", "Cancel", primaryActions.ToArray()).ContinueWith(task =>
      {
        var action = task.Result;
        if (action == "Email Report")
        {
          CreateReport(ShareMode.Email);
        }
        else if (action == "Share Report")
        {
          CreateReport(ShareMode.Share);
        }
        else if (action == "View Report")
        {
          CreateReport(ShareMode.View);
        }
        else if (action == "Delete")
        {
          ThreadHelper.Forget(Delete());
        }
      });
    }

    /// <summary>
    /// Asks for confirmation, clears Model so OnModelChanged detaches handlers and empties the
    /// list, deletes the session, then leaves the page on the main thread.
    /// </summary>
    async Task Delete()
    {
      var is_sure = await UIHelper.ShowAlertAsync("Delete Recording", "Are you sure you want to delete '" + Model.Name + "'?", null, "Delete", "Cancel", true);
      try
      {
        if (is_sure == "Delete")
        {
          // The session is kept in a local variable because Model becomes null before the delete
          // call.
          var model = Model;
          Model = null;

          await VO2Application.Current.SessionManager.DeleteAsync(model);

          ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
          {
            await Navigation.PopAsync();
          }, true));

        }
      }
      catch (Exception e)
      {
        Log.Error("Unexpected error during share " + e.Message, e);
        ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "Unexpected error during share.", "OK", null, null, false));
      }
    }

    void CreateReport(ShareMode mode)
    {
      // Make sure all changes are saved
      ThreadHelper.RunOnMainThread(async () =>
      {
        try
        {
          // Saving only when the session is modified makes the report include unsaved edits such
          // as a changed name or notes.
          if (Model.IsModified)
          {
            await Util.DefaultServiceLocator.Get<SessionManager>().SaveAsync(Model, false);
          }

          // The completion step is wrapped in a callback so it can run right away or later from
          // the share options page; any mode other than View or Share is treated as email.
          Action callback = () =>
          {
            if (mode == ShareMode.View)
            {
              ThreadHelper.Forget(CompletePreviewAction());
            }
            else if (mode == ShareMode.Share)
            {
              ThreadHelper.Forget(CompleteShareAction());
            }
            else // email
            {
              ThreadHelper.Forget(CompleteEmailAction());
            }
          };
          if (ConfigurationManager.Current.ShowShareOptionsPrompt)
          {
            // When the prompt is enabled the options page receives the callback and is responsible
            // for calling it, so no report is made here in that case.
            var vm = new ShareOptionsPageModel(callback);
            await Navigation.PushAsync(new ShareOptionsPage(vm));
          }
          else
          {
            callback();
          }
        }
        catch (Exception e)
        {
          Log.Error("Unexpected error during share " + e.Message, e);
          ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "Unexpected error during share.", "OK", null, null, false));
        }
      });
    }

    async Task CompleteEmailAction()
    {
      // Email completion passes no prepared email data, unlike a share that may be given some.
      await SessionReportHelper.CompleteEmailAction(Model, null);
    }

    async Task CompleteShareAction(EmailData data = null)
    {
      await SessionReportHelper.CompleteShareAction(Model, data);
    }

    /// <summary>
    /// Generates the report and shows it: on Android it is opened in an external app, elsewhere a
    /// temporary charts PDF is created and shown in the in-app report page.
    /// </summary>
    async Task CompletePreviewAction()
    {
      bool success = false;
      try
      {
        EmailData data = await SessionReportHelper.GenerateSessionReportAsync(Model);
        if (data != null)
        {
          bool viewOnDevice = false;

          if (Device.RuntimePlatform == Device.Android)
          {
            viewOnDevice = true;
          }


          if(viewOnDevice == true)
          {
            // Open to external App
            SessionReportHelper.OpenChartsExternal(data);

          }
          else
            {
            // Open Review Report Page
            string savedChartsCopy = EmailDataHelper.CreateTemporyChartsPDF(data);

            await ViewModel.GetNavigation().PushAsync(new ReviewReportPage(data , savedChartsCopy));

          }

          

          success = true;
        }
      }
      catch (Exception e)
      {
        Log.Error("Unexpected error during share " + e.Message, e);
      }

      // A null report or any exception leaves success false and shows one generic error alert.
      if (!success)
      {
        ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "Unexpected error.", "OK", null, null, false));
      }
    }

    /// <summary>
    /// On "Yes", weights are recalculated, the tabs are rebuilt through UpdateModel, which moves to
    /// the main thread if the continuation runs elsewhere, and the save is started without being
    /// awaited. "No" leaves the session untouched.
    /// </summary>
    void OnAthleteWeightChanged(object sender, EventArgs args)
    {
      UIHelper.ShowAlertAsync("Athlete Weight Changed", "Would you like to recalculate session data related to weight?", "Yes", null, "No", false).ContinueWith(task =>
      {
        var is_sure = task.Result;
        if (is_sure == "Yes")
        {
          var session_manager = DefaultServiceLocator.Get<SessionManager>();

          Model.ReCalculateMeasurementsByAthleteWeight();
          UpdateModel(Model);

          ThreadHelper.Forget(session_manager.SaveAsync(Model, false));
        }
      });
    }
    #endregion
  }
}
