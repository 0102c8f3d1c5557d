/*
 * Builds the live summary charts for the current recording session, one OxyPlot line chart per
 * measurement channel and type that has data. SessionManager.SessionChanged moves the
 * ElapsedTimeChanged subscription to the new session, clears the charts and forces an update. Each
 * elapsed-time tick runs OnSessionUpdated, which is throttled to one pass per update period. A
 * pass walks every device type, channel and visible measurement type, and ProcessSessionDataFor
 * appends stepped points per period to a cached plot model. When a new model appears or the counts
 * differ, UpdatePlotViewModels rebuilds every model from full session data on the main thread and
 * publishes them as cell view models. _measurementTypePlotModels is shared between these paths
 * under the _sync lock.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Humanizer;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xamarin.Essentials;
using Xamarin.Forms;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Util;
using CYMENIA.IO;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.UI.Pages.RecordPage;
using CYMENIA.UI.ViewModels;
using CYMENIA.IO.Devices.DeviceServices;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.UI.Util;
using CYMENIA.Util;
using CYMENIA.UI.Controls.Carousel;
using CYMENIA.UI.Pages.RecordPage.Summary;
using CYMENIA.UI.Controls;
using CYMENIA.Core.Message;
using CYMENIA.Common.Plot.Scale;
using CYMENIA.Threading;

namespace CYMENIA.UI.Pages.RecordPage.Summary
{
    public class SummarySessionCarouselViewModel: CarouselLayoutViewModel
    {
        /// <summary>
        /// Measurement types never charted in the summary, even when the report would show them.
        /// </summary>
        private readonly MeasurementType[] IGNORED_MEASUREMENTS = {
            MeasurementType.OxygenSensorHumidity,
            MeasurementType.AmbientPressure,
            MeasurementType.FlowSensorTemp
        };

        /// <summary>
        /// Sets both the minimum session time between update passes in the foreground and the width
        /// of each stepped segment in ProcessSessionDataFor.
        /// </summary>
        private readonly TimeSpan UPDATE_PERIOD = TimeSpan.FromSeconds(10);
        /// <summary>
        /// Replaces UPDATE_PERIOD as the throttle interval while the app is in background mode; the
        /// segment width stays at UPDATE_PERIOD.
        /// </summary>
        private readonly TimeSpan UPDATE_PERIOD_BACKGROUND = TimeSpan.FromSeconds(75);

        // Measurements by types vs Plot
        private readonly Dictionary<MeasurementIdentifier, PlotModel> _measurementTypePlotModels;
        /// <summary>
        /// Guards _measurementTypePlotModels, which is read and written both from session updates
        /// and from the main-thread rebuild.
        /// </summary>
        private object _sync = new object();
        /// <summary>
        /// Session time of the last processed pass, floored to whole seconds. Zero means no pass
        /// yet, which disables throttling for the next call.
        /// </summary>
        private TimeSpan _lastUpdateTime;
        private IMeasurementPlotScaleProvider _scaleProvider;

        private IList<SummaryDataCellViewModel> _plotViewModels = new List<SummaryDataCellViewModel>();
        private bool _noPlotViewModels = true;

        public IList<SummaryDataCellViewModel> PlotViewModels
        {
            get { return _plotViewModels; }
            // The reference comparison means only a new list instance raises notifications;
            // UpdatePlotViewModels always assigns a new list.
            private set
            {
                if (_plotViewModels != value)
                {
                    _plotViewModels = value;
                    NoPlotViewModels = _plotViewModels.Count == 0;
                    RaisePropertyChanged();
                    RaisePropertyChanged(nameof(NoPlotViewModels));
                }
            }
        }

        public bool NoPlotViewModels
        {
            get { return _noPlotViewModels; }
            set { SetProperty(ref _noPlotViewModels, value); }
        }

        public SummarySessionCarouselViewModel()
        {
            _measurementTypePlotModels = new Dictionary<MeasurementIdentifier, PlotModel>();
            Title = "Summary";
            ToolbarItems = new System.Collections.ObjectModel.ObservableCollection<ToolbarItem>();

            _lastUpdateTime = TimeSpan.Zero;
            _scaleProvider = new DefaultMeasurementPlotScale();

            // The constructor attaches to SessionChanged, and OnDispose detaches it along with the
            // current session's ElapsedTimeChanged handler.
            DefaultServiceLocator.Get<SessionManager>().SessionChanged += OnSessionChanged;

            MessageHelper.Subscribe<ThemeChangedEvent>(this, (sender, message) =>
            {
                OnUpdateTheme();
            });
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            var sessionManager = DefaultServiceLocator.Get<SessionManager>();

            if (sessionManager != null)
            {
                sessionManager.SessionChanged -= OnSessionChanged;
                if (sessionManager.CurrentSession != null)
                    sessionManager.CurrentSession.ElapsedTimeChanged -= OnSessionUpdated;
            }
        }

        private void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            // The old session's handler is removed so its later ticks cannot feed charts belonging
            // to the new session.
            if (e.OldSession != null)
            {
                e.OldSession.ElapsedTimeChanged -= OnSessionUpdated;
            }

            lock (_sync)
            {
                // Cached models are dropped so the new session builds fresh charts from its own
                // data.
                _measurementTypePlotModels.Clear();
            }

            var newSession = e.NewSession;
            if (newSession != null)
            {
                // Removing before adding keeps the handler attached once, even if this session was
                // already subscribed.
                newSession.ElapsedTimeChanged -= OnSessionUpdated;
                newSession.ElapsedTimeChanged += OnSessionUpdated;
            }
            // Resetting to zero lets the forced call below run without throttling, and
            // UpdatePlotViewModels then publishes the result.
            _lastUpdateTime = TimeSpan.Zero;
            OnSessionUpdated(newSession, EventArgs.Empty);

            UpdatePlotViewModels();
        }

        private DataPoint CreatePlotDataPoint(MeasurementDataPoint deviceMeasurementDataPoint, MeasurementUnit currentUnits, MeasurementUnit displayUnits)
        {
            // Maps the time to OxyPlot's TimeSpanAxis scale and converts the value only when the
            // two units differ.
            var x = global::OxyPlot.Axes.TimeSpanAxis.ToDouble(deviceMeasurementDataPoint.Time);
            var y = deviceMeasurementDataPoint.Value;
            if (currentUnits != displayUnits)
            {
                y = MeasurementUnitConverter.Convert(currentUnits, displayUnits, y);
            }
            return new DataPoint(x, y);
        }

        private TimeSpan GetUpdatePeriod()
        {
            if (UIHelper.BackgroundMode)
            {
                return UPDATE_PERIOD_BACKGROUND;
            }
            return UPDATE_PERIOD;
        }

        private void OnSessionUpdated(object sender, EventArgs args)
        {
            // Only Session senders are processed; a null sender, as on a cleared session,
            // returns early.
            var session = sender as Session;
            if (sender == null)
            {
                return;
            }

            bool resetPlotModels = false;

            // Check if there's a macro data update
            TimeSpan previewTime = TimeSpan.FromSeconds(Math.Floor(_lastUpdateTime.TotalSeconds));
            TimeSpan sessionTime = TimeSpan.FromSeconds(Math.Floor(session.ElapsedTime.TotalSeconds));
            // With a period of 10 s: last pass at 30 s and session at 38.7 s floors to 38, and 8 <
            // 10 returns. At 40.2 s it floors to 40, 10 is not < 10, so the pass runs and records
            // 40.
            if (previewTime > TimeSpan.Zero && (sessionTime - previewTime) < GetUpdatePeriod())
            {
                // No need to update, since the update time hasn't passed
                return;
            }
            _lastUpdateTime = sessionTime;

            var sessionData = session.Data;
            foreach (var deviceType in IOHelper.DeviceTypes.ToArray())
            {
                foreach (var measurementChannel in (MeasurementChannel[])Enum.GetValues(typeof(MeasurementChannel)))
                {
                    foreach (var deviceMeasurementType in IOHelper.GetDeviceMeasurementTypes(deviceType))
                    {
                        if (!deviceMeasurementType.IsVisibleInReport() || IGNORED_MEASUREMENTS.Contains(deviceMeasurementType))
                        {
                            continue;
                        }
                        // The step's planned power is not charted when measured power exists.
                        if (deviceMeasurementType == MeasurementType.StepPowerIntensity && sessionData.ContainsMeasurementData(MeasurementType.CyclingPower))
                        {
                            continue;
                        }

                        // Only channels that this measurement type declares as supported are
                        // processed.
                        if (!deviceMeasurementType.GetSupportsMeasurementChannels().Contains(measurementChannel))
                        {
                            continue;
                        }

                        ProcessSessionDataFor(sessionData, measurementChannel, deviceMeasurementType, previewTime, sessionTime, ref resetPlotModels);
                    }
                }
            }

            // Cell view models are rebuilt only when a model was added during this pass or the
            // published list no longer matches the cache size.
            if (resetPlotModels || PlotViewModels.Count != _measurementTypePlotModels.Count)
            {
                UpdatePlotViewModels();
            }
        }

        private void ProcessSessionDataFor(SessionData sessionData, MeasurementChannel deviceMeasurementChannel, MeasurementType deviceMeasurementType, TimeSpan cutOffMin, TimeSpan cutOffMax, ref bool resetPlotModels)
        {
            PlotModel plotModel = null;

            var measurementIdenitifier = MeasurementIdentifier.Create(deviceMeasurementChannel, deviceMeasurementType);
            // Nothing is created for identifiers without stored data, so empty charts never
            // appear.
            if (!sessionData.ContainsMeasurementData(measurementIdenitifier))
            {
                return;
            }

            var measurements = sessionData.GetMeasurementsData(measurementIdenitifier);
            if (measurements.Count <= 0)
            {
                return;
            }

            var currentUnit = DisplayMeasurementUnitHelper.GetDisplayMeasurementUnit(deviceMeasurementType);
            var defaultUnit = deviceMeasurementType.DefaultUnits();

            lock (_sync)
            {
                // A model is created and cached on first sight of data for this identifier, and
                // resetPlotModels is set so the caller republishes. If GraphHelper returns null,
                // nothing is cached and the method returns below.
                if (!_measurementTypePlotModels.TryGetValue(measurementIdenitifier, out plotModel))
                {
                    plotModel = GraphHelper.CreatePlotModel(measurementIdenitifier, currentUnit);

                    if (plotModel != null)
                    {
                        GraphHelper.SetAxisColorForUI(plotModel, true, true);
                        _measurementTypePlotModels.Add(measurementIdenitifier, plotModel);
                        resetPlotModels = true;
                    }
                }
            }

            var lineSeries = plotModel?.Series.FirstOrDefault() as LineSeries;
            if (lineSeries == null)
            {
                return;
            }

            var lastMeasurementReadingTime = measurements.Last();
            var lastPlotReadingTime = lineSeries.Points.LastOrDefault();
            // Trailing plot points later than the newest measurement are removed. On an empty
            // series, LastOrDefault gives a default point with X = 0.
            while (lastPlotReadingTime.X > TimeSpanAxis.ToDouble(lastMeasurementReadingTime.Time))
            {
                lineSeries.Points.RemoveAt(lineSeries.Points.Count - 1);
                lastPlotReadingTime = lineSeries.Points.LastOrDefault();
            }

            var assumedMeasurementIndex = measurements.Count - 1;
            // Scans backwards for the newest measurement whose time lies within [cutOffMin,
            // cutOffMax]. If none matches, the index ends at -1 before MathUtil.Clamp is applied.
            for (; assumedMeasurementIndex >= 0; assumedMeasurementIndex--)
            {
                var orderedDataPoint = measurements.GetAt(assumedMeasurementIndex);
                if (orderedDataPoint.Time >= cutOffMin && orderedDataPoint.Time <= cutOffMax)
                {
                    break;
                }
            }
            assumedMeasurementIndex = MathUtil.Clamp(0, assumedMeasurementIndex, measurements.Count);

            if (assumedMeasurementIndex > 0)
            {
                // Steps further back to the newest measurement at or before the last plotted X, so
                // appending resumes from data already on the chart.
                for (; assumedMeasurementIndex >= 0; assumedMeasurementIndex--)
                {
                    var orderedDataPoint = measurements.GetAt(assumedMeasurementIndex);
                    if (lastPlotReadingTime.X >= TimeSpanAxis.ToDouble(orderedDataPoint.Time))
                    {
                        break;
                    }
                }
            }
            
            assumedMeasurementIndex = MathUtil.Clamp(0, assumedMeasurementIndex, measurements.Count);

            // This reading is too old for the end of the graph, show a straight line to max range
            var lastMeasurementTime = lastMeasurementReadingTime.Time;
            // With a 10 s period, the threshold is cutOffMin minus 12.5 s; for cutOffMin 40 s, a
            // last reading at 27 s counts as stale. In that case, a single point at that reading's
            // time with Y = 0 is added only when the last plotted X is zero.
            if (lastMeasurementTime <= cutOffMin - TimeSpan.FromSeconds(GetUpdatePeriod().TotalSeconds * 1.25f))
            {
                if (Math.Abs(lastPlotReadingTime.X) < double.Epsilon)
                {
                    lineSeries.Points.Add(new DataPoint(TimeSpanAxis.ToDouble(lastMeasurementReadingTime.Time), 0));
                }
            }
            else
            {
                var cutOffPeriod = cutOffMin;
                var cutOffPeriodEnd = cutOffMin + UPDATE_PERIOD;

                var lastScaledValidDeviceData = measurements.GetAt(assumedMeasurementIndex);

                // Groups measurements into UPDATE_PERIOD segments starting at cutOffMin. Readings
                // before the segment end advance the index, and each segment ends with one point
                // at the segment end holding the last reading's value. Example with cutOffMin 30
                // s, readings 31, 35, 39 and then 41: the first three are taken and 41 closes the
                // segment, adding (40 s, value at 39).
                while (cutOffPeriod < cutOffMax && assumedMeasurementIndex < measurements.Count)
                {
                    var scaledDataPoint = measurements.GetAt(assumedMeasurementIndex);
                    if (scaledDataPoint.Time >= cutOffPeriodEnd)
                    {
                        // Skip this data, doesn't match a macro read period
                    }
                    else
                    {
                        lastScaledValidDeviceData = scaledDataPoint;

                        cutOffPeriod = scaledDataPoint.Time;

                        ++assumedMeasurementIndex;
                        // More readings remain, so the segment is not closed yet. When the data
                        // runs out, the code below still emits the final point and the loop then
                        // ends.
                        if (assumedMeasurementIndex < measurements.Count)
                        {
                            continue;
                        }
                    }

                    var x = TimeSpanAxis.ToDouble(lastScaledValidDeviceData.Time);
                    var measurementValue = lastScaledValidDeviceData.Value;
                    // this is still assuming the measurements and graph are the same unie
                    if (defaultUnit != currentUnit)
                    {
                        measurementValue = MeasurementUnitConverter.Convert(defaultUnit, currentUnit, measurementValue);
                    }
                    var dataPoint = new DataPoint(x, measurementValue);

                    // Hack for time model so that we start rendering the graph at 0
                    if (lineSeries.Points.Count == 0)
                    {
                        dataPoint = new DataPoint(global::OxyPlot.Axes.TimeSpanAxis.ToDouble(cutOffMin), dataPoint.Y);
                        lineSeries.Points.Add(dataPoint);
                    }

                    // X is replaced by the segment end, so the chart forms a step; the X computed
                    // from the reading's own time is only used through the first-point case above.
                    dataPoint = new DataPoint(global::OxyPlot.Axes.TimeSpanAxis.ToDouble(cutOffPeriodEnd), dataPoint.Y);
                    lineSeries.Points.Add(dataPoint);
                    cutOffPeriodEnd += UPDATE_PERIOD;
                }
            }

            {
                if (plotModel != null)
                {
                    UpdatePlotAxis(plotModel, deviceMeasurementType, currentUnit);

                    plotModel.SafePlotModelInvalidate(true);
                }
            }
        }

        private void UpdatePlotAxis(PlotModel plotModel, MeasurementType measurementType, MeasurementUnit measurementUnit)
        {
            var lineSeries = plotModel?.Series.FirstOrDefault() as LineSeries;
            if(lineSeries == null)
            {
                return;
            }

            // When the series has no resolved axis object, the axis is looked up by the series'
            // key.
            var xAxis = lineSeries.XAxis;
            if (xAxis == null)
            {
                xAxis = plotModel.GetAxisOrDefault(lineSeries.XAxisKey, null);
            }

            var session = DefaultServiceLocator.Get<SessionManager>().CurrentSession;
            if (xAxis != null && session != null)
            {
                var elapsedTime = session.ElapsedTime;
                // The time axis always spans from zero to the current elapsed time, so the chart
                // grows as the session runs.
                xAxis.Minimum = global::OxyPlot.Axes.TimeSpanAxis.ToDouble(TimeSpan.Zero);
                xAxis.Maximum = global::OxyPlot.Axes.TimeSpanAxis.ToDouble(elapsedTime);
            }

            var yAxis = lineSeries.YAxis as LinearAxis;
            if (yAxis != null && lineSeries.Points.Any())
            {
                var dataMin = lineSeries.Points.Min(x => x.Y);
                var dataMax = lineSeries.Points.Max(x => x.Y);
                // The Y range comes from the minimum and maximum plotted values, with the scale
                // provider and measurement type deciding the final axis range.
                GraphHelper.UpdateYAxisRange(yAxis, _scaleProvider, measurementType, measurementUnit, dataMin, dataMax);
            }
        }

        private void UpdatePlotViewModels()
        {
            // Runs on the main thread because it replaces the bound PlotViewModels list.
            ThreadHelper.RunOnMainThread(() =>
            {
                List<PlotModel> subPlotModels;
                lock (_sync)
                    subPlotModels = _measurementTypePlotModels.Values.ToList();

                var currentSession = DefaultServiceLocator.Get<SessionManager>().CurrentSession;
                if (currentSession != null)
                {
                    lock (_sync)
                    {
                        // Need to refresh the measurements on the sub cells too, because the scale may have changed
                        if (PlotViewModels.Count > 0 && _measurementTypePlotModels.Count > 0)
                        {
                            foreach (var measurementIdentifier in _measurementTypePlotModels.Keys.ToArray())
                            {
                                // Each model is recreated from the full stored data converted to
                                // display units, replacing the incrementally built series for that
                                // identifier.
                                var origMeasurementData = currentSession.Data.GetMeasurementsData(measurementIdentifier);
                                var measurements = DisplayMeasurementUnitHelper.ConvertInternalToDisplay(origMeasurementData);
                                var plotModel = GraphHelper.CreatePlotModel(measurementIdentifier, measurements.MeasurementUnit, measurements);

                                GraphHelper.SetAxisColorForUI(plotModel, true, true);
                                _measurementTypePlotModels[measurementIdentifier] = plotModel;

                                UpdatePlotAxis(_measurementTypePlotModels[measurementIdentifier], measurementIdentifier.Type, measurements.MeasurementUnit);

                                _measurementTypePlotModels[measurementIdentifier].SafePlotModelInvalidate(true);
                            }
                        }

                        subPlotModels = _measurementTypePlotModels.Values.ToList();
                        // The models are ordered by MeasurementDataHelper.Reorder before being
                        // wrapped, so the display order is set there and not by dictionary order.
                        MeasurementDataHelper.Reorder(subPlotModels);
                    }
                }

                PlotViewModels = new ViewModelList<SummaryDataCellViewModel, PlotModel>(subPlotModels, p => new SummaryDataCellViewModel(p));

            });
        }

        private void OnUpdateTheme()
        {
            // Only undisposed cells with a model get the new axis colours.
            foreach (var plotViewModel in PlotViewModels)
            {
                if (!plotViewModel.IsDisposed && plotViewModel.Model != null)
                {
                    GraphHelper.SetAxisColorForUI(plotViewModel.Model, true, true);
                    plotViewModel.Model.SafePlotModelInvalidate(false);
                }
            }
        }

        #region View Lifecycle

        public override void Shown()
        {
            // Forces a pass for the current session when the page appears. Throttling still
            // applies unless no pass has run yet.
            OnSessionUpdated(DefaultServiceLocator.Get<SessionManager>().CurrentSession, EventArgs.Empty);
        }

        public override void Showing() { }

        public override void Hidden() { }

        public override void Hiding() { }

        #endregion

    }
}
