/*
 * Keeps an OxyPlot chart for one databoard tile, showing one or two measurement series over a
 * sliding time window tied to the current session's elapsed time. When the tile model or any of
 * its measurement fields changes, the series and axes are cleared and rebuilt through AddSeries
 * and AddMeasurementType, and each series is then reloaded from the session's stored data. New
 * samples arrive in OnMeasurementDataChanged. They are converted to display units, floored to
 * whole seconds and averaged into one-second groups, then appended to the series. After that the x
 * window moves, old points are trimmed and the y axis is rescaled, possibly together with a linked
 * tile. The shared state is _seriesByMeasurementType: each entry's Data list is the ItemsSource of
 * its OxyPlot series, so changing that list changes what is drawn on the next invalidate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Plot.Scale;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.Data.DataBoards;
using CYMENIA.Data.Model;
using CYMENIA.IO;
using CYMENIA.UI.Util;
using CYMENIA.Util;

namespace CYMENIA.UI.Controls.Databoard
{
    /// <summary>
    /// Handles the plotting of a single chart according to a DataboardTile of a Databoard
    /// </summary>
    /// <seealso cref="DataboardTileViewModel" />
    public class DataboardTilePlotViewModel : DataboardTileViewModel
    {

        /// <summary>
        /// Pairs an OxyPlot series with the list it draws from, plus running Min and Max of the
        /// plotted Y values in display units. AddPlotSeries binds Data as the series ItemsSource,
        /// so Data must be changed in place and never replaced once the series exists.
        /// </summary>
        public class SeriesData
        {
            /// <summary>
            /// Declared as LineSeries so it can hold either style; OxyPlot's AreaSeries derives
            /// from LineSeries.
            /// </summary>
            public LineSeries Series;
            public List<DataPoint> Data;
            public double Min;
            public double Max;

            public MeasurementIdentifier Identifier { get; }

            public MeasurementUnit DisplayMeasurementUnit { get; private set; }
            public MeasurementUnit InternalMeasurementUnit { get; private set; }


            public bool RequiresMeasurementUnitConversion { get; private set; }


            public SeriesData(MeasurementIdentifier measurementIdentifier)
            {
                Identifier = measurementIdentifier;
                Data = new List<DataPoint>();
                // Sentinel start values: Min is the largest double and Max the most negative, so
                // the first real value compared against them replaces both.
                Min = double.MaxValue;
                Max = double.MinValue;

                // Units are fixed at construction and refreshed only through
                // OnDisplayMeasurementUnitChanged.
                UpdateMeasurementUnits();
            }


            public void Clear()
            {
                Data.Clear();
                Min = double.MaxValue;
                Max = double.MinValue;

                if (Series is AreaSeries areaSeries)
                {
                    areaSeries.Points2.Clear();//HACK: fixes bug in AreaSeries.Clear()
                }
            }

            /// <summary>
            /// Only the unit fields and the conversion flag change here; points already stored in
            /// Data, and Min and Max, keep the unit they were converted to when added.
            /// </summary>
            public void UpdateMeasurementUnits()
            {
                InternalMeasurementUnit = Identifier.Type.DefaultUnits();
                DisplayMeasurementUnit = DisplayMeasurementUnitHelper.GetDisplayMeasurementUnit(Identifier.Type);
                RequiresMeasurementUnitConversion = DisplayMeasurementUnit != InternalMeasurementUnit;
            }
        }



        private TimeSpan _xAxisTimeSpan;
        private string _title;
        private PlotModel _plotModel;
        /// <summary>
        /// Seconds of visible data per unit of tile width; null selects the fixed width table in
        /// UpdateTimespan.
        /// </summary>
        private float? _visibleTimespanPerTile;

        private bool _yAxisVisible;
        private bool _xAxisTimeSpanLabelVisible;

        /// <summary>
        /// Tile whose y axis is kept on the same scale as this one's in AddPlotAxes and
        /// ScaleSeriesYAxis.
        /// </summary>
        private DataboardTilePlotViewModel _linkedTile;
        /// <summary>
        /// Tile that takes over y-axis scaling when this tile's ScaleYAxis is false.
        /// </summary>
        private DataboardTilePlotViewModel _masterTile;


        /// <summary>
        /// One series per measurement type. This is also fine for combination charts like HR-Slope.
        /// </summary>
        private readonly Dictionary<MeasurementIdentifier, SeriesData> _seriesByMeasurementType = new Dictionary<MeasurementIdentifier, SeriesData>();

        /// <summary>
        /// Supplies the per-measurement scale settings that GraphHelper applies to every y axis
        /// created or rescaled here, including the linked tile's.
        /// </summary>
        private IMeasurementPlotScaleProvider _scaleProvider = new DefaultMeasurementPlotScale();


        /// <summary>
        /// ScaleYAxis starts true, so a tile scales its own y axis until it is set false and a
        /// MasterTile takes over.
        /// </summary>
        public DataboardTilePlotViewModel(DataboardTile databoardTile)
            : base(databoardTile, DataboardValueMode.Recorded)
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
                // SetProperty reports whether the value really changed; the label is derived from
                // _xAxisTimeSpan, so its change is raised only then.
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
                // For example, 90 seconds gives "1:30". The custom m specifier shows only the
                // minutes component, so a span of an hour or more shows no hours.
                var minutes = _xAxisTimeSpan.ToString(@"m\:ss");
                if (IsFutureMeasurement)
                {
                    // Future measurements show a window that starts at the elapsed time and runs
                    // forward (see UpdatePlotAxes), so the label is prefixed with '+'.
                    return '+' + minutes;
                }

                return minutes;
            }
        }

        public bool XAxisTimeSpanLabelVisible
        {
            get => _xAxisTimeSpanLabelVisible;
            set => SetProperty(ref _xAxisTimeSpanLabelVisible, value);
        }

        /// <summary>
        /// True only for the three future-step measurement types. It reverses the direction of the
        /// x window in UpdatePlotAxes and sets the label prefix.
        /// </summary>
        public bool IsFutureMeasurement => Model != null && (Model.MeasurementType == MeasurementType.FutureStepSpeedIntensity || Model.MeasurementType == MeasurementType.FutureStepPowerIntensity || Model.MeasurementType == MeasurementType.FutureStepInclination);


        /// <summary>
        /// The visible timespan per tile.
        /// 
        /// This value defines the visible plot size per tile on the x-axis.
        /// 
        /// Example:
        /// - TileSize.Width = 2
        /// - VisibleTimespanPerTile = 60
        /// => XAxisTimeSpan = 2 * 60 seconds
        /// 
        /// If the value is null, the visible timespan will be calculated from the tile size.
        /// 
        /// - TileSize.Width = 2
        /// => XAxisTimeSpan = 60 seconds
        /// 
        /// </summary>
        public float? VisibleTimespanPerTile
        {
            get => _visibleTimespanPerTile;
            set
            {
                // The timespan is recomputed only on a real change and only when a model exists,
                // because the tile width comes from Model.Size.
                var curValue = _visibleTimespanPerTile;

                if (curValue != value)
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
                // Applies the flag to the axis found under each series' own key. A y axis created
                // later reads YAxisVisible when AddPlotAxes builds it.
                _yAxisVisible = value;
                foreach (var identifier in _seriesByMeasurementType.Keys)
                {
                    var axis = GetYAxis(identifier);
                    if (axis != null)
                    {
                        axis.IsAxisVisible = value;
                    }
                }
            }
        }


        private Axis GetYAxis(MeasurementIdentifier ident)
        {
            return GetAxis(GraphHelper.GetSeriesKey(ident));
        }

        /// <summary>
        /// Any exception from the lookup, including one caused by a null PlotModel, is swallowed
        /// and the result is null, so callers only need a null check.
        /// </summary>
        private Axis GetAxis(string axisKey)
        {
            try
            {
                return PlotModel.GetAxisOrDefault(axisKey, null);
            }
            catch (Exception) { }

            return null;
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            MessageHelper.Unsubscribe<BackgroundModeMessage>(this);
        }

        protected override void OnModelChanged(DataboardTile newModel, DataboardTile oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            // The PlotModel is created once, on the first model assignment, and reused afterwards.
            // Later model changes only clear its series and axes, so bindings to PlotModel keep
            // the same object.
            if (PlotModel == null)
            {
                PlotModel = new PlotModel
                {
                    IsLegendVisible = false,
                    Padding = new OxyThickness(0, 0, 0, 0),
                    PlotAreaBorderThickness = new OxyThickness(0, 0, 0, 0),
                    PlotAreaBorderColor = OxyColors.Transparent,
                    Title = string.Empty,
                };
            }

            // The plot is always emptied, but it is rebuilt only for a non-null model; a null
            // model leaves the plot empty.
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
                oldSesion.ElapsedTimeChanged -= OnSessionElapsedTimeChanged;
            }

            if (newSession != null)
            {
                // Removing the handler before adding it keeps a repeated call with the same
                // session from subscribing twice.
                newSession.ElapsedTimeChanged -= OnSessionElapsedTimeChanged;
                newSession.ElapsedTimeChanged += OnSessionElapsedTimeChanged;
            }

            var tile = Model;
            if (tile != null)
            {
                // Reloads the primary series from the new session's stored data, or empties it
                // when there is no session.
                ResetMeasurementData(tile.MeasurementIdentifier);
            }
        }

        /// <summary>
        /// Runs on every elapsed-time change, so the window slides forward even when no new samples
        /// arrive.
        /// </summary>
        private void OnSessionElapsedTimeChanged(object sender, EventArgs e)
        {
            var tile = Model;
            if (tile != null)
            {
                UpdatePlotAxes(tile.MeasurementIdentifier);

                PlotModel?.SafePlotModelInvalidate(true);
            }
        }

        protected override void OnModelPropertyChanged(string propertyName)
        {
            base.OnModelPropertyChanged(propertyName);

            // A change to any identifier, channel or type of either measurement rebuilds
            // everything. AddSeries then reloads both series from the session.
            if (propertyName == nameof(DataboardTile.MeasurementIdentifier)
                || propertyName == nameof(DataboardTile.MeasurementChannel)
                || propertyName == nameof(DataboardTile.MeasurementType)
                || propertyName == nameof(DataboardTile.SecondMeasurementIdentifier)
                || propertyName == nameof(DataboardTile.SecondMeasurementChannel)
                || propertyName == nameof(DataboardTile.SecondMeasurementType)
                )
            {
                ClearPlotSeries();
                ClearPlotAxes();

                AddSeries();
            }
        }


        public override void OnUpdateTheme()
        {
            base.OnUpdateTheme();

            GraphHelper.SetAxisColorForUI(PlotModel, true, true);
            PlotModel.SafePlotModelInvalidate(false);
        }

        /// <summary>
        /// Requires a non-null Model. The primary measurement is added first, so its series gets
        /// tier 1 and creates the first y axis. When ShouldPlotWithSameYAxis holds, the second
        /// series is given the primary's axis key, and AddPlotAxes then finds that axis and adds no
        /// new one.
        /// </summary>
        private void AddSeries()
        {
            int seriesTotal = 1;
            if (Model.SecondMeasurementType != MeasurementType.None)
            {
                seriesTotal += 1;
            }


            AddMeasurementType(Model.MeasurementIdentifier, Model.MeasurementIdentifier, 0, seriesTotal);
            ResetMeasurementData(Model.MeasurementIdentifier);

            if (seriesTotal > 1)
            {
                var yAxisIdentifier = Model.SecondMeasurementIdentifier;
                if (GraphHelper.ShouldPlotWithSameYAxis(Model.MeasurementIdentifier, Model.SecondMeasurementIdentifier))
                {
                    yAxisIdentifier = Model.MeasurementIdentifier;
                }

                AddMeasurementType(Model.SecondMeasurementIdentifier, yAxisIdentifier, 1, seriesTotal);
                ResetMeasurementData(Model.SecondMeasurementIdentifier);
            }
        }

        /// <summary>
        /// Order matters here. The series must be in the dictionary before AddPlotAxes, which
        /// indexes it, and before UpdatePlotAxes, which needs the x axis AddPlotAxes creates. The
        /// title comes last because it reads the series' display unit.
        /// </summary>
        private void AddMeasurementType(MeasurementIdentifier measurementIdentifier, MeasurementIdentifier yAxisMeasurementIdentifier, int seriesIndex, int seriesTotal)
        {
            var style = GraphHelper.GetPlotSeriesStyle(measurementIdentifier.Type, seriesTotal);

            var yAxisKey = GraphHelper.GetSeriesKey(yAxisMeasurementIdentifier);
            // The returned tier is the dictionary count after adding, so 1 for the first series
            // and 2 for the second. It becomes the y axis PositionTier.
            var seriesTier = AddPlotSeries(measurementIdentifier, style, yAxisKey);

            AddPlotAxes(measurementIdentifier, seriesTier, yAxisKey);

            UpdateTimespan(Model.Size);
            UpdatePlotAxes(measurementIdentifier);

            UpdateTitle(measurementIdentifier, Model.Size);
        }

        /// <summary>
        /// The unit is read from the series in the dictionary, so a title built before that series
        /// is added has no unit. A blank unit label is also left out, which leaves just the short
        /// name.
        /// </summary>
        private void UpdateTitle(MeasurementIdentifier measurementId, Xamarin.Forms.Size tileSize)
        {
            var s = new StringBuilder();

            // Combined tiles get an empty title. The unit is appended only for tiles wider than one.
            if (Model.SecondMeasurementType == MeasurementType.None)
            {
                s.Append(measurementId.ShortDisplayName());


                if (tileSize.Width > 1)
                {
                    // Add measurement unit for bigger charts>=2

                    _seriesByMeasurementType.TryGetValue(measurementId, out var seriesData);
                    if (seriesData != null)
                    {
                        var unitLabel = seriesData.DisplayMeasurementUnit.GetShortLabel();
                        if (!string.IsNullOrWhiteSpace(unitLabel))
                        {
                            s.Append('[');
                            s.Append(unitLabel);
                            s.Append(']');
                        }
                    }
                }
            }


            Title = s.ToString();
        }

        /// <summary>
        /// The tile width is truncated to an int. With VisibleTimespanPerTile = 45 and width 3 the
        /// span is 135 s. Without it the table gives 1→30 s, 2→60 s, 3→180 s, 4→300 s, 5→360 s and
        /// 6→420 s, and any other width gives width × 60 s, so 7→420 s and 0→0 s.
        /// </summary>
        private void UpdateTimespan(Xamarin.Forms.Size tileSize)
        {
            TimeSpan newSpan;
            if (VisibleTimespanPerTile.HasValue)
            {
                // This branch runs only when a value is present, so the fallback of 60 is never
                // used.
                newSpan = TimeSpan.FromSeconds(VisibleTimespanPerTile.GetValueOrDefault(60) * (int)tileSize.Width);
            }
            else
            {
                switch ((int)tileSize.Width)
                {
                    case 1:
                        {
                            newSpan = TimeSpan.FromSeconds(30);
                        }
                        break;
                    case 2:
                        {
                            newSpan = TimeSpan.FromSeconds(60);
                        }
                        break;
                    case 3:
                        {
                            newSpan = TimeSpan.FromSeconds(3 * 60);
                        }
                        break;
                    case 4:
                        {
                            newSpan = TimeSpan.FromSeconds(5 * 60);
                        }
                        break;
                    case 5:
                        {
                            newSpan = TimeSpan.FromSeconds(6 * 60);
                        }
                        break;
                    case 6:
                        {
                            newSpan = TimeSpan.FromSeconds(7 * 60);
                        }
                        break;
                    default:
                        {
                            newSpan = TimeSpan.FromSeconds((int)tileSize.Width * 60);
                        }
                        break;
                }
            }

            XAxisTimeSpan = newSpan;
        }



        /// <summary>
        /// The dictionary and the plot's series are cleared together so that later lookups by
        /// identifier never find a series that is no longer drawn.
        /// </summary>
        private void ClearPlotSeries()
        {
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
                PlotModel.Axes.Clear();
            }
        }


        /// <summary>
        /// A Line style creates a LineSeries; any other style creates an AreaSeries. Both are bound
        /// to the shared "Time" x axis and the given y key. Tag holds the identifier. ItemsSource
        /// is the very list that AddDataPointsToSeries and TrimSeries change.
        /// </summary>
        private int AddPlotSeries(MeasurementIdentifier measurementIdentifier, PlotSeriesStyle style, string yAxisKey)
        {
            var seriesData = new SeriesData(measurementIdentifier)
            {
                Data = new List<DataPoint>(),
                Series = null,
            };

            if (style == PlotSeriesStyle.Line)
            {
                seriesData.Series = new LineSeries
                {
                    Tag = measurementIdentifier,
                    Selectable = false,
                    Background = OxyColors.Transparent,
                    StrokeThickness = Model.StrokeThickness,
                    XAxisKey = "Time",
                    YAxisKey = yAxisKey,
                    IsVisible = true,
                    ItemsSource = seriesData.Data,
                };
            }
            else
            {
                seriesData.Series = new AreaSeries
                {
                    Tag = measurementIdentifier,
                    Selectable = false,
                    Background = OxyColors.Transparent,
                    StrokeThickness = Model.StrokeThickness,
                    XAxisKey = "Time",
                    YAxisKey = yAxisKey,
                    IsVisible = true,
                    ItemsSource = seriesData.Data,
                };
            }



            GraphHelper.SetSeriesColor(seriesData.Series, measurementIdentifier);


            // Dictionary.Add throws when the identifier is already present, so the two
            // measurements of one tile must have different identifiers.
            _seriesByMeasurementType.Add(measurementIdentifier, seriesData);
            PlotModel.Series.Add(seriesData.Series);

            return _seriesByMeasurementType.Count;
        }

        /// <summary>
        /// The "Time" x axis is created only once and shared by both series. It has no labels, no
        /// ticks and no pan or zoom. A y axis is created only when no axis with yAxisKey exists
        /// yet, so a second series with a shared key reuses the primary's axis unchanged.
        /// </summary>
        private void AddPlotAxes(MeasurementIdentifier measurementIdentifier, int seriesTier, string yAxisKey)
        {
            var seriesData = _seriesByMeasurementType[measurementIdentifier];
            if (seriesData.Series == null)
            {
                return;
            }

            var xAxis = GetAxis("Time");
            if (xAxis == null)
            {
                xAxis = new TimeSpanAxis
                {
                    Position = AxisPosition.Bottom,
                    LabelFormatter = d => string.Empty,
                    TickStyle = TickStyle.None,
                    Key = "Time",
                    IsPanEnabled = false,
                    IsZoomEnabled = false,
                };

                PlotModel.Axes.Add(xAxis);
            }


            var yAxis = GetAxis(yAxisKey) as LinearAxis;

            if (yAxis == null)
            {
                yAxis = new LinearAxis
                {
                    TickStyle = TickStyle.Inside,
                    AxisTickToLabelDistance = -25,
                    Key = yAxisKey,
                    LabelFormatter = (value) =>
                    {
                        // Values above 1000 are shortened. For example, 1540 gives "1.5K", while
                        // 1000 itself stays "1000".
                        if (value > 1000)
                        {
                            return Math.Round(value / 1000, 1) + "K";
                        }

                        return value.ToString();
                    },
                    IsPanEnabled = false,
                    IsZoomEnabled = false,
                    IsAxisVisible = YAxisVisible,
                    PositionTier = seriesTier,
                };


                // The new axis first gets the provider's parameters for this type and display unit
                // and then its maximum range. The linked tile's y axis gets the same treatment, so
                // both tiles start on one scale.
                GraphHelper.SetScaleParameters(yAxis, _scaleProvider, measurementIdentifier.Type, seriesData.DisplayMeasurementUnit);
                GraphHelper.SetScaleMaxRange(yAxis);

                var linkedYAxis = LinkedTile?.YAxis;
                if (linkedYAxis != null)
                {
                    GraphHelper.SetScaleParameters(linkedYAxis, _scaleProvider, measurementIdentifier.Type, seriesData.DisplayMeasurementUnit);
                }
                linkedYAxis = LinkedTile?.YAxis;
                if (linkedYAxis != null)
                {
                    GraphHelper.SetScaleMaxRange(linkedYAxis);
                }

                PlotModel.PlotAreaBorderColor = OxyColors.Transparent;
                PlotModel.Axes.Add(yAxis);
            }

            GraphHelper.SetAxisColorForUI(PlotModel, true, true);
        }

        /// <summary>
        /// Axis colours are reapplied even when the method returns early. The window ends at the
        /// elapsed time: with 10:00 elapsed and a 60 s span it shows 9:00–10:00. For a future
        /// measurement it shows 10:00–11:00. With no session it shows 0 to the span.
        /// </summary>
        private void UpdatePlotAxes(MeasurementIdentifier measurementIdentifier)
        {
            GraphHelper.SetAxisColorForUI(PlotModel, true, true);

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

            // The window is anchored to the current session of the SessionManager taken from the
            // service locator.
            var app = DefaultServiceLocator.Get<SessionManager>();

            var session = app.CurrentSession;

            if (session != null)
            {

                var elapsedTime = session.ElapsedTime;
                var startTime = elapsedTime - XAxisTimeSpan;
                var endTime = elapsedTime;

                if (IsFutureMeasurement)
                {
                    startTime = elapsedTime;
                    endTime = startTime + XAxisTimeSpan;
                }


                xAxis.Minimum = TimeSpanAxis.ToDouble(startTime);
                xAxis.Maximum = TimeSpanAxis.ToDouble(endTime);
            }
            else
            {
                xAxis.Minimum = TimeSpanAxis.ToDouble(TimeSpan.Zero);
                xAxis.Maximum = TimeSpanAxis.ToDouble(XAxisTimeSpan);
            }
        }

        /// <summary>
        /// Drops points older than the x-axis minimum less a 20 s margin, so a short stretch stays
        /// left of the visible edge. For example, a minimum of 9:00 gives a threshold of 8:40. It
        /// must run after UpdatePlotAxes, because it reads the axis minimum that call sets.
        /// </summary>
        private void TrimSeries(MeasurementIdentifier measurementIdentifier)
        {
            _seriesByMeasurementType.TryGetValue(measurementIdentifier, out var seriesData);
            var series = seriesData?.Series;

            if (series == null)
            {
                return;
            }

            var xAxis = series.XAxis ?? PlotModel.GetAxisOrDefault(series.XAxisKey, null);

            // OxyPlot axis Minimum is NaN until it is set. Every comparison with NaN is false, so
            // FindIndex returns -1 and nothing is trimmed.
            double xAxisTimespanThreshold = xAxis.Minimum - TimeSpanAxis.ToDouble(TimeSpan.FromSeconds(20));

            if (seriesData.Data.Count <= 0)
            {
                return;
            }

            if (seriesData.Data[0].X >= xAxisTimespanThreshold)
            {
                return;
            }
            {
                // When every point is older than the threshold, FindIndex returns -1 and the
                // method returns without removing anything. Index 0 cannot occur here, because the
                // first point was already found to be older.
                var index = seriesData.Data.FindIndex(x => x.X >= xAxisTimespanThreshold);
                if (index <= 0)
                {
                    return;
                }

                {
                    var oldValues = seriesData.Data.GetRange(0, index);
                    var oldMax = oldValues.Max(x => x.Y);
                    var oldMin = oldValues.Min(x => x.Y);


                    seriesData.Data.RemoveRange(0, index);

                    // At least one point remains after the removal, because FindIndex found one at
                    // or after the threshold, so these Min and Max calls never see an empty list.
                    if (oldMin <= seriesData.Min)
                    {
                        // Only when removed data contained current Min, find new Min in current data
                        seriesData.Min = seriesData.Data.Min(x => x.Y);
                    }

                    if (oldMax >= seriesData.Max)
                    {
                        // Only when removed data contained current Max, find new Max in current data
                        seriesData.Max = seriesData.Data.Max(x => x.Y);
                    }

                }
            }

        }



        /// <summary>
        /// Gets the Y axis.
        /// </summary>
        public LinearAxis YAxis
        {
            // Returns the axis of the primary measurement's series. It is null when there is no
            // model, no series or no such axis. Linked tiles read it to mirror their scale.
            get
            {
                if (Model == null)
                {
                    return null;
                }

                _seriesByMeasurementType.TryGetValue(Model.MeasurementIdentifier, out var seriesData);
                return GetAxis(seriesData?.Series?.YAxisKey) as LinearAxis;
            }
        }


        /// <summary>
        /// Links this tile.
        /// </summary>
        public DataboardTilePlotViewModel LinkedTile
        {
            // Plain field with no change notification. It is read each time scaling runs.
            get => _linkedTile;
            set => _linkedTile = value;
        }

        /// <summary>
        /// Gets or sets the master tile.
        /// </summary>
        public DataboardTilePlotViewModel MasterTile
        {
            // Plain field. It is used only when ScaleYAxis is false, to hand the rescale to this
            // tile for its own primary measurement.
            get => _masterTile;
            set => _masterTile = value;
        }



        /// <summary>
        /// Determines whether the Scale of the Y-Axis should be equal to corrsepsonding Y axis of the LinkedTile if available.
        /// </summary>
        /// <value>
        ///   <c>true</c> if this instance is synchronized scale y axis; otherwise, <c>false</c>.
        /// </value>
        public bool ScaleYAxis { get; set; }


        /// <summary>
        /// Gets the series data for a measurement type.
        /// </summary>
        /// <param name="measurementIdentifier"></param>
        /// <returns></returns>
        public SeriesData GetSeriesData(MeasurementIdentifier measurementIdentifier)
        {
            _seriesByMeasurementType.TryGetValue(measurementIdentifier, out var data);
            return data;
        }


        /// <summary>
        /// Scales the Y axis for a measurement type to match corresponding LinkedTile Y axis if available.
        /// </summary>
        /// <param name="measurementIdentifier">The measurement identifier.</param>
        public void ScaleSeriesYAxis(MeasurementIdentifier measurementIdentifier)
        {
            // When scaling is turned off, this tile does nothing to its own axis and relies on the
            // master tile to set it through its LinkedTile link.
            if (!ScaleYAxis)
            {
                // Let master tile scale the Y-Axis
                if (MasterTile != null && MasterTile.Model != null)
                {
                    MasterTile.ScaleSeriesYAxis(MasterTile.Model.MeasurementIdentifier);
                }

                return;
            }


            var data = GetSeriesData(measurementIdentifier);
            var s = data?.Series;
            if (s != null)
            {
                var yAxis = GetAxis(s.YAxisKey) as LinearAxis;
                if (yAxis != null)
                {

                    // With data, the range spans both this series and the linked tile's primary
                    // series when that one has points. For example, 60–150 here and 55–140 there
                    // give 55–150 on both axes. Without data, both axes fall back to their maximum
                    // range.
                    if (data.Data.Any())
                    {

                        // Determine global MinMax
                        var min = data.Min;
                        var max = data.Max;
                        if (LinkedTile != null && LinkedTile.Model != null)
                        {
                            var linkedData = LinkedTile.GetSeriesData(LinkedTile.Model.MeasurementIdentifier);
                            if (linkedData != null && linkedData.Data.Count > 0)
                            {
                                min = min < linkedData.Min ? min : linkedData.Min;
                                max = max > linkedData.Max ? max : linkedData.Max;
                            }
                        }

                        // Each axis has its maximum range reset before the shared range is
                        // applied. The linked axis is scaled with this tile's measurement type and
                        // display unit.
                        GraphHelper.ResetScaleMaxRange(yAxis);
                        GraphHelper.UpdateYAxisRange(yAxis, _scaleProvider, measurementIdentifier.Type, data.DisplayMeasurementUnit, min, max);

                        var linkedYAxis = LinkedTile?.YAxis;
                        if (linkedYAxis != null)
                        {
                            GraphHelper.ResetScaleMaxRange(linkedYAxis);
                        }

                        linkedYAxis = LinkedTile?.YAxis;
                        if (linkedYAxis != null)
                        {
                            GraphHelper.UpdateYAxisRange(linkedYAxis, _scaleProvider, measurementIdentifier.Type, data.DisplayMeasurementUnit, min, max);
                        }
                    }
                    else
                    {
                        GraphHelper.SetScaleMaxRange(yAxis);
                        var linkedYAxis = LinkedTile?.YAxis;
                        if (linkedYAxis != null)
                        {
                            GraphHelper.SetScaleMaxRange(linkedYAxis);
                        }
                    }

                }
            }
        }



        /// <summary>
        /// Floors the time to whole seconds, so 12.7 s becomes 12 s. The value is used as given,
        /// with no unit conversion.
        /// </summary>
        private DataPoint CreatePlotDataPoint(MeasurementDataPoint dataPoint)
        {
            var x = TimeSpanAxis.ToDouble(TimeSpan.FromSeconds(Math.Floor(dataPoint.Time.TotalSeconds)));
            return new DataPoint(x, dataPoint.Value);
        }


        /// <summary>
        /// very basic 1 sec AVG filter
        /// </summary>
        /// <param name="points"></param>
        /// <returns></returns>
        private List<DataPoint> AverageDataPoints(List<DataPoint> points)
        {
            // X values are TimeSpanAxis seconds. Consecutive points whose X lies less than 1
            // second after the current group's first X are averaged into one point at that first
            // X. For example, X 5,5,5,6 with Y 10,20,30,40 gives (5,20) and (6,40). A list of zero
            // or one points is returned unchanged as the same instance.
            if (points.Count <= 1)
            {
                return points;
            }

            var newPoints = new List<DataPoint>(points.Count);

            double groupStartX = 0;
            double sumY = 0;
            int cnt = 0;

            void startGroup(DataPoint p)
            {
                groupStartX = p.X;
                sumY = p.Y;
                cnt = 1;
            }
            void accumulate(DataPoint p)
            {
                sumY += p.Y;
                cnt++;
            }
            void writeGroupAverage()
            {
                newPoints.Add(new DataPoint(groupStartX, sumY / cnt));
            }

            foreach (var p in points)
            {
                if (cnt == 0)
                {
                    startGroup(p);
                }
                else
                {
                    // A point earlier than the group start also meets this test and joins the
                    // current group, so the input is expected in time order.
                    if (p.X < groupStartX + 1)
                    {
                        //accu
                        accumulate(p);
                    }
                    else
                    {
                        //AVG and write
                        writeGroupAverage();

                        //start new avg
                        startGroup(p);
                    }
                }
            }

            if (cnt > 0)
            {
                writeGroupAverage();
            }

            return newPoints;
        }

        /// <summary>
        /// Min and Max are tracked from the individual samples before averaging, and points removed
        /// from the tail are not subtracted from them.
        /// </summary>
        private void AddDataPointsToSeries(SeriesData seriesData, IEnumerator<MeasurementDataPoint> measurementsData)
        {

            double min = seriesData.Min;
            double max = seriesData.Max;
            var displayMeasurementUnit = seriesData.DisplayMeasurementUnit;
            var internalMeasurementUnit = seriesData.InternalMeasurementUnit;

            // gather data points
            List<DataPoint> newPoints = new List<DataPoint>();
            while (measurementsData.MoveNext())
            {
                // The Posion marker clears the series and reloads it from the session through
                // OnMeasurementDataReset. Points gathered so far are discarded, and the local
                // extremes restart from the reloaded series.
                if (MeasurementDataPoint.Posion.Equals(measurementsData.Current))
                {
                    OnMeasurementDataReset(seriesData.Identifier);
                    min = seriesData.Min;
                    max = seriesData.Max;
                    newPoints = new List<DataPoint>();
                    continue;
                }

                // Times are floored to whole seconds so that AverageDataPoints groups samples of
                // the same second.
                var pointTime = TimeSpan.FromSeconds(Math.Floor(measurementsData.Current.Time.TotalSeconds));
                var pointvalue = measurementsData.Current.Value;

                if (seriesData.RequiresMeasurementUnitConversion)
                {
                    pointvalue = MeasurementUnitConverter.Convert(internalMeasurementUnit, displayMeasurementUnit, pointvalue);
                }

                var newPoint = new DataPoint(TimeSpanAxis.ToDouble(pointTime), pointvalue);
                newPoints.Add(newPoint);

                min = pointvalue < min ? pointvalue : min;
                max = pointvalue > max ? pointvalue : max;
            }

            if (newPoints.Count > 0)
            {
                newPoints = AverageDataPoints(newPoints);

                // Remove points from seriesData.Data that are in time ranger of newPoints.
                if (seriesData.Data.Count > 0 && newPoints.Count > 0)
                {
                    var newFirstPoint = newPoints[0];
                    // New data replaces the overlapping tail. If Data ends at 10, 11 and 12 s and
                    // the new points start at 12 s, the old 12 s point is removed before the new
                    // ones are appended.
                    while (seriesData.Data.Count > 0 && seriesData.Data[seriesData.Data.Count - 1].X >= newFirstPoint.X)
                    {
                        seriesData.Data.RemoveAt(seriesData.Data.Count - 1);
                    }
                }

                seriesData.Data.AddRange(newPoints);

                // The local min and max began from the series' own values, so this merge only ever
                // widens the range.
                seriesData.Min = seriesData.Min < min ? seriesData.Min : min;
                seriesData.Max = seriesData.Max > max ? seriesData.Max : max;
            }
        }



        /// <summary>
        /// Order matters: add points, move the window, trim against the new minimum, then rescale.
        /// Only samples for the primary measurement trigger a rescale; updates to the second series
        /// redraw without one.
        /// </summary>
        protected override void OnMeasurementDataChanged(MeasurementIdentifier measurementIdentifier, IEnumerable<IMeasurementSample> measurementsData)
        {
            // Samples arriving in background mode are dropped here and do not reach the plot.
            if (UIHelper.BackgroundMode)
            {
                // Optimization. Don't update plot data in background mode.
                return;
            }


            if (!measurementsData.Any())
            {
                return;
            }

            var tile = Model;
            if (tile == null)
            {
                return;
            }


            _seriesByMeasurementType.TryGetValue(measurementIdentifier, out var seriesData);
            if (seriesData?.Series == null)
            {
                return;
            }



            AddDataPointsToSeries(seriesData, measurementsData.Select(x => x.Data).GetEnumerator());

            UpdatePlotAxes(measurementIdentifier);
            TrimSeries(measurementIdentifier);

            if (measurementIdentifier.Equals(tile.MeasurementIdentifier))
            {
                ScaleSeriesYAxis(measurementIdentifier);
            }



            PlotModel?.SafePlotModelInvalidate(true);
        }

        /// <summary>
        /// Clears the series and reloads its whole history from the current session. With no
        /// session or no stored data, the series stays empty but the plot is still redrawn.
        /// </summary>
        protected override void OnMeasurementDataReset(MeasurementIdentifier measurementIdentifier)
        {
            var tile = Model;
            if (tile == null)
            {
                return;
            }

            _seriesByMeasurementType.TryGetValue(measurementIdentifier, out var seriesData);
            if (seriesData?.Series == null)
            {
                return;
            }


            seriesData.Clear();

            var measurementData = DefaultServiceLocator.Get<SessionManager>().CurrentSession?.Data.GetMeasurementsData(measurementIdentifier);
            if (measurementData != null)
            {

                AddDataPointsToSeries(seriesData, measurementData.GetEnumerator());

                UpdatePlotAxes(measurementIdentifier);
                TrimSeries(measurementIdentifier);

                if (measurementIdentifier.Equals(tile.MeasurementIdentifier))
                {
                    ScaleSeriesYAxis(measurementIdentifier);
                }
            }

            PlotModel?.SafePlotModelInvalidate(true);
        }

        /// <summary>
        /// Only the unit flags and the title are refreshed here; points already plotted keep their
        /// earlier unit until the series is reloaded.
        /// </summary>
        protected override void OnDisplayMeasurementUnitChanged()
        {
            foreach (var series in _seriesByMeasurementType.Values)
            {
                series.UpdateMeasurementUnits();
            }

            if (Model != null)
            {
                UpdateTitle(Model.MeasurementIdentifier, Model.Size);
            }
        }


        /// <summary>
        /// Called when the size of the <see cref="DataboardTileViewModel.Model"/> changed
        /// </summary>
        /// <param name="newSize">The new size of the tile</param>
        /// <param name="oldSize">The old size of the tile</param>
        protected override void OnDataboardTileSizeChanged(Xamarin.Forms.Size newSize, Xamarin.Forms.Size oldSize)
        {
            // Requires a non-null Model. The full reload at the end restores points that
            // TrimSeries removed and that a wider window may now show.
            base.OnDataboardTileSizeChanged(newSize, oldSize);
            var measurementId = Model.MeasurementIdentifier;

            UpdateTitle(Model.MeasurementIdentifier, newSize);
            UpdateTimespan(newSize);
            UpdatePlotAxes(measurementId);

            ResetMeasurementData(measurementId);
        }

        /// <summary>
        /// Thin wrapper so that callers use the same clear-and-reload path as the base class's
        /// reset notification.
        /// </summary>
        private void ResetMeasurementData(MeasurementIdentifier measurementId)
        {
            OnMeasurementDataReset(measurementId);
        }
    }
}
