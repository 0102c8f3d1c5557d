/*
 * Shows one measurement on a databoard tile as header, value and units text, with theme colors.
 * Model and session changes reload all three texts. Measured data arrives through
 * OnMeasurementDataChanged, while elapsed time, remaining step time and phase are refreshed from
 * the session's ElapsedTimeChanged event, which is subscribed only for types where
 * IsSyntheticMeasurement is true. UpdateValue is the shared path: it picks a value source by
 * measurement type, converts measured values to display units, formats them, and keeps the last
 * value to fall back on when a new one is NaN. For other types, an inactivity timer blanks the
 * value to "--" when no data has come in within 30 seconds.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Xamarin.Forms;

using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Data.DataBoards;
using CYMENIA.IO;

using CYMENIA.Util;

namespace CYMENIA.UI.Controls.Databoard {
  public class DataboardTileLabelViewModel: DataboardTileViewModel {    
    #region Properties

    /// <summary>
    /// Used both as the timer period and as the age limit for the last data update.
    /// </summary>
    private static readonly TimeSpan InactivityCheckInterval = TimeSpan.FromSeconds(30);

    private static readonly MeasurementIdentifier ElapsedMeasurementId = MeasurementIdentifier.Create(MeasurementType.Elapsed);
    private static readonly MeasurementIdentifier RemainingMeasurementId = MeasurementIdentifier.Create(MeasurementType.RemainingStepTime);
    private static readonly MeasurementIdentifier PhaseMeasurementId = MeasurementIdentifier.Create(MeasurementType.PhaseType);

    public const string DefaultTileLabelValue = "--";

    /// <summary>
    /// Set only in the default branch of UpdateValue. The default DateTime value means no data has
    /// come in yet, and OnCheckTimeoutOfValues blanks the tile in that case.
    /// </summary>
    private DateTime LastDataUpdate;

    public string HeaderText {
      get{ return _headerText; }
      set { SetProperty(ref _headerText, value); }
    }
    private string _headerText;

    public string ValueText {
      get{ return _valueText; }
      set{ SetProperty(ref _valueText, value); }
    }
    private string _valueText;

    public string UnitsText {
      get{ return _unitsText; }
      set{ SetProperty(ref _unitsText, value); }
    }
    private string _unitsText;

    public Color ValueTextColor {
      get{ return _valueTextColor; }
      set{ SetProperty(ref _valueTextColor, value); }
    }
    private Color _valueTextColor = Color.Black;

    public Color LabelTextColor {
      get{ return _labelTextColor; }
      set{ SetProperty(ref _labelTextColor, value); }
    }
    private Color _labelTextColor = Color.FromHex("#008DC4");

    public bool UnitsVisible {
      get{ return _unitsVisible; }
      set{ SetProperty(ref _unitsVisible, value); }
    }
    private bool _unitsVisible = true;

    #endregion //Properties

    #region Initialization

    /// <summary>
    /// The colors set here are replaced by OnUpdateTheme whenever the application and its theme are
    /// available.
    /// </summary>
    public DataboardTileLabelViewModel(DataboardTile databoardTile, DataboardValueMode mode = DataboardValueMode.Received): base(databoardTile, mode) {
      _valueTextColor = Color.Black;
      _labelTextColor = Themes.Theme.VmColor;
      OnUpdateTheme();
    }

    #endregion //Initialization

    #region Cleanup

    protected override void OnDispose(bool disposing) {
      base.OnDispose(disposing);
      UnBindSessionElapsedTime();
      DisposeUtil.SafeDispose(_checkInactivityTimer);
    }

    #endregion //Cleanup

    #region Event Handlers

    /// <summary>
    /// The old model's identifier is applied first and the new one last, so the new model's header,
    /// units and value are what remain shown.
    /// </summary>
    protected override void OnModelChanged(DataboardTile newModel, DataboardTile oldModel) {
      base.OnModelChanged(newModel, oldModel);
      
      if(oldModel != null) {
        UpdateModel(oldModel.MeasurementIdentifier);
      }
      
      if(newModel != null) {
        BindSessionElapsedTime();
        UpdateModel(newModel.MeasurementIdentifier);
      }
    }

    /// <summary>
    /// BindSessionElapsedTime only reaches the current session, so the old session's handler has to
    /// be removed here.
    /// </summary>
    protected override void OnSessionChanged(Session newSession, Session oldSesion) {
      base.OnSessionChanged(newSession, oldSesion);

      if(oldSesion != null) {
        oldSesion.ElapsedTimeChanged -= OnSessionElapsedTimeChanged;
      }

      var model = Model;
      if(model != null) {
        BindSessionElapsedTime();
        UpdateModel(model.MeasurementIdentifier);
      }

    }

    public override void OnUpdateTheme() {
      base.OnUpdateTheme();
      
      VO2Application app = VO2Application.Current;
      if(app != null && app.Theme != null) {
        ValueTextColor = app.Theme.DataTileTextColor;
        LabelTextColor = app.Theme.DataTileSecondaryTextColor;
      }
    }

    /// <summary>
    /// Removing the handler before adding it means repeated calls never subscribe twice. A model
    /// whose type is not synthetic ends up unsubscribed.
    /// </summary>
    private void BindSessionElapsedTime() {
      var session = SessionManager.CurrentSession;
      if(session != null && Model != null) {
        session.ElapsedTimeChanged -= OnSessionElapsedTimeChanged;

        if(Model.MeasurementType.IsSyntheticMeasurement()) {
          session.ElapsedTimeChanged += OnSessionElapsedTimeChanged;
        }
      }
    }

    private void UnBindSessionElapsedTime() {
      var session = SessionManager.CurrentSession;
      if(session != null) {
        session.ElapsedTimeChanged -= OnSessionElapsedTimeChanged;
      }
    }

    /// <summary>
    /// Type None leaves header, units and value unchanged.
    /// </summary>
    private void UpdateModel(MeasurementIdentifier measurementId) {
      if(measurementId.Type == MeasurementType.None) {
        return;
      }

      UpdateHeaderText(measurementId);
      UpdateUnits(measurementId);
      UpdateValue(measurementId);
    }

    /// <summary>
    /// Elapsed time updates on every tick. Remaining time and phase also need the sending session
    /// to have a protocol plan.
    /// </summary>
    private void OnSessionElapsedTimeChanged(object sender, EventArgs e) {

      if(IsDisposed || Model == null) {
        return;
      }

      var measurementId = Model.MeasurementIdentifier;
      if(measurementId.Type == MeasurementType.Elapsed) {
        UpdateValue(ElapsedMeasurementId);
        return;
      }
      
      var session = sender as Session;
      if(session != null && session.HasProtocolPlan) {

        measurementId = Model.MeasurementIdentifier;
        if(measurementId.Type == MeasurementType.RemainingStepTime) {
          UpdateValue(RemainingMeasurementId);
          return;
        }

        measurementId = Model.MeasurementIdentifier;
        if(measurementId.Type == MeasurementType.PhaseType) {
          var phaseType = session.ProtocolData.CurrentPhaseType;
          // The phase is redrawn only when it changes. For example, a last value of 2.0 and a
          // current phase of 2 skips the update.
          if(((int)_lastValue) != ((int)phaseType)) {
            UpdateValue(PhaseMeasurementId);
          }
          return;
        }
      }

    }

    #endregion //Event Handlers

    #region Helpers

    /// <summary>
    /// Resolved through the service locator on each access rather than cached.
    /// </summary>
    private SessionManager SessionManager {
      get { return DefaultServiceLocator.Get<SessionManager>(); }
    }
    
    private void UpdateHeaderText(MeasurementIdentifier measurementId) {
      HeaderText = measurementId.ShortDisplayName();
    }
    
    private void UpdateUnits(MeasurementIdentifier measurementId) {
      string units = IO.DisplayMeasurementUnitHelper.GetDisplayMeasurementUnit(measurementId.Type).GetShortLabel();
      // An empty units label is replaced by a single space rather than left empty.
      UnitsText = string.IsNullOrEmpty(units)? " ": units;
    }

    /// <summary>
    /// Returns NaN when there is no current session or no samples for this identifier. Otherwise it
    /// returns the newest sample's value in default units.
    /// </summary>
    protected virtual float GetMeasurementsValue(MeasurementIdentifier measurementId) {
      var mData = SessionManager.CurrentSession?.Data.GetMeasurementsData(measurementId);
      if(mData?.Count > 0) {
        return mData.Last().Value;
      }
      return float.NaN;
    }

    /// <summary>
    /// The value argument is read only for measured types. Elapsed, remaining and phase always
    /// compute their own value from the session.
    /// </summary>
    protected void UpdateValue(MeasurementIdentifier measurementId, float? value = null) {
      string valueText;

      switch(measurementId.Type) {
        case MeasurementType.Elapsed:            
            value = (float)Math.Floor(SessionManager.CurrentSession?.ElapsedTime.TotalSeconds ?? 0);
            break;

        case MeasurementType.RemainingStepTime:         
          value = (float)Math.Floor(SessionManager.CurrentSession?.RemainingProtocolTime.TotalSeconds ?? 0);
          break;

        case MeasurementType.PhaseType: {
            var session = SessionManager.CurrentSession;
            if(session != null && session.HasProtocolPlan && session.StartTime != null) {
              value = (float)session.ProtocolData.CurrentPhaseType;
            }else {
              // -1 is shown when there is no session, no protocol plan or no start time.
              value = -1;
            }
          }
          break;

        default:
          if(value == null) {
            value = GetMeasurementsValue(measurementId);
          }

          if(value != null && !float.IsNaN(value.Value)) {
            var mType = measurementId.Type;
            var uDefault = mType.DefaultUnits();
            var uToDisplay = DisplayMeasurementUnitHelper.GetDisplayMeasurementUnit(mType);
            // Session data is stored in the type's default units and is converted to the unit
            // chosen for display. NaN skips conversion.
            value = MeasurementUnitConverter.Convert(uDefault, uToDisplay, value.Value);
          }

          LastDataUpdate = DateTime.Now;
          break;
      }

      // A NaN value keeps showing the previous value once. For example, after 120 a NaN still
      // shows 120, but _lastValue then becomes NaN, so a second NaN shows "--".
      valueText = DefaultTileLabelValue;
      if(value != null) {
        if(float.IsNaN(value.Value) && !float.IsNaN(_lastValue)) {
          valueText = measurementId.Type.FormattedValue(_lastValue);
        } else if(!float.IsNaN(value.Value)) {
          valueText = measurementId.Type.FormattedValue(value.Value);
        } else {
          valueText = DefaultTileLabelValue;
        }
        
        _lastValue = value.Value;
      } 

      ValueText = valueText;
      UpdateInactivityTimer(measurementId.Type);
    }

    private float _lastValue;
    private DeviceTimer _checkInactivityTimer;    

    /// <summary>
    /// The timer is created only when none is running. Later updates do not restart it, so
    /// staleness is judged from LastDataUpdate rather than from the timer's start.
    /// </summary>
    protected virtual void UpdateInactivityTimer(MeasurementType measurementType) {

      bool startInactivityTimer = false;    
      if(measurementType == MeasurementType.None || measurementType.IsSyntheticMeasurement()) {
        startInactivityTimer = false;
      }else {
        startInactivityTimer = true;
      }

      if(startInactivityTimer) {
        if(_checkInactivityTimer == null || _checkInactivityTimer.IsDisposed) {
          _checkInactivityTimer = new DeviceTimer("inactivity timer", InactivityCheckInterval, OnCheckTimeoutOfValues);
        }
      }else {
        // A tile switched from measured data to a clock-driven value stops the running timer, so
        // it never blanks that value.
        DisposeUtil.SafeDispose(_checkInactivityTimer);
      }

    }

    /// <summary>
    /// The checks run in order. With no model or no data yet, the tile shows "--". Elapsed time in
    /// the Ready state and remaining step time are always blanked. Any other value is blanked when
    /// its last update is older than the interval, for example 41 seconds ago against 30. Only that
    /// last path returns true.
    /// </summary>
    private bool OnCheckTimeoutOfValues() {
      if(Model == null || LastDataUpdate == default(DateTime)) {
        ValueText = DefaultTileLabelValue;
        return false; 
      }

      if(Model != null) {
        if(SessionManager.CurrentSession?.State == SessionState.Ready && Model.MeasurementIdentifier.Type == MeasurementType.Elapsed) {
          ValueText = DefaultTileLabelValue;
          return false;
        }
      }

      if(Model.MeasurementIdentifier.Type == MeasurementType.RemainingStepTime) {
        ValueText = DefaultTileLabelValue;
        return false;
      }

      if((DateTime.Now - LastDataUpdate) > InactivityCheckInterval) {
        ValueText = DefaultTileLabelValue;
      }

      return true;
    }

    /// <summary>
    /// In background mode no update is made. Otherwise the newest sample passed in is used
    /// directly, and an empty set falls back to reading the session.
    /// </summary>
    protected override void OnMeasurementDataChanged(MeasurementIdentifier identifier, IEnumerable<IMeasurementSample> measurementsData) {
      if(UIHelper.BackgroundMode) {
        return;
      }

      if(measurementsData.Any()) {
        UpdateValue(identifier, measurementsData.Last().Data.Value);
      }else {
        UpdateValue(identifier);
      }
    }

    /// <summary>
    /// The text is refreshed only if the session still holds a non-NaN value, so a reset that
    /// empties the data leaves the current text in place.
    /// </summary>
    protected override void OnMeasurementDataReset(MeasurementIdentifier measurementIdentifier) {
      if(!float.IsNaN(GetMeasurementsValue(measurementIdentifier))) {
        UpdateValue(measurementIdentifier);
      }
    }

    #endregion //Helpers

    /// <summary>
    /// Header, units and value are all reloaded because both the units label and the value
    /// conversion depend on the display unit.
    /// </summary>
    protected override void OnDisplayMeasurementUnitChanged() {
      var model = Model;
      if(model != null) {
        UpdateModel(model.MeasurementIdentifier);
      }
    }

  }
}
