/*
 * Backs the training-zone and ventilatory-threshold review for a step test. The
 * TrainingZoneContainer model is wrapped in one TrainingZoneViewModel row per zone. Edits to a
 * row's heart rate, intensity or calories, or to the VT1/VT2 heart rate or time, flow back into
 * TrainingZonesViewModel. It builds a new zone or Threshold, using the threshold metrics'
 * converter when one exists, writes it into the model, sets a modified flag, reruns validation and
 * raises property changes. Updates that arrive while the view model is busy are rejected.
 * TrainingZoneToColorConverter maps a zone type or zone row to its display colour.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TrainingZones;
using CYMENIA.Common.Analysis.Studies;
using CYMENIA.Common.Analysis.Studies.TrainingZones;
using CYMENIA.Common.Analysis.Studies.VentilatoryThreshold;
using CYMENIA.Common.Analysis.Studies.StepTest;
using CYMENIA.Common.Util;
using TrainingZone = CYMENIA.Common.Data.TrainingZones.TrainingZone;
using TrainingZoneTypes = CYMENIA.Common.Data.TrainingZones.TrainingZoneTypes;

using CYMENIA.UI.ViewModels;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;

using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewTrainingZones
{
    public class TrainingZonesViewModel : ViewModel<TrainingZoneContainer>
    {
        public string HrLabel { get; } = "Heart rate [BPM]";
        public string CaloriesLabel { get; } = "Calories [kcal/hr]";

        /// <summary>
        /// Source of the step-test metrics and data-presence flags. _metricAnalysis is read from it
        /// once, in the constructor, and its Converter links heart rate, time and full threshold
        /// values.
        /// </summary>
        private readonly StepTestMetricsReviewItemViewModel _metricsViewModel;
        private readonly VentilatoryThresholdMetrics _metricAnalysis;
        private IList<TrainingZoneViewModel> _items;
        /// <summary>
        /// These flags record edits made through this view model since the last RefreshZones, which
        /// resets both of them.
        /// </summary>
        private bool _vtModified = false;
        private bool _tzModified = false;

        /// <summary>
        /// UpdateWarnings fills these lists. Zone and step-test validation messages go to
        /// TrainingZoneWarnings, and ventilatory-threshold messages go to VTWarnings.
        /// </summary>
        public ObservableCollection<TrainingZoneWarningViewModel> TrainingZoneWarnings { get; } = new ObservableCollection<TrainingZoneWarningViewModel>();
        public ObservableCollection<TrainingZoneWarningViewModel> VTWarnings { get; } = new ObservableCollection<TrainingZoneWarningViewModel>();

        /// <summary>
        /// minimumVTTime and maximumVTTime are in seconds. They bound the time a threshold can be
        /// set to, and the times at which a heart-rate edit is turned into a full converter
        /// threshold.
        /// </summary>
        public TrainingZonesViewModel(
            StepTestMetricsReviewItemViewModel metricsViewModel,
            TrainingZoneContainer model,
            double minimumVTTime,
            double maximumVTTime) :
            base(model)
        {
            _metricsViewModel = metricsViewModel;
            _metricAnalysis = _metricsViewModel?.StepTestMetrics?.ThresholdMetrics;

            VTTimeMinimum = minimumVTTime;
            VTTimeMaximum = maximumVTTime;
        }

        #region Model
        /// <summary>
        /// Every model change rebuilds the zone rows, clears both modified flags and reruns
        /// validation.
        /// </summary>
        protected override void OnModelChanged(TrainingZoneContainer newModel, TrainingZoneContainer oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            RefreshZones(newModel);
        }
        #endregion

        #region Properties
        public bool IsVTModified => _vtModified;
        public bool IsTrainingZoneModified => _tzModified;
        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the null check guards only Model.IsEdited, and
        /// either modified flag alone makes this true.
        /// </summary>
        public bool IsUserEdited => IsTrainingZoneModified || IsVTModified || Model != null && Model.IsEdited;

        public double VTTimeMinimum { get; }
        public double VTTimeMaximum { get; }

        public bool IsHeartRateDataPresent => _metricsViewModel.IsHeartRateDataPresent;
        public bool IsVO2DataPresent => _metricsViewModel.IsVO2DataPresent;
        #endregion

        #region Ventilatory Threshold
        /// <summary>
        /// The getter clamps the stored heart rate to 0..230 for display. The setter starts an
        /// update only when the value differs from the model's, so a binding writing back the same
        /// value does not mark VT1 as modified.
        /// </summary>
        public double VT1
        {
            get => MathUtil.Clamp(0, Model.VT1.HeartRateValue, 230);
            set
            {
                if (!MathUtil.DoubleEquals(value, Model.VT1.HeartRateValue))
                {
                    UpdateThreshold(value, 1);
                }
            }
        }

        /// <summary>
        /// While VT1 has no heart rate, a time exactly at VTTimeMinimum is ignored, so a value
        /// sitting at the lower bound does not create a threshold on its own.
        /// </summary>
        public double VT1TimeSeconds
        {
            get => Model.VT1.TimeInSeconds;
            set
            {
                if (Model.VT1.IsHeartRateZero && MathUtil.DoubleEquals(value, VTTimeMinimum))
                {
                    return;
                }

                if (!MathUtil.DoubleEquals(value, Model.VT1.TimeInSeconds))
                {
                    UpdateThresholdTime(value, 1);
                }
            }
        }

        /// <summary>
        /// Derived from the seconds value. For example, 90 seconds gives 00:01:30.
        /// </summary>
        public TimeSpan VT1Time => TimeSpan.FromSeconds(VT1TimeSeconds);

        /// <summary>
        /// Uses the same clamping and change check as VT1, for threshold index 2.
        /// </summary>
        public double VT2
        {
            get => MathUtil.Clamp(0, Model.VT2.HeartRateValue, 230);
            set
            {
                if (!MathUtil.DoubleEquals(value, Model.VT2.HeartRateValue))
                {
                    UpdateThreshold(value, 2);
                }
            }
        }

        /// <summary>
        /// Uses the same lower-bound skip and change check as VT1TimeSeconds, for threshold index
        /// 2.
        /// </summary>
        public double VT2TimeSeconds
        {
            get => Model.VT2.TimeInSeconds;
            set
            {
                if (Model.VT2.IsHeartRateZero && MathUtil.DoubleEquals(value, VTTimeMinimum))
                {
                    return;
                }

                if (!MathUtil.DoubleEquals(value, Model.VT2.TimeInSeconds))
                {
                    UpdateThresholdTime(value, 2);
                }
            }
        }

        public TimeSpan VT2Time => TimeSpan.FromSeconds(VT2TimeSeconds);
        #endregion

        #region Training Zones
        public string IntensityLabel { get; private set; }
        /// <summary>
        /// True both when Items is null (no model) and when the container has no zones.
        /// </summary>
        public bool IsEmpty => Items == null || Items.Count < 1;
        public IList<TrainingZoneViewModel> Items
        {
            get => _items;
            private set => SetProperty(ref _items, value);
        }

        /// <summary>
        /// Missing heart-rate or VO2 data counts as a warning even when validation produced no
        /// message.
        /// </summary>
        public bool HasTrainingZoneWarnings
        {
            get
            {
                return TrainingZoneWarnings.Count > 0 || !IsHeartRateDataPresent || !IsVO2DataPresent;
            }
        }

        public bool HasVTWarnings
        {
            get
            {
                return VTWarnings.Count > 0 || !IsHeartRateDataPresent || !IsVO2DataPresent;
            }
        }

        /// <summary>
        /// Rows are numbered from 1 in container order, and each row passes that number back to
        /// UpdateZone as its divider. IntensityLabel comes from the first zone and is left
        /// unchanged when there are no zones.
        /// </summary>
        private void RefreshZones(TrainingZoneContainer container)
        {
            // The busy scope makes the update methods reject input while the rows are rebuilt.
            using (BeginBusy(""))
            {
                _vtModified = false;
                _tzModified = false;

                if (container == null)
                {
                    Items = null;
                }
                else
                {
                    var result = new List<TrainingZoneViewModel>();
                    int i = 1;
                    foreach (var t in container.Zones)
                    {
                        result.Add(new TrainingZoneViewModel(this, i, t));
                        i++;
                    }
                    Items = result;

                    if (result.Count > 0)
                    {
                        IntensityLabel = result[0].IntensityTitle;
                    }
                }
            }

            // Warnings and notifications run after the busy scope has ended, so a null model also
            // reaches them.
            UpdateWarnings();
            InvalidateVT();
            InvalidateTrainingZones();
        }

        /// <summary>
        /// Both lists are cleared and refilled from scratch. With a null model they stay empty, so
        /// only the missing-data checks can still report warnings.
        /// </summary>
        private void UpdateWarnings()
        {
            VTWarnings.Clear();
            TrainingZoneWarnings.Clear();

            if (Model != null)
            {
                var validationResult = TrainingZoneValidator.Validate(Model);
                if (validationResult.Any())
                {
                    foreach (string message in AnalysisValidationCodeMessage.ToMessage(validationResult))
                    {
                        TrainingZoneWarnings.Add(new TrainingZoneWarningViewModel(message));
                    }
                }

                validationResult = VentilatoryThresholdValidator.Validate(Model);
                if (validationResult.Any())
                {
                    foreach (string message in AnalysisValidationCodeMessage.ToMessage(validationResult))
                    {
                        VTWarnings.Add(new TrainingZoneWarningViewModel(message));
                    }
                }

                //Step Test Validator
                validationResult = StepTestValidator.Validate(_metricsViewModel?.StepTestMetrics);
                // Step-test messages join the training-zone list, not the VT list.
                // StepTestValidator receives null when there are no step-test metrics.
                if (validationResult.Any())
                {
                    foreach (string message in AnalysisValidationCodeMessage.ToMessage(validationResult))
                    {
                        TrainingZoneWarnings.Add(new TrainingZoneWarningViewModel(message));
                    }
                }
            }

            // The Has properties are computed, so bindings are told to re-read them after the
            // lists change.
            RaisePropertyChanged(nameof(HasTrainingZoneWarnings));
            RaisePropertyChanged(nameof(HasVTWarnings));
        }
        #endregion

        #region Updates
        /// <summary>
        /// Returns false without changing anything when the view model is busy, when zoneDivider is
        /// outside 1..4 or past the row count, or when the model rejects the zone. For example,
        /// zoneDivider 2 edits Items[1] and model zone index 1.
        /// </summary>
        public bool UpdateZone(int zoneDivider, double? bpm, double? intensity, double? calories)
        {
            if (IsBusy)
            {
                return false;
            }

            if (zoneDivider < 1 || zoneDivider > 4)
            {
                return false;
            }

            var indexDivider = zoneDivider - 1;
            // Items must be non-null here. This check catches a divider past the current rows,
            // such as 4 when there are three zones.
            if(indexDivider < 0 || indexDivider >= Items.Count)
            {
                return false;
            }

            using (BeginBusy(""))
            {
                var zone = Items[indexDivider].Model;
                TrainingZone? newZone = null;

                var converter = _metricAnalysis?.Converter;
                // A heart-rate edit with a converter recalculates the whole zone from the
                // threshold metrics. Otherwise the zone is copied and only the given values are
                // replaced, keeping its type, VO2, VCO2 and intensity unit.
                if(bpm != null && converter != null)
                {
                    newZone = VentilatoryTrainingZoneFactory.CalculateTrainingZone(
                        _metricAnalysis,
                        zoneDivider,
                        bpm.GetValueOrDefault(zone.HeartRate),
                        intensity,
                        calories
                    );
                }
                else
                {
                    // Null arguments fall back to the current zone's values. For example, a
                    // calories edit of 450 keeps the old heart rate and intensity.
                    newZone = new TrainingZone(
                        zone.ZoneType,
                        bpm.GetValueOrDefault(zone.HeartRate),
                        zone.Vo2,
                        calories.GetValueOrDefault(zone.Calories),
                        intensity.GetValueOrDefault(zone.Intensity),
                        zone.IntensityUnit,
                        zone.VCo2
                    );
                }

                if (newZone != null)
                {
                    // The row is given the zone the container actually stored, not newZone, so it
                    // shows what the model kept.
                    if (Model.UpdateZone(indexDivider, newZone.Value))
                    {
                        Items[indexDivider].Model = Model[indexDivider];
                        _tzModified = true;
                        UpdateWarnings();
                        InvalidateTrainingZones();
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// thresholdIndex is 1 for VT1 and 2 for VT2. The bpm is rounded to one decimal and clamped
        /// to 0..220, so 145.46 becomes 145.5 and 231.46 becomes 220.
        /// </summary>
        private bool UpdateThreshold(double bpm, int thresholdIndex)
        {
            if(IsBusy)
            {
                return false;
            }    

            if(thresholdIndex < 1 || thresholdIndex > 2)
            {
                return false;
            }

            using (BeginBusy(""))
            {
                var bpmClamped = MathUtil.Clamp(0, Math.Round(bpm, 1), 220);
                var converter = _metricAnalysis?.Converter;
                // This default threshold carries only the clamped heart rate, with the other
                // values zero. It is kept when there is no converter, or when that heart rate maps
                // to a time outside VTTimeMinimum..VTTimeMaximum.
                var threshold = new Threshold(0, bpmClamped, 0, 0, 0);
                if(converter != null)
                {
                    var time = converter.HrToTimeInSeconds(bpmClamped);
                    if(!(time < VTTimeMinimum || time > VTTimeMaximum))
                    {
                        threshold = converter.ThresoldAtHeartRate(bpmClamped);
                    }
                }

                // If the model rejects the update, the flags and warnings stay as they were and
                // false is returned.
                if (Model.UpdateVT(thresholdIndex, threshold, true))
                {
                    _vtModified = true;
                    UpdateWarnings();
                    InvalidateVT();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The time is rounded to whole seconds and clamped to the VT range. With a range of
        /// 60..900, 47.6 becomes 60 and 300.4 becomes 300.
        /// </summary>
        private bool UpdateThresholdTime(double timeSeconds, int thresholdIndex)
        {
            if (IsBusy)
            {
                return false;
            }

            if (thresholdIndex < 1 || thresholdIndex > 2)
            {
                return false;
            }

            using (BeginBusy(""))
            {
                var timeSpan = TimeSpan.FromSeconds(MathUtil.Clamp(VTTimeMinimum, Math.Round(timeSeconds), VTTimeMaximum));
                var converter = _metricAnalysis?.Converter;
                // This time-only threshold is kept when there is no converter, or when the
                // converter gives a zero heart rate, or one above 220, at that time.
                var threshold = new Threshold(timeSpan, 0, 0, 0, 0);
                if(converter != null)
                {
                    var hr = converter.TimeToHR(timeSpan);
                    if(!MathUtil.IsDoubleZero(hr) && hr <= 220)
                    {
                        threshold = converter.ThresoldAtTime(timeSpan);
                    }
                }

                if (Model.UpdateVT(thresholdIndex, threshold, true))
                {
                    _vtModified = true;
                    UpdateWarnings();
                    InvalidateVT();
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The VT getters read straight from the model, so every derived property, including
        /// IsUserEdited, has to be raised after a change.
        /// </summary>
        private void InvalidateVT()
        {
            RaisePropertyChanged(nameof(IsVTModified));
            RaisePropertyChanged(nameof(VT1));
            RaisePropertyChanged(nameof(VT2));
            RaisePropertyChanged(nameof(VT1Time));
            RaisePropertyChanged(nameof(VT2Time));
            RaisePropertyChanged(nameof(VT1TimeSeconds));
            RaisePropertyChanged(nameof(VT2TimeSeconds));
            RaisePropertyChanged(nameof(IsUserEdited));
        }

        /// <summary>
        /// IntensityLabel is raised here because RefreshZones can change it.
        /// </summary>
        private void InvalidateTrainingZones()
        {
            RaisePropertyChanged(nameof(IsTrainingZoneModified));
            RaisePropertyChanged(nameof(IsUserEdited));
            RaisePropertyChanged(nameof(IsEmpty));
            RaisePropertyChanged(nameof(IntensityLabel));
        }
        #endregion
    }

    /// <summary>
    /// A row for one zone. Index is its 1-based position and is passed to UpdateZone as the
    /// divider. The setters never change Model themselves; after a successful update the container
    /// assigns the stored zone, which triggers InvalidateValues.
    /// </summary>
    public class TrainingZoneViewModel : ViewModel<TrainingZone>
    {
        public TrainingZoneViewModel(TrainingZonesViewModel container, int index, TrainingZone model) :
            base(model)
        {
            Container = container;
            Index = index;
        }

        public TrainingZonesViewModel Container { get; }
        public int Index { get; }

        public TrainingZoneTypes ZoneType => Model.ZoneType;

        public string Title => Formatter.GetTitle();

        public string HeartRateTitle => Formatter.GetHrTitle();
        public string HeartRateDetails => Formatter.GetHrString();

        public string IntensityTitle => Formatter.GetIntensityTitle();
        public string IntensityDetails => Formatter.GetIntensityString();

        public string CaloryTitle => Formatter.GetCalTitle();
        public string CaloryDetails => Formatter.GetCalString();

        /// <summary>
        /// A new formatter is built on each read, so the titles and detail texts follow the current
        /// Model.
        /// </summary>
        private TrainingZoneFormatter Formatter => new TrainingZoneFormatter(Model);

        public double HeartRate
        {
            get => Model.HeartRate;
            set
            {
                if (!MathUtil.DoubleEquals(Model.HeartRate, value))
                {
                    // The result is not checked. If the update is rejected, Model is unchanged and
                    // the getter keeps returning the old value.
                    Container.UpdateZone(Index, value, null, null);
                }
            }
        }

        public double Intensity
        {
            get => Model.Intensity;
            set
            {
                if (!MathUtil.DoubleEquals(Model.Intensity, value))
                {
                    Container.UpdateZone(Index, null, value, null);
                }
            }
        }

        public double Calories
        {
            get => Model.Calories;
            set
            {
                if (!MathUtil.DoubleEquals(Model.Calories, value))
                {
                    Container.UpdateZone(Index, null, null, value);
                }
            }
        }

        #region Model
        protected override void OnModelChanged(TrainingZone newModel, TrainingZone oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            InvalidateValues();
        }
        #endregion

        #region Private
        /// <summary>
        /// Refreshes the editable values and their detail strings after the container assigns a new
        /// zone.
        /// </summary>
        private void InvalidateValues()
        {
            RaisePropertyChanged(nameof(HeartRate));
            RaisePropertyChanged(nameof(Intensity));
            RaisePropertyChanged(nameof(Calories));

            RaisePropertyChanged(nameof(HeartRateDetails));
            RaisePropertyChanged(nameof(IntensityDetails));
            RaisePropertyChanged(nameof(CaloryDetails));
        }
        #endregion
    }

    public class TrainingZoneToColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Values that are neither a zone type nor a zone view model fall back to the green
            // (Moderate) zone. The colours are the report's zone colours.
            TrainingZoneTypes zone = TrainingZoneTypes.Moderate;
            if (value is TrainingZoneTypes type)
            {
                zone = type;
            }

            // A zone row supplies its own model's zone type in place of the default.
            if (value is TrainingZoneViewModel tz)
            {
                zone = tz.Model.ZoneType;
            }

            switch (zone)
            {
                case TrainingZoneTypes.Light:
                    {
                        return Color.FromRgb(209, 227, 243);
                    }
                case TrainingZoneTypes.Moderate:
                    {
                        return Color.PaleGreen;
                    }
                case TrainingZoneTypes.Vigorous:
                    {
                        return Color.FromRgb(255, 233, 119);
                    }
                case TrainingZoneTypes.Maximal:
                    {
                        return Color.FromRgb(255, 208, 123);
                    }
                // The grey (VeryLight) zone and zone types without an entry of their own show
                // light grey.
                default:
                    return Color.LightGray;
            }
        }

        /// <summary>
        /// The colours are for display only, so converting a colour back to a zone is not
        /// supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
