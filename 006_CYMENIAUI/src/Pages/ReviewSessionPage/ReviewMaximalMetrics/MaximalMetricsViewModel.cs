/*
 * Presents a step test's maximal values (VO2, heart rate, intensity, VE, Tv, Rf) from a
 * MaximalMetricsContainer for display and editing in the review session. Each numeric property
 * reads a clamped model value and writes through a private Update method. That method gives up
 * while busy, with no model, or with an unchanged value; otherwise it calls the matching container
 * update and, on success, marks the view model modified and re-raises every property through
 * Invalidate. When a new model is set, OnModelChanged runs Refresh, which clears the modified flag
 * and converts a speed intensity into the configured display unit. Only a VO2 edit also looks up,
 * in the session's measurements, the time at which the new value occurs.
 */
using System;
using CYMENIA.Common.Analysis.Studies.Protocol;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.MaximalMetrics;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewMaximalMetrics
{
    public class MaximalMetricsViewModel : ViewModel<MaximalMetricsContainer>
    {
        /// <summary>
        /// Source of the measurement session and protocol data, read only by UpdateVo2 to find when
        /// an edited VO2 value occurs.
        /// </summary>
        private readonly StepTestMetricsReviewItemViewModel _metricsViewModel;
        /// <summary>
        /// Set to true by a successful edit through this view model and reset to false by Refresh
        /// whenever the model changes.
        /// </summary>
        private bool _isModified;

        public MaximalMetricsViewModel(StepTestMetricsReviewItemViewModel metricsViewModel, MaximalMetricsContainer model)
            : base(model)
        {
            _metricsViewModel = metricsViewModel;
        }

        public bool IsModified => this._isModified;

        /// <summary>
        /// Also true when the container itself reports an edit, so edits already stored on the
        /// model still count after Refresh clears IsModified.
        /// </summary>
        public bool IsUserEdited => (this.IsModified || (this.Model != null && this.Model.IsEdited));

        public double Vo2
        {
            // Shows 0 without a model and otherwise bounds the stored value to 0..500, so a stored
            // 620 displays as 500; writes go to UpdateVo2, which may refuse them.
            get => (this.Model == null) ? 0 : MathUtil.Clamp(0, this.Model.Vo2.Value, 500);
            set => this.UpdateVo2(value);
        }

        public string Vo2Label => "VO2 max";

        public string Vo2UnitsLabel => "mL/kg/min";

        public double Hr
        {
            get => (this.Model == null) ? 0 : MathUtil.Clamp(0, this.Model.Hr.Value, 500);
            set => this.UpdateHr(value);
        }

        public string HrLabel => "HR max";

        public string HrUnitsLabel => "bpm";

        public double Intensity
        {
            // Intensity, like VE and Tv below, uses the wider 0..2000 bound, while Rf uses 0..500
            // like VO2 and HR.
            get => (this.Model == null) ? 0 : MathUtil.Clamp(0, this.Model.Intensity.Value, 2000);
            set => this.UpdateIntensity(value);
        }

        /// <summary>
        /// Type name plus " max"; with no model the null name concatenates as empty, giving just "
        /// max", while the units label falls back to "".
        /// </summary>
        public string IntensityLabel => this.Model?.Intensity.Identifier.Type.ShortDisplayName() + " max";

        public string IntensityUnitsLabel => this.Model?.Intensity.Units.GetShortLabel() ?? "";

        public double Ve
        {
            get => (this.Model == null) ? 0 : MathUtil.Clamp(0, this.Model.Ve.Value, 2000);
            set => this.UpdateVe(value);
        }

        public string VeLabel => this.Model?.Ve.Identifier.Type.ShortDisplayName() + " max";

        public string VeUnitsLabel => this.Model?.Ve.Units.GetShortLabel() ?? "";

        public double Tv
        {
            get => (this.Model == null) ? 0 : MathUtil.Clamp(0, this.Model.Tv.Value, 2000);
            set => this.UpdateTv(value);
        }

        public string TvLabel => this.Model?.Tv.Identifier.Type.ShortDisplayName() + " max";

        public string TvUnitsLabel => this.Model?.Tv.Units.GetShortLabel() ?? "";
        public double Rf
        {
            get => (this.Model == null) ? 0 : MathUtil.Clamp(0, this.Model.Rf.Value, 500);
            set => this.UpdateRf(value);
        }

        public string RfLabel => this.Model?.Rf.Identifier.Type.ShortDisplayName() + " max";

        public string RfUnitsLabel => this.Model?.Rf.Units.GetShortLabel() ?? "";

        /// <summary>
        /// Base handling runs first, then Refresh adjusts the new model and notifies the view.
        /// </summary>
        protected override void OnModelChanged(MaximalMetricsContainer newModel, MaximalMetricsContainer oldModel)
        {
            base.OnModelChanged(newModel, oldModel);
            this.Refresh(newModel);
        }

        private void Refresh(MaximalMetricsContainer container)
        {
            // Refresh runs inside a busy scope, the same state the Update methods check through
            // IsBusy before they write anything.
            using (this.BeginBusy())
            {
                this._isModified = false;

                if (container != null)
                {
                    var srcIntensityUnits = container.Intensity.Units;
                    // Only speed intensities are converted and any other unit is left as stored;
                    // for example 10 km/h with a display unit of MilesPerHour becomes a
                    // miles-per-hour value, and MilesPerHour is also used when no speed unit is
                    // configured.
                    if (srcIntensityUnits == MeasurementUnit.MilesPerHour || srcIntensityUnits == MeasurementUnit.KilometersPerHour)
                    {
                        var destIntensityUnits = CYMENIA.Data.ConfigurationManager.Current.GetDisplayMeasurementUnitOrDefault(MeasurementType.Speed, MeasurementUnit.MilesPerHour);
                        var convertedValue = MeasurementUnitConverter.Convert(srcIntensityUnits, destIntensityUnits, (float)container.Intensity.Value);
                        // Writes into the container passed in, so after a model change the model
                        // itself holds the converted value and unit.
                        container.UpdateIntensity(convertedValue, destIntensityUnits, false);
                    }
                }
            }

            // Raised after the busy scope ends so bound views reread values, labels and the
            // modified flags.
            this.Invalidate();
        }

        private bool UpdateVo2(double value)
        {
            // Nothing is written when there is no model or while IsBusy is true.
            if (this.IsBusy || this.Model == null)
                return false;
            // An equal value by MathUtil.DoubleEquals changes nothing and leaves IsModified alone,
            // so a binding writing back the shown value does not count as an edit.
            if (this.Model != null && MathUtil.DoubleEquals(value, this.Model.Vo2.Value))
                return false;

            using (this.BeginBusy())
            {
                // Stays null when the session has no VO2-by-weight series, and is then passed to
                // the model as null.
                TimeSpan? timeSpan = null;
                IMeasurementSession _session = this._metricsViewModel.StepTestMetrics.Session;
                ProtocolActualData actualData = this._metricsViewModel.StepTestMetrics.ProtocolData;
                
                var data = _session.Measurements.FindMeasurementsData(MeasurementType.OxygenConsumptionByWeight);
                if (data != null)
                {
                    // If the testing phase spans under one second, for example a start and end
                    // both at 0, the search range is widened from its start to the session's
                    // elapsed time.
                    var timeRange = actualData.FindTestingPhaseStartEnd();
                    if (timeRange.TotalSeconds < 1)
                        timeRange = new TimeSpanRange(timeRange.Min, _session.ElapsedTime);
                    // Searches the VO2-by-weight series for a time at which the new value occurs
                    // within that range.
                    timeSpan = data.FindTimeForValue((float)value, timeRange);
                }

                // The container decides whether the change is accepted; only then is the view
                // model marked modified and the view notified, otherwise false is returned and
                // IsModified is unchanged.
                if (this.Model.UpdateVo2(value, timeSpan))
                {
                    this._isModified = true;
                    this.Invalidate();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Same guards and flow as UpdateVo2 without the time lookup; UpdateIntensity, UpdateVe,
        /// UpdateTv and UpdateRf repeat this pattern for their own metric.
        /// </summary>
        private bool UpdateHr(double value)
        {
            if (this.IsBusy || this.Model == null)
                return false;
            if (this.Model != null && MathUtil.DoubleEquals(value, this.Model.Hr.Value))
                return false;

            using (this.BeginBusy())
            {
                if (this.Model.UpdateHr(value))
                {
                    this._isModified = true;
                    this.Invalidate();
                    return true;
                }
            }

            return false;
        }

        private bool UpdateIntensity(double value)
        {
            if (this.IsBusy || this.Model == null)
                return false;
            if (this.Model != null && MathUtil.DoubleEquals(value, this.Model.Intensity.Value))
                return false;

            using (this.BeginBusy())
            {
                if (this.Model.UpdateIntensity(value))
                {
                    this._isModified = true;
                    this.Invalidate();
                    return true;
                }
            }
            
            return false;
        }

        private bool UpdateVe(double value)
        {
            if (this.IsBusy || this.Model == null)
                return false;
            if (this.Model != null && MathUtil.DoubleEquals(value, this.Model.Ve.Value))
                return false;

            using (this.BeginBusy())
            {
                if (this.Model.UpdateVe(value))
                {
                    this._isModified = true;
                    this.Invalidate();
                    return true;
                }
            }

            return false;
        }

        private bool UpdateTv(double value)
        {
            if (this.IsBusy || this.Model == null)
                return false;
            if (this.Model != null && MathUtil.DoubleEquals(value, this.Model.Tv.Value))
                return false;

            using (this.BeginBusy())
            {
                if (this.Model.UpdateTv(value))
                {
                    this._isModified = true;
                    this.Invalidate();
                    return true;
                }
            }

            return false;
        }

        private bool UpdateRf(double value)
        {
            if (this.IsBusy || this.Model == null)
                return false;
            if (this.Model != null && MathUtil.DoubleEquals(value, this.Model.Rf.Value))
                return false;

            using (this.BeginBusy())
            {
                if (this.Model.UpdateRf(value))
                {
                    this._isModified = true;
                    this.Invalidate();
                    return true;
                }
            }

            return false;
        }

        private void Invalidate()
        {
            // Notifies every bound property, flags and labels included, since an edit or a model
            // swap can change values, labels and units together.
            this.RaisePropertyChanged(nameof(IsModified));
            this.RaisePropertyChanged(nameof(IsUserEdited));
            this.RaisePropertyChanged(nameof(this.Vo2));
            this.RaisePropertyChanged(nameof(this.Vo2Label));
            this.RaisePropertyChanged(nameof(this.Vo2UnitsLabel));
            this.RaisePropertyChanged(nameof(this.Hr));
            this.RaisePropertyChanged(nameof(this.HrLabel));
            this.RaisePropertyChanged(nameof(this.HrUnitsLabel));
            this.RaisePropertyChanged(nameof(this.Intensity));
            this.RaisePropertyChanged(nameof(this.IntensityLabel));
            this.RaisePropertyChanged(nameof(this.IntensityUnitsLabel));
            this.RaisePropertyChanged(nameof(this.Ve));
            this.RaisePropertyChanged(nameof(this.VeLabel));
            this.RaisePropertyChanged(nameof(this.VeUnitsLabel));
            this.RaisePropertyChanged(nameof(this.Tv));
            this.RaisePropertyChanged(nameof(this.TvLabel));
            this.RaisePropertyChanged(nameof(this.TvUnitsLabel));
            this.RaisePropertyChanged(nameof(this.Rf));
            this.RaisePropertyChanged(nameof(this.RfLabel));
            this.RaisePropertyChanged(nameof(this.RfUnitsLabel));
        }
    }
}
