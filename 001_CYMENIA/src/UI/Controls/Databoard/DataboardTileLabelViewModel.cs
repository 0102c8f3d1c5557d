/*
 * Supplies the header, value and units text and the colors for a databoard tile showing one
 * measurement. Header and units come from the measurement identifier. The value is computed from
 * the current session for elapsed time, remaining protocol time and current phase; for other types
 * it is the latest recorded data point converted to the display unit, or "--" when there is none.
 * Types that IsSyntheticMeasurement accepts are refreshed by the session's ElapsedTimeChanged
 * event; others are refreshed by measurement data notifications, and an inactivity timer blanks
 * them when stale. Model, session and display-unit changes recompute all three texts.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Data;
using CYMENIA.Util;
using CYMENIA.Data.DataBoards;
using CYMENIA.IO;
using CYMENIA.UI.Themes;
using CYMENIA.Data.Model;
using CYMENIA.Common.Data.TypeExtensions;

namespace CYMENIA.UI.Controls.Databoard
{
    public class DataboardTileLabelViewModel : DataboardTileViewModel
    {
        /// <summary>
        /// Placeholder shown when no value is available; the view measures it as "00" when fitting
        /// fonts.
        /// </summary>
        public const string DefaultTileLabelValue = "--";
        /// <summary>
        /// Cached identifiers that the elapsed-time handler passes to UpdateValue.
        /// </summary>
        private static readonly MeasurementIdentifier ElapsedMeasurementId =
            MeasurementIdentifier.Create(MeasurementType.SessionElapsedTime);
        private static readonly MeasurementIdentifier RemainingMeasurementId =
            MeasurementIdentifier.Create(MeasurementType.ProtocolRemainingTime);
        private static readonly MeasurementIdentifier PhaseMeasurementId =
            MeasurementIdentifier.Create(MeasurementType.CurrentPhase);

        /// <summary>
        /// Serves as both the timer period and the staleness limit: a value older than 30 s at a
        /// check is replaced by the placeholder.
        /// </summary>
        private static readonly TimeSpan InactivityCheckInterval = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Set only in UpdateValue's default branch; default(DateTime) means no such read has
        /// happened yet.
        /// </summary>
        private DateTime LastDataUpdate;

        private string _headerText;
        private string _valueText;
        private string _unitsText;
        private Color _valueTextColor = Color.Black;
        private Color _labelTextColor = Color.FromHex("#008DC4");
        private bool _unitsVisible = true;
        /// <summary>
        /// Previous numeric value, compared with the session's current phase so a phase tile
        /// updates only when the phase changes.
        /// </summary>
        private float _lastValue;

        private DeviceTimer _checkInactivityTimer;

        /// <summary>
        /// The initial colors are replaced by the theme's data-tile colors when the application and
        /// its theme are available.
        /// </summary>
        public DataboardTileLabelViewModel(DataboardTile databoardTile) : base(databoardTile)
        {
            _valueTextColor = Color.Black;
            _labelTextColor = Theme.VmColor;

            OnUpdateTheme();
        }

        public string HeaderText
        {
            get => _headerText;
            set => SetProperty(ref _headerText, value);
        }

        public string ValueText
        {
            get => _valueText;
            set => SetProperty(ref _valueText, value);
        }

        public string UnitsText
        {
            get => _unitsText;
            set => SetProperty(ref _unitsText, value);
        }

        public Color ValueTextColor
        {
            get => _valueTextColor;
            set => SetProperty(ref _valueTextColor, value);
        }

        public Color LabelTextColor
        {
            get => _labelTextColor;
            set => SetProperty(ref _labelTextColor, value);
        }

        public bool UnitsVisible
        {
            get => _unitsVisible;
            set => SetProperty(ref _unitsVisible, value);
        }

        private SessionManager SessionManager => VO2Application.Current.SessionManager;

        /// <summary>
        /// Detaches the elapsed-time handler from whichever session is current at disposal.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            UnBindSessionElapsedTime();
        }

        protected override void OnModelChanged(DataboardTile newModel, DataboardTile oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            // The old model is recomputed first and the new model's texts then overwrite it; an
            // Unknown type in either throws.
            if (oldModel != null)
            {
                UpdateModel(oldModel.MeasurementIdentifier);
            }

            if (newModel != null)
            {
                BindSessionElapsedTime();

                UpdateModel(newModel.MeasurementIdentifier);
            }
        }

        protected override void OnSessionChanged(Session newSession, Session oldSesion)
        {
            base.OnSessionChanged(newSession, oldSesion);

            // Unhooks the old session's event; BindSessionElapsedTime then attaches to
            // SessionManager.CurrentSession.
            if (oldSesion != null)
            {
                oldSesion.ElapsedTimeChanged -= OnSessionElapsedTimeChanged;
            }

            var model = Model;

            if (model != null)
            {
                BindSessionElapsedTime();

                UpdateModel(model.MeasurementIdentifier);
            }
        }

        public override void OnUpdateTheme()
        {
            base.OnUpdateTheme();

            var application = VO2Application.Current;

            // Colors change only when both the application and its theme exist.
            if (application != null && application.Theme != null)
            {
                ValueTextColor = application.Theme.DataTileTextColor;
                LabelTextColor = application.Theme.DataTileSecondaryTextColor;
            }
        }

        private void BindSessionElapsedTime()
        {
            var session = this.SessionManager.CurrentSession;

            if (session != null && this.Model != null)
            {
                // Removing before adding keeps the handler attached at most once however often
                // this runs; types that IsSyntheticMeasurement rejects end up detached.
                session.ElapsedTimeChanged -= OnSessionElapsedTimeChanged;

                if (this.Model.MeasurementType.IsSyntheticMeasurement())
                {
                    session.ElapsedTimeChanged += OnSessionElapsedTimeChanged;
                }
            }
        }

        private void UnBindSessionElapsedTime()
        {
            var session = this.SessionManager.CurrentSession;

            if (session != null)
            {
                session.ElapsedTimeChanged -= OnSessionElapsedTimeChanged;
            }
        }

        private void UpdateModel(MeasurementIdentifier measurementId)
        {
            // Unknown types throw InvalidOperationException; header and units are set before the
            // value.
            if (measurementId.Type == MeasurementType.Unknown)
            {
                throw new InvalidOperationException();
            }

            UpdateHeaderText(measurementId);
            UpdateUnits(measurementId);
            UpdateValue(measurementId);
        }

        /// <summary>
        /// Runs on every elapsed-time tick. Elapsed-time tiles always refresh; remaining-time tiles
        /// refresh only when the session has a protocol plan; phase tiles refresh only when the
        /// phase differs from _lastValue, so a last value of 2 and a current phase of 2 skip the
        /// update.
        /// </summary>
        private void OnSessionElapsedTimeChanged(object sender, EventArgs e)
        {
            if (IsDisposed || Model == null)
            {
                return;
            }

            var measurementId = Model.MeasurementIdentifier;

            if (measurementId.Type == MeasurementType.SessionElapsedTime)
            {
                UpdateValue(ElapsedMeasurementId);
            }
            else if (sender is Session session && session.HasProtocolPlan)
            {
                measurementId = Model.MeasurementIdentifier;
                if (measurementId.Type == MeasurementType.ProtocolRemainingTime)
                {
                    UpdateValue(RemainingMeasurementId);
                }
                else
                {
                    measurementId = Model.MeasurementIdentifier;
                    if (measurementId.Type == MeasurementType.CurrentPhase &&
                        (int)_lastValue != (int)session.ProtocolData.CurrentPhaseType)
                    {
                        UpdateValue(PhaseMeasurementId);
                    }
                }
            }
        }

        private void UpdateHeaderText(MeasurementIdentifier measurementId)
        {
            HeaderText = measurementId.ShortDisplayName();
        }

        private void UpdateUnits(MeasurementIdentifier measurementId)
        {
            var measurementUnit = DisplayMeasurementUnitHelper.GetDisplayMeasurementUnit(measurementId.Type);

            UnitsText = measurementUnit.GetShortLabel();
        }

        /// <summary>
        /// Converts the last data point of the current session's series from the type's default
        /// unit to its display unit; no session, no series or an empty series yields NaN.
        /// </summary>
        private float GetMeasurementsValue(MeasurementIdentifier measurementId)
        {
            var measurementsData = this.SessionManager.CurrentSession?.Data.GetMeasurementsData(measurementId);

            if (measurementsData?.Count > 0)
            {
                var lastMeasurementData = measurementsData.Last();
                var value = lastMeasurementData.Value;

                var measurementType = measurementId.Type;

                var defaultUnit =
                    measurementType.DefaultUnits();

                var displayUnit =
                    DisplayMeasurementUnitHelper.GetDisplayMeasurementUnit(measurementType);

                return MeasurementUnitConverter.Convert(defaultUnit, displayUnit, value);
            }

            return float.NaN;
        }

        private void UpdateValue(MeasurementIdentifier measurementId)
        {
            float newValue;

            switch (measurementId.Type)
            {
                case MeasurementType.SessionElapsedTime:
                    Session currentSesion = this.SessionManager.CurrentSession;
                    // Elapsed and remaining times are whole floored seconds, so 125.7 s becomes
                    // 125; without a session they are 0.
                    newValue = currentSesion == null ? 0 : (float)Math.Floor(currentSesion.ElapsedTime.TotalSeconds);
                    break;
                case MeasurementType.ProtocolRemainingTime:
                    Session session = this.SessionManager.CurrentSession;
                    newValue = session == null ? 0 : (float)Math.Floor(session.RemainingProtocolTime.TotalSeconds);
                    break;
                case MeasurementType.CurrentPhase:
                    Session currentSession = this.SessionManager.CurrentSession;
                    // The phase is its numeric value, or -1 unless a started session with a
                    // protocol plan exists.
                    newValue = (currentSession != null && currentSession.HasProtocolPlan && currentSession.StartTime.HasValue)
                        ? (int)currentSession.ProtocolData.CurrentPhaseType
                        : -1f;
                    break;
                default:
                    newValue = GetMeasurementsValue(measurementId);
                    // Stamps the read time even when the value is NaN, which restarts the
                    // inactivity window.
                    LastDataUpdate = DateTime.Now;
                    break;
            }

            // NaN becomes the placeholder; other values are formatted according to the measurement
            // type.
            var strValue = float.IsNaN(newValue) ? DefaultTileLabelValue :
                    RoundedNumericValuesConverter.GetFloatStringValue(measurementId.Type, newValue);

            ValueText = strValue;
            _lastValue = newValue;

            UpdateInactivityTimer(measurementId.Type);
        }

        private void UpdateInactivityTimer(MeasurementType measurementType)
        {
            var requireTimer = false;

            // Only types that IsSyntheticMeasurement rejects get a timer; one is created when none
            // exists or the previous one is disposed, so repeated updates reuse it.
            if (measurementType.IsSyntheticMeasurement())
            {
                requireTimer = false;
            }
            else
            {
                requireTimer = true;
            }

            if (requireTimer)
            {
                if (_checkInactivityTimer == null || _checkInactivityTimer.IsDisposed)
                {
                    _checkInactivityTimer = new DeviceTimer("inactivity timer", InactivityCheckInterval,
                        OnCheckTimeoutOfValues);
                }
            }
        }

        private bool OnCheckTimeoutOfValues()
        {
            // With no model, no data read yet, or a current session in the Ready state, the
            // placeholder is shown and false is returned.
            if (Model == null ||
                LastDataUpdate == default(DateTime) ||
                SessionManager.CurrentSession?.State == SessionState.Ready)
            {
                ValueText = DefaultTileLabelValue;
                return false;
            }

            // Verify last update time.
            if (DateTime.Now - LastDataUpdate > InactivityCheckInterval)
            {
                ValueText = DefaultTileLabelValue;
            }

            return true;
        }

        protected override void OnMeasurementDataChanged(MeasurementIdentifier identifier,
           System.Collections.Generic.IEnumerable<MeasurementDataPoint> measurementsData)
        {
            // Value updates are skipped while the application is in background mode.
            if (VO2Application.BackgroundMode)
            {
                return;
            }

            UpdateValue(identifier);
        }

        protected override void OnMeasurementDataReset(MeasurementIdentifier measurementIdentifier)
        {
            var value = GetMeasurementsValue(measurementIdentifier);

            // After a reset the value is refreshed only if data remains; otherwise the previously
            // shown text stays.
            if (float.IsNaN(value) == false)
            {
                UpdateValue(measurementIdentifier);
            }
        }

        protected override void OnDisplayMeasurementUnitChanged()
        {
            var model = Model;

            if (model != null)
            {
                // Reruns the full update so both the units text and the converted value follow the
                // new display unit.
                UpdateModel(model.MeasurementIdentifier);
            }
        }
    }
}
