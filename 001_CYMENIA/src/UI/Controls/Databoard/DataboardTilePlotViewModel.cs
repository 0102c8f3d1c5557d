/*
 * Draws one or two measurement series of a databoard tile as OxyPlot lines or areas over a sliding
 * time window. When the tile model or its measurement settings change, the existing series and
 * axes are cleared and rebuilt through AddSeries, AddMeasurementType, AddPlotSeries and
 * AddPlotAxes, and each series is then refilled from the current session's stored data. New data
 * arrives through OnMeasurementDataChanged, which converts units, averages to one point per
 * second, appends, moves the time window, trims old points and rescales the Y axis. The shared
 * state is the identifier-to-SeriesData map and the PlotModel, whose axes are found by key: one
 * shared "Time" x axis plus one y axis per series key. A linked tile and a master tile can share
 * one Y range through ScaleSeriesYAxis.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Xamarin.Essentials;

using GalaSoft.MvvmLight.Messaging;

using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Data;
using CYMENIA.Data.DataBoards;
using CYMENIA.Data.Model;
using CYMENIA.UI.Message;
using CYMENIA.Util;

using Xamarin.Forms;


namespace CYMENIA.UI.Controls.Databoard
{
    /// <summary>
    /// PlotModel is created lazily in OnModelChanged, and most plotting methods dereference it, so
    /// series and axes are only built after a model has been set.
    /// </summary>
    public class DataboardTilePlotViewModel : DataboardTileViewModel
    {
        private TimeSpan _xAxisTimeSpan;
        private string _title;
        private PlotModel _plotModel;
        /// <summary>
        /// Seconds shown per unit of tile width; null means UpdateTimespan falls back to its fixed
        /// per-width table.
        /// </summary>
        private float? _visibleTimespanPerTile;
        private bool _yAxisVisible;
        private bool _xAxisTimeSpanLabelVisible;
        /// <summary>
        /// Another tile whose Y axis is given the same scale parameters and the same min/max range
        /// as this tile's primary axis.
        /// </summary>
        private DataboardTilePlotViewModel _linkedTile;
        /// <summary>
        /// Tile asked to rescale instead of this one when ScaleYAxis is false.
        /// </summary>
        private DataboardTilePlotViewModel _masterTile;

        /// <summary>
        /// Per-series buffer. Data is set as the series' ItemsSource, so changing Data is enough to
        /// change the drawing after the next invalidate. Min and Max are running extremes in
        /// display units.
        /// </summary>
        public class SeriesData
        {
            public MeasurementIdentifier Identifier { get; }
            public MeasurementUnit DisplayMeasurementUnit { get; private set; }
            public MeasurementUnit InternalMeasurementUnit { get; private set; }
            public bool RequiresMeasurementUnitConversion { get; private set; }
            public LineSeries Series;
            public List<DataPoint> Data;
            public double Min;
            public double Max;

            public SeriesData(MeasurementIdentifier measurementIdentifier)
            {
                Identifier = measurementIdentifier;
                Data = new List<DataPoint>();
                // Starting Min at MaxValue and Max at MinValue lets the first value replace both,
                // so while Data is empty, Min is greater than Max.
                Min = double.MaxValue;
                Max = double.MinValue;
                UpdateMeasurementUnits();
            }

            public void Clear()
            {
                Data.Clear();
                Min = double.MaxValue;
                Max = double.MinValue;

                // An AreaSeries also keeps a second point list, Points2, which is emptied together
                // with the data.
                if (Series is AreaSeries series)
                {
                    series.Points2.Clear();
                }
            }

            /// <summary>
            /// The internal unit is the measurement type's default unit; conversion is flagged only
            /// when the display unit chosen by the helper differs from it. Only these three
            /// properties change here, not the points already in Data.
            /// </summary>
            public void UpdateMeasurementUnits()
            {
                InternalMeasurementUnit = Identifier.Type.DefaultUnits();
                DisplayMeasurementUnit = IO.DisplayMeasurementUnitHelper.GetDisplayMeasurementUnit(Identifier.Type);
                RequiresMeasurementUnitConversion = !(DisplayMeasurementUnit == InternalMeasurementUnit);
            }
        }
        /// <summary>
        /// Holds at most the primary and the second series built by AddSeries. Dictionary.Add
        /// throws on a duplicate key, so ClearPlotSeries must empty it before a rebuild.
        /// </summary>
        private readonly Dictionary<MeasurementIdentifier, SeriesData> _seriesByMeasurementType = new Dictionary<MeasurementIdentifier, SeriesData>();


        /// <summary>
        /// YAxisVisible is set while the map is still empty, so its loop does nothing here; axes
        /// made later read the flag in AddPlotAxes.
        /// </summary>
        public DataboardTilePlotViewModel(DataboardTile databoardTile) : base(databoardTile)
        {
            YAxisVisible = true;
            XAxisTimeSpanLabelVisible = true;
            ScaleYAxis = true;
        }

        public PlotModel PlotModel
        {
            get => _plotModel;
            set => SetProperty(ref _plotModel, value);
        }

        public string Title
        {
            get => _title;
            set => SetProperty(ref _title, value);
        }

        public TimeSpan XAxisTimeSpan
        {
            get => _xAxisTimeSpan;
            set
            {
                // The label is derived from the span, so a change to the span also notifies
                // listeners of the label.
                if (SetProperty(ref _xAxisTimeSpan, value))
                {
                    RaisePropertyChanged(nameof(XAxisTimeSpanLabel));
                }
            }
        }

        public string XAxisTimeSpanLabel
        {
            get
            {
                // The format keeps only the minutes component and the seconds, so 90 s gives
                // "1:30", and a span of an hour or more drops the hours.
                var timeSpanLabel = _xAxisTimeSpan.ToString(@"m\:ss");
                if (IsFutureMeasurement)
                {
                    // A future tile shows a window that reaches ahead of now, hence the plus sign,
                    // e.g. "+1:00".
                    return $"+{timeSpanLabel}";
                }
                return timeSpanLabel;
            }
        }

        public bool XAxisTimeSpanLabelVisible
        {
            get => _xAxisTimeSpanLabelVisible;
            set => SetProperty(ref _xAxisTimeSpanLabelVisible, value);
        }


        public bool IsFutureMeasurement
        {
            get => Model != null && (Model.MeasurementType == MeasurementType.FUTURE_ECG
                                        || Model.MeasurementType == MeasurementType.FUTURE_TEMPERATURE);
        }


        public float? VisibleTimespanPerTile
        {
            get => _visibleTimespanPerTile;
            set
            {
                // The tile size is only read when a model exists. UpdateTimespan changes
                // XAxisTimeSpan alone; the axis limits follow on the next UpdatePlotAxes call.
                if (_visibleTimespanPerTile != value)
                {
                    _visibleTimespanPerTile = value;
                    if (Model != null)
                    {
                        UpdateTimespan(Model.Size);
                    }
                }
            }
        }


        public bool YAxisVisible
        {
            get => _yAxisVisible;
            set
            {
                _yAxisVisible = value;
                // The lookup uses each series' own key. A second series that shares the primary
                // axis has no axis under its own key, so it gets null and is skipped, while the
                // shared axis is still reached through the primary key.
                foreach (var type in _seriesByMeasurementType.Keys)
                {
                    var yAxis = GetYAxis(type);
                    if (yAxis != null)
                    {
                        yAxis.IsAxisVisible = value;
                    }
                }

            }
        }


        /// <summary>
        /// The key comes from the identifier itself, not from the axis key a series may share with
        /// the primary series.
        /// </summary>
        private Axis GetYAxis(MeasurementIdentifier ident)
        {
            return GetAxis(GraphHelper.GetSeriesKey(ident));
        }

        /// <summary>
        /// Any exception becomes null, including the one raised while PlotModel is still null, so
        /// every caller must check the result.
        /// </summary>
        private Axis GetAxis(string axisKey)
        {
            try
            {
                return PlotModel.GetAxisOrDefault(axisKey, null);
            }
            catch (Exception)
            {
                // rare excpetion
            }
            return null;
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            // remove listener regarding background mode
            MessageHelper.Unsubscribe<BackgroundModeMessage>(this);
        }


        /// <summary>
        /// The PlotModel object is reused across model changes and only its series and axes are
        /// cleared. AddSeries reads Model, so it runs only for a non-null model.
        /// </summary>
        protected override void OnModelChanged(DataboardTile newModel, DataboardTile oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            if (PlotModel == null)
            {
                // init the  plot
                PlotModel = new PlotModel
                {
                    IsLegendVisible = false,
                    Padding = new OxyThickness(0),
                    PlotAreaBorderThickness = new OxyThickness(0),
                    PlotAreaBorderColor = OxyColors.Transparent,
                    Title = string.Empty,
                    LegendBorderThickness = 0
                };
            } 
            ClearPlotSeries();
            ClearPlotAxes();

            if (newModel != null)
            {
                AddSeries();
            }

        }


        protected override void OnSessionChanged(Session newSession, Session oldSesion)
        {
            base.OnSessionChanged(newSession, oldSesion);

            if (oldSesion != null)
            {
                // Detaching from the old session stops its elapsed-time ticks from moving this
                // tile's window.
                oldSesion.ElapsedTimeChanged -= OnSessionElapsedTimeChanged;
            }

            if (newSession != null)
            {
                // Removing before adding keeps exactly one handler attached when the same session
                // is set again.
                newSession.ElapsedTimeChanged -= OnSessionElapsedTimeChanged;
                newSession.ElapsedTimeChanged += OnSessionElapsedTimeChanged;
            }

            var databoardTile = Model;
            if (databoardTile != null)
            {
                // Reloads the primary series from the new session's data, or clears it when there
                // is no session.
                ResetMeasurementData(databoardTile.MeasurementIdentifier);
            }
        }

        /// <summary>
        /// Only the primary identifier is passed, but all series use the single "Time" x axis, so
        /// every series moves with the window.
        /// </summary>
        private void OnSessionElapsedTimeChanged(object sender, EventArgs e)
        {
            var databoardTile = Model;
            if (databoardTile != null)
            {
                UpdatePlotAxes(databoardTile.MeasurementIdentifier);
                PlotModel?.SafePlotModelInvalidate(true);
            }

        }

        protected override void OnModelPropertyChanged(string propertyName)
        {
            base.OnModelPropertyChanged(propertyName);

            // A change to any identifier, channel or type of either series triggers a full
            // rebuild. AddSeries also reloads data, so no separate reset is needed here.
            if (propertyName == nameof(DataboardTile.MeasurementIdentifier)
                    || propertyName == nameof(DataboardTile.MeasementChannel)
                    || propertyName == nameof(DataboardTile.MeasurementType)
                    || propertyName == nameof(DataboardTile.SecondMeasurementIdentifier)
                    || propertyName == nameof(DataboardTile.SecondMeasementChannel)
                    || propertyName == nameof(DataboardTile.SecondMeasurementType))
            {
                ClearPlotSeries();
                ClearPlotAxes();
                AddSeries();
            }
        }

        /// <summary>
        /// PlotModel is dereferenced without a null check, so this expects a model to have been
        /// set.
        /// </summary>
        public override void OnUpdateTheme()
        {
            base.OnUpdateTheme();

            // Y-axes colors
            GraphHelper.SetAxisColorForUI(PlotModel);

            PlotModel.SafePlotModelInvalidate(false);
        }

        private void AddSeries()
        {
            // One series, or two when a second measurement type is configured. The total is passed
            // on so the style helper can choose between line and area.
            var totalSeriesPerModel = 1;
            if (Model.SecondMeasurementType != MeasurementType.UNKNOWN)
            {
                totalSeriesPerModel++;
            }

            AddMeasurementType(Model.MeasurementIdentifier, Model.MeasurementIdentifier, 0, totalSeriesPerModel);
            ResetMeasurementData(Model.MeasurementIdentifier);

            if (totalSeriesPerModel > 1)
            {
                var yAxisMeasurementIdentifier = Model.SecondMeasurementIdentifier;

                // if primary type & secondary type share the same yAxis scheme
                // align axes and secondaty series to primary type
                if (GraphHelper.ShouldPlotWithSameYAxis(Model.MeasurementIdentifier, Model.SecondMeasurementIdentifier))
                {
                    yAxisMeasurementIdentifier = Model.MeasurementIdentifier;
                }

                AddMeasurementType(Model.SecondMeasurementIdentifier, yAxisMeasurementIdentifier, 1, totalSeriesPerModel);
                ResetMeasurementData(Model.SecondMeasurementIdentifier);
            }
        }

        /// <summary>
        /// The order matters. AddPlotSeries registers the series that AddPlotAxes reads back from
        /// the map, and its return value, 1 for the primary and 2 for the second, becomes the new y
        /// axis' PositionTier.
        /// </summary>
        private void AddMeasurementType(MeasurementIdentifier measurementIdentifier, MeasurementIdentifier yAxisMeasurementIdentifier, int seriesIndex, int seriesTotal)
        {
            var seriesStype = GraphHelper.GetPlotSeriesStyle(measurementIdentifier.Type, seriesTotal);
            var yAxisKey = GraphHelper.GetSeriesKey(yAxisMeasurementIdentifier);

            int seriesTier = AddPlotSeries(measurementIdentifier, seriesStype, yAxisKey);
            AddPlotAxes(measurementIdentifier, seriesTier, yAxisKey);

            // The title is set again for every series added, but with a second type configured
            // UpdateTitle always produces an empty title.
            UpdateTimespan(Model.Size);
            UpdatePlotAxes(measurementIdentifier);

            UpdateTitle(measurementIdentifier, Model.Size);
        }

        private void UpdateTitle(MeasurementIdentifier measurementId, Size tileSize)
        {
            var titleBuilder = new StringBuilder();

            // A title appears only on single-series tiles that are neither ECG nor TEMPERATURE; in
            // every other case Title becomes an empty string.
            if (Model.SecondMeasurementType == MeasurementType.UNKNOWN 
                && measurementId.Type != MeasurementType.ECG 
                && measurementId.Type != MeasurementType.TEMPERATURE)
            {
                var titleFormat = MeasurementTypeNames.ShortDisplayName(measurementId);
                titleBuilder.Append(titleFormat);

                // The unit is appended only on tiles wider than one unit and only if it has a
                // non-blank short label, giving "name[unit]".
                if (tileSize.Width > 1)
                {
                    _seriesByMeasurementType.TryGetValue(measurementId, out SeriesData seriesData);
                    if (seriesData != null)
                    {
                        var measurementUnitLabel = MeasurementUnitNames.GetShortLabel(seriesData.DisplayMeasurementUnit);
                        if (!string.IsNullOrWhiteSpace(measurementUnitLabel))
                        {
                            titleBuilder.Append('[');
                            titleBuilder.Append(measurementUnitLabel);
                            titleBuilder.Append(']');
                        }
                    }
                }
            }

            Title = titleBuilder.ToString();
        }

        private void UpdateTimespan(Size tileSize)
        {
            // use the given timespan per tile, if possible
            // otherwise, use a timespan per tile size 
            TimeSpan xAxisTimeSpan;
            // With a per-tile value, the span scales with width; for example, 15 s per tile at
            // width 3 gives 45 s.
            if (VisibleTimespanPerTile != null)
            {
                xAxisTimeSpan = TimeSpan.FromSeconds((VisibleTimespanPerTile ?? 60) * (int)tileSize.Width);
            }
            else {
                switch ((int)tileSize.Width)
                {
                    case 1: xAxisTimeSpan = TimeSpan.FromSeconds(30); break;    // default: tileWidth = 1 --> '1 x 30s'
                    case 2: xAxisTimeSpan = TimeSpan.FromSeconds(60); break;    // default: tileWidth = 2 --> '2 x 30s'
                    case 3: xAxisTimeSpan = TimeSpan.FromSeconds(180); break;    // default: tileWidth = 3 --> '3 x 1m'
                    case 4: xAxisTimeSpan = TimeSpan.FromSeconds(300); break;    // default: tileWidth = 4 --> '5m'
                    case 5: xAxisTimeSpan = TimeSpan.FromSeconds(360); break;    // default: tileWidth = 5 --> '6m'
                    case 6: xAxisTimeSpan = TimeSpan.FromSeconds(420); break;    // default: tileWidth = 6 --> '7m'
                    // The default case also takes a width of 0 or less, which gives a zero or
                    // negative span.
                    default: xAxisTimeSpan = TimeSpan.FromSeconds((int)tileSize.Width * 60); break;                      // default: tiliWidth > 6 --> '7 x 1m' etc.
                }
            }
            XAxisTimeSpan = xAxisTimeSpan;
        }

        private void ClearPlotSeries()
        {
            // The map is emptied even when PlotModel is null, so stale entries never survive a
            // rebuild.
            _seriesByMeasurementType.Clear();
            if (PlotModel != null)
            {
                PlotModel.Series.Clear();
            }
        }

        private void ClearPlotAxes()
        {
            if (PlotModel != null)
            {
                // This removes the shared "Time" axis too, so AddPlotAxes recreates it on the next
                // build.
                PlotModel.Axes.Clear();
            }
        }

        private int AddPlotSeries(MeasurementIdentifier measurementIdentifier, PlotSeriesStyle style, string yAxisKey)
        {
            // The initializer replaces the list made by the constructor. That happens before
            // ItemsSource is assigned, so the series and seriesData.Data share the same list.
            var seriesData = new SeriesData(measurementIdentifier)
            {
                Data = new List<DataPoint>(),
                Series = null
            };

            // Any style other than Line gets an AreaSeries, which is why SeriesData.Clear has to
            // handle Points2.
            if (style == PlotSeriesStyle.Line)
            {
                seriesData.Series = new LineSeries()
                {
                    Tag = measurementIdentifier,
                    Selectable = false,
                    Background = OxyColors.Transparent,
                    StrokeThickness = Model.StrokeThickness,
                    XAxisKey = "Time",
                    YAxisKey = yAxisKey,
                    IsVisible = true,
                    ItemsSource = seriesData.Data
                };
            }
            else
            {
                seriesData.Series = new AreaSeries()
                {
                    Tag = measurementIdentifier,
                    Selectable = false,
                    Background = OxyColors.Transparent,
                    StrokeThickness = Model.StrokeThickness,
                    XAxisKey = "Time",
                    YAxisKey = yAxisKey,
                    IsVisible = true,
                    ItemsSource = seriesData.Data
                };
            }
            GraphHelper.SetSeriesColor(seriesData.Series, measurementIdentifier);

            // This throws if the identifier is already present, for example when the primary and
            // second identifiers are equal.
            _seriesByMeasurementType.Add(measurementIdentifier, seriesData);

            PlotModel.Series.Add(seriesData.Series);

            // The count after the insertion is the series' tier: 1 for the first series added, 2
            // for the second.
            return _seriesByMeasurementType.Count;
        }

        private void AddPlotAxes(MeasurementIdentifier measurementIdentifier, int seriesTier, string yAxisKey)
        {
            var seriesData = _seriesByMeasurementType[measurementIdentifier];
            // The early return leaves the plot without axes for this series.
            if (seriesData.Series == null)
            {
                return;
            }

            // x-axis
            var xAxis = GetAxis("Time");
            if (xAxis == null)
            {
                // One time axis without labels or ticks is shared by every series. Its limits are
                // set only in UpdatePlotAxes.
                xAxis = new TimeSpanAxis()
                {
                    Position = AxisPosition.Bottom,
                    LabelFormatter = x => string.Empty,
                    TickStyle = TickStyle.None,
                    Key = "Time",
                    IsPanEnabled = false,
                    IsZoomEnabled = false
                };
                PlotModel.Axes.Add(xAxis);
            }

            // y-axis
            var yAxis = GetAxis(yAxisKey) as LinearAxis;
            // A y axis is created only for a new key, so a second series sharing the primary's key
            // reuses that axis and keeps the primary's scale settings.
            if (yAxis == null)
            {
                yAxis = new LinearAxis()
                {
                    TickStyle = TickStyle.Inside,
                    AxisTickToLabelDistance = -25.0,
                    Key = yAxisKey,
                    LabelFormatter = (value) =>
                    {
                        // Values above 1000 are shown in thousands with one decimal: 1540 gives
                        // 1.54, rounded to 1.5, so the label is "1.5K". Exactly 1000 keeps its
                        // plain form.
                        if (value > 1000)
                        {
                            return (Math.Round(value / 1000, 1)).ToString() + "K";
                        }
                        return value.ToString();
                    },
                    IsPanEnabled = false,
                    IsZoomEnabled = false,
                    IsAxisVisible = YAxisVisible,
                    PositionTier = seriesTier
                };

                GraphHelper.SetScaleParameters(yAxis, measurementIdentifier.Type, seriesData.DisplayMeasurementUnit);
                GraphHelper.SetScaleMaxRange(yAxis);

                // The linked tile's primary axis gets the same scale parameters and maximum range,
                // so both start aligned before any data arrives.
                LinkedTile?.YAxis?.SetScaleParameters(measurementIdentifier.Type, seriesData.DisplayMeasurementUnit);
                LinkedTile?.YAxis?.SetScaleMaxRange();

                // set it to transparent for plotting
                PlotModel.PlotAreaBorderColor = OxyColors.Transparent;

                PlotModel.Axes.Add(yAxis);
            }
            // Colors are reapplied to all axes every time, including ones that already existed.
            GraphHelper.SetAxisColorForUI(PlotModel);
        }

        /// <summary>
        /// Only the x axis limits change here. The method needs the "Time" axis from AddPlotAxes
        /// and returns quietly for identifiers without a series.
        /// </summary>
        private void UpdatePlotAxes(MeasurementIdentifier measurementIdentifier)
        {
            GraphHelper.SetAxisColorForUI(PlotModel);

            if (!_seriesByMeasurementType.ContainsKey(measurementIdentifier))
            {
                return;
            }

            var seriesData = _seriesByMeasurementType[measurementIdentifier];
            if (seriesData.Series == null)
            {
                return;
            }

            var xAxis = GetAxis(seriesData.Series.XAxisKey);

            // The session is read from the application's session manager, not from the value
            // passed to OnSessionChanged.
            var session = VO2Application.Current.SessionManager.CurrentSession;
            if (session != null)
            {
                var timeSinceSessionStarted = session.ElapsedTime;
                // This is the trailing window: with 5:00 elapsed and a 60 s span, the axis shows
                // 4:00 to 5:00.
                var from = timeSinceSessionStarted - XAxisTimeSpan;
                var to = timeSinceSessionStarted;

                if (IsFutureMeasurement)
                {
                    // A future measurement looks ahead instead: 5:00 to 6:00 for the same numbers.
                    from = timeSinceSessionStarted;
                    to = from + XAxisTimeSpan;
                }

                xAxis.Minimum = TimeSpanAxis.ToDouble(from);
                xAxis.Maximum = TimeSpanAxis.ToDouble(to);
            }
            else {
                // Without a session, the window starts at zero and covers one span.
                xAxis.Minimum = TimeSpanAxis.ToDouble(TimeSpan.Zero);
                xAxis.Maximum = TimeSpanAxis.ToDouble(XAxisTimeSpan);
            }
        }


        /// <summary>
        /// Drops points lying more than 20 s left of the visible window. It must run after
        /// UpdatePlotAxes, because it reads the updated axis minimum.
        /// </summary>
        private void TrimSeries(MeasurementIdentifier measurementIdentifier)
        {
            _seriesByMeasurementType.TryGetValue(measurementIdentifier, out SeriesData seriesData);
            var series = seriesData?.Series;

            if (series != null)
            {
                var xAxis = series.XAxis ?? PlotModel.GetAxisOrDefault(series.XAxisKey, null);
                // For example, with the window starting at 240 s, points before 220 s are removed
                // and those from 220 s on are kept.
                var xAxisTimespanThreshold = xAxis.Minimum - TimeSpanAxis.ToDouble(TimeSpan.FromSeconds(20));

                if (seriesData.Data.Count > 0)
                {
                    if (seriesData.Data[0].X < xAxisTimespanThreshold)
                    {
                        // If no point reaches the threshold, FindIndex gives -1 and nothing is
                        // removed. Removal therefore always leaves at least one point, so the Min
                        // and Max calls below never see an empty list.
                        var index = seriesData.Data.FindIndex(x => x.X >= xAxisTimespanThreshold);
                        if (index > 0)
                        {
                            var absoluteRemoveRange = seriesData.Data.GetRange(0, index);
                            var newMaxValue = absoluteRemoveRange.Max(x => x.Y);
                            var newMinValue = absoluteRemoveRange.Min(x => x.Y);
                            seriesData.Data.RemoveRange(0, index);

                            // We will remove max or min value in currently absolut trimmed data point range.
                            // In this case, we should find the new max or min value in the current data point range.
                            if (newMinValue <= seriesData.Min)
                            {
                                seriesData.Min = seriesData.Data.Min(x => x.Y);
                            }

                            if (newMaxValue >= seriesData.Max)
                            {
                                seriesData.Max = seriesData.Data.Max(x => x.Y);
                            }
                        }
                    }
                }
            }
        }
    

        /// <summary>
        /// The axis of the primary series, found through that series' axis key. It is null when
        /// there is no model, no series, or no matching axis.
        /// </summary>
        public LinearAxis YAxis
        {
            get
            {
                if (Model == null)
                {
                    return null;
                }

                _seriesByMeasurementType.TryGetValue(Model.MeasurementIdentifier, out SeriesData seriesData);
                return GetAxis(seriesData?.Series?.YAxisKey) as LinearAxis;
            }
        }

        public DataboardTilePlotViewModel LinkedTile
        {
            get => _linkedTile;
            set
            {
                _linkedTile = value;
            }
        }

        public DataboardTilePlotViewModel MasterTile
        {
            get => _masterTile;
            set
            {
                _masterTile = value;
            }
        }

        /// <summary>
        /// When false, this tile leaves its own axis alone and asks its master to rescale; the
        /// master then pushes its range to its own linked tile.
        /// </summary>
        public bool ScaleYAxis { set; get; }

        public SeriesData GetSeriesData(MeasurementIdentifier measurementIdentifier)
        {
            _seriesByMeasurementType.TryGetValue(measurementIdentifier, out SeriesData seriesData);
            return seriesData;
        }

        public void ScaleSeriesYAxis(MeasurementIdentifier measurementIdentifier)
        {
            if (!ScaleYAxis)
            {
                // The master is rescaled on its own primary identifier, whatever identifier was
                // passed in here.
                if (MasterTile != null && MasterTile.Model != null)
                {
                    MasterTile.ScaleSeriesYAxis(MasterTile.Model.MeasurementIdentifier);
                }
                
                return;
            }
            

            SeriesData seriesData = GetSeriesData(measurementIdentifier);
            var series = seriesData?.Series;
            if (series != null)
            {
                var yAxis = GetAxis(series.YAxisKey) as LinearAxis;
                if (yAxis != null)
                {
                    // only scale if series contains values, else rerender everything in min max yAxis
                    if (seriesData.Data.Any())
                    {
                        // The range is merged with the linked tile's primary data when it has any.
                        // For example, own values 60–120 and linked values 50–110 give 50–120,
                        // which is applied to both axes.
                        double min = seriesData.Min;
                        double max = seriesData.Max;

                        // consider linked y axis values too
                        if (LinkedTile != null && LinkedTile.Model != null)
                        {
                            SeriesData linkedSeriesData = LinkedTile.GetSeriesData(LinkedTile.Model.MeasurementIdentifier);
                            if (linkedSeriesData != null && linkedSeriesData.Data.Count > 0)
                            {
                                min = min < linkedSeriesData.Min ? min : linkedSeriesData.Min;
                                max = max > linkedSeriesData.Max ? max : linkedSeriesData.Max;
                            }
                        }

                        // The maximum range is reset before the data range is applied, and the
                        // same two steps are repeated on the linked axis.
                        yAxis.ResetScaleMaxRange();
                        yAxis.UpdateYAxisRange(measurementIdentifier.Type, seriesData.DisplayMeasurementUnit, min, max);

                        // ScaleSeriesYAxis also if it is linked
                        LinkedTile?.YAxis?.ResetScaleMaxRange();
                        LinkedTile?.YAxis?.UpdateYAxisRange(measurementIdentifier.Type, seriesData.DisplayMeasurementUnit, min, max);
                    }
                    else
                    {
                        // With no data, this axis and the linked one both fall back to the type's
                        // maximum range.
                        yAxis.SetScaleMaxRange();

                        // ScaleSeriesYAxis also if it is linked
                        LinkedTile?.YAxis?.SetScaleMaxRange();
                    }

                }
            }
        }

        private DataPoint CreatePlotDataPoint(MeasurementDataPoint dataPoint)
        {
            // Times are floored to whole seconds, so 12.7 s becomes 12 s.
            var x = Math.Floor(dataPoint.Time.TotalSeconds);
            var y = dataPoint.Value;

            // Here we are scaling the x 'timestamp' to be cached by second.
            return new DataPoint(TimeSpanAxis.ToDouble(TimeSpan.FromSeconds(x)), y);
        }

        /// <summary>
        /// Merges runs of consecutive points whose X is less than one unit past the run's first X
        /// into one point at that X with the mean Y. For example, X 10, 10, 11 with Y 2, 4, 6 gives
        /// (10, 3) and (11, 6). Lists of zero or one point are returned as the same list.
        /// </summary>
        private List<DataPoint> AverageDataPoints(List<DataPoint> points)
        {
            if (points.Count <= 1)
            {
                return points;
            }

            var averagedPoints = new List<DataPoint>(points.Count);

            double X = 0;
            double SumY = 0;
            int totalPoints = 0;

            foreach (var point in points)
            {
                if (totalPoints == 0)
                {
                    X = point.X;
                    SumY = point.Y;
                    totalPoints = 1;
                }
                else
                {
                    if (point.X < X + 1)
                    {
                        SumY += point.Y;
                        totalPoints++;
                    } else
                    {
                        averagedPoints.Add(new DataPoint(X, SumY / totalPoints));
                        X = point.X;
                        SumY = point.Y;
                        totalPoints = 1;
                    }
                }
            }

            if (totalPoints > 0)
            {
                averagedPoints.Add(new DataPoint(X, SumY / totalPoints));
            }
            return averagedPoints;
        }

        /// <summary>
        /// The enumerator is read once, in order. Points come from whole-second times in display
        /// units. Min and max are taken from the values before averaging, so the stored range can
        /// be wider than the averaged points drawn.
        /// </summary>
        private void AddDataPointsToSeries(SeriesData seriesData, IEnumerator<MeasurementDataPoint> measurementsData)
        {
            var min = seriesData.Min;
            var max = seriesData.Max;

            var internalUnit = seriesData.InternalMeasurementUnit;
            var displayUnit = seriesData.DisplayMeasurementUnit;

            List<DataPoint> measurements = new List<DataPoint>();

            while (measurementsData.MoveNext())
            {
                // The marker value reloads the whole series from the session through
                // OnMeasurementDataReset. The local extremes and the pending list then restart
                // from that reloaded state, and the rest of the enumerator is appended after it.
                if (MeasurementDataPoint.Posion.Equals(measurementsData.Current))
                {
                    OnMeasurementDataReset(seriesData.Identifier);

                    min = seriesData.Min;
                    max = seriesData.Max;

                    measurements = new List<DataPoint>();
                    continue;
                }

                var time = TimeSpan.FromSeconds(Math.Floor(measurementsData.Current.Time.TotalSeconds));
                var value = measurementsData.Current.Value;
                if (seriesData.RequiresMeasurementUnitConversion)
                {
                    // The conversion happens before the min/max update, so the extremes are in the
                    // same unit as the plotted values.
                    value = MeasurementUnitConverter.Convert(internalUnit, displayUnit, value);
                }

                measurements.Add(new DataPoint(TimeSpanAxis.ToDouble(time), value));

                // calc min/max values
                min = value < min ? value : min;
                max = value > max ? value : max;
            }

            if (measurements.Count > 0)
            {
                // average measurements to show only 1 point per second.
                measurements = AverageDataPoints(measurements);

                
                if (seriesData.Data.Count > 0 && measurements.Count > 0)
                {
                    // It might happen, that the first point of the new data set, 
                    // will overlap the last point of the new one, 
                    // if the measurement has been resumed,
                    // and this will cases wrongly rendered chart.
                    // Here we remove the latest overlapping points from the series,
                    // if they exist.
                    var newMeasurementsDataPointTime = measurements[0];
                    // Every stored tail point at or after the first new X is removed, so the X
                    // values in Data keep increasing after the AddRange.
                    while (seriesData.Data.Count > 0 && seriesData.Data[seriesData.Data.Count - 1].X >= newMeasurementsDataPointTime.X)
                    {
                        seriesData.Data.RemoveAt(seriesData.Data.Count - 1);
                    }
                }

                // add points to data set
                seriesData.Data.AddRange(measurements);
                // Stored and new extremes are merged rather than replaced, because min and max
                // were seeded from the stored values before the loop.
                seriesData.Min = (seriesData.Min < min) ? seriesData.Min : min;
                seriesData.Max = (seriesData.Max > max) ? seriesData.Max : max;
            }
        }

        /// <summary>
        /// Updates are ignored in background mode, for empty input and when no model is set.
        /// measurementsData is enumerated twice, once by Any and once by GetEnumerator.
        /// </summary>
        protected override void OnMeasurementDataChanged(MeasurementIdentifier measurementIdentifier, IEnumerable<MeasurementDataPoint> measurementsData)
        {
            if (VO2Application.BackgroundMode)
            {
                return;
            }

            if (!measurementsData.Any())
            {
                return;
            }

            var databoardTile = Model;
            if (databoardTile == null)
            {
                return;
            }

            _seriesByMeasurementType.TryGetValue(measurementIdentifier, out SeriesData seriesData);
            if (seriesData?.Series != null)
            {
                AddDataPointsToSeries(seriesData, measurementsData.GetEnumerator());

                // The window must move before trimming, because TrimSeries measures against the
                // new axis minimum.
                UpdatePlotAxes(measurementIdentifier);
                TrimSeries(measurementIdentifier);

                // Only the primary series drives Y scaling, so data for the second series never
                // rescales the axis.
                if (measurementIdentifier.Equals(databoardTile.MeasurementIdentifier))
                {
                    ScaleSeriesYAxis(measurementIdentifier);
                }

                PlotModel?.SafePlotModelInvalidate(true);
            }
        }

        protected override void OnMeasurementDataReset(MeasurementIdentifier measurementIdentifier)
        {
            var databoardTile = Model;
            if (databoardTile == null)
            {
                return;
            }


            _seriesByMeasurementType.TryGetValue(measurementIdentifier, out SeriesData seriesData);
            if (seriesData?.Series != null)
            {
                // The series is emptied first and then refilled with the whole stored data for the
                // identifier from the current session. Without a session it stays empty but is
                // still redrawn.
                seriesData.Clear();

                var measurementData = VO2Application.Current.SessionManager.CurrentSession?.Data.GetMeasurementsData(measurementIdentifier);
                if (measurementData != null)
                { 
                    AddDataPointsToSeries(seriesData, measurementData.GetEnumerator());

                    UpdatePlotAxes(measurementIdentifier);
                    TrimSeries(measurementIdentifier);

                    if (measurementIdentifier.Equals(databoardTile.MeasurementIdentifier))
                    {
                        ScaleSeriesYAxis(measurementIdentifier);
                    }
                }

                PlotModel?.SafePlotModelInvalidate(true);
            }
        }


        /// <summary>
        /// Only each series' unit fields and the title are refreshed; the values already plotted
        /// stay as they are until the next reset.
        /// </summary>
        protected override void OnDisplayMeasurementUnitChanged()
        {
            foreach (var seriesData in _seriesByMeasurementType.Values)
            {
                seriesData.UpdateMeasurementUnits();
            }

            if (Model != null) {
                UpdateTitle(Model.MeasurementIdentifier, Model.Size);
            }
        }

        protected override void OnDataboardTileSizeChanged(Size newSize, Size oldSize)
        {
            base.OnDataboardTileSizeChanged(newSize, oldSize);

            // Model is dereferenced without a null check. The order matters: the new span must be
            // set before the window moves, and the window must move before the reload trims
            // against it.
            var measurementIdentifier = Model.MeasurementIdentifier;
            UpdateTitle(Model.MeasurementIdentifier, newSize);
            UpdateTimespan(newSize);
            UpdatePlotAxes(measurementIdentifier);

            ResetMeasurementData(measurementIdentifier);
        }

        /// <summary>
        /// A plain wrapper that reloads one series from the current session through
        /// OnMeasurementDataReset.
        /// </summary>
        private void ResetMeasurementData(MeasurementIdentifier measurementId)
        {
            OnMeasurementDataReset(measurementId);
        }
    }
}
