/*
 * Builds and styles OxyPlot models for single-measurement charts. CreatePlotModel pairs a bottom
 * time axis keyed by XaxisKey with a vertical linear axis whose key is the measurement's series
 * key, so the series binds to that axis and the measurement type can later be recovered from the
 * axis key. Scale setup, series keys and label formatters are handed on to OxyPlotHelper. The
 * remaining methods pick series styles, colour a model from the current theme, and cap or release
 * an axis's zoom span.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Legends;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Data.Model;
using CYMENIA.Util;
using CYMENIA.OxyPlot;
using OxyPlot.Xamarin.Forms;
using CYMENIA.UI;
using CYMENIA.UI.Controls.Databoard;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Plot.Scale;
using CYMENIA.Common.Data.Units;

namespace CYMENIA.UI.Controls
{
    public static class GraphHelper
    {
        /// <summary>
        /// Key given to the time axis in CreatePlotModel and searched for by GetTimeXAxis; changing
        /// it here changes both.
        /// </summary>
        public const string XaxisKey = "Time";

        /// <summary>
        /// A single series is always drawn as an area; with several series only the energy
        /// expenditure (calorie) series stays filled, so overlapping areas do not hide each other.
        /// </summary>
        public static PlotSeriesStyle GetPlotSeriesStyle(MeasurementType type, int seriesCount)
        {
            // A count of zero or less is treated like a single series, so it also gets an area.
            if (seriesCount <= 1)
            {
                return PlotSeriesStyle.Area;
            }

            switch (type)
            {
                case MeasurementType.OxygenConsumptionCalorie:
                    return PlotSeriesStyle.Area;
                default:
                    return PlotSeriesStyle.Line;
            }
        }

        /// <summary>
        /// Every pair shares an axis (the marker and end-tidal types that got separate axes are not
        /// measured by this app's devices).
        /// </summary>
        public static bool ShouldPlotWithSameYAxis(MeasurementIdentifier first, MeasurementIdentifier second)
        {
            return true;
        }


        /// <summary>
        /// Delegates to OxyPlotHelper. CreatePlotModel calls this before any data is scanned, so
        /// the axis starts from the scale provider's settings for the type and unit.
        /// </summary>
        public static void SetScaleParameters(this LinearAxis yAxis, IMeasurementPlotScaleProvider scaleProvider, CYMENIA.Common.Data.MeasurementType measurementType, MeasurementUnit measurementUnit)
        {
            OxyPlotHelper.SetScaleParameters(yAxis, scaleProvider, measurementType, measurementUnit);
        }

        /// <summary>
        /// Caps how far the axis can be zoomed out at five major steps; for example, a MajorStep of
        /// 10 gives a MaximumRange of 50. A zero, negative or NaN step fails the comparison and
        /// leaves the range as it was, and a null axis is ignored.
        /// </summary>
        public static void SetScaleMaxRange(this LinearAxis axis)
        {
            if (axis == null)
            {
                return;
            }

            if (axis.MajorStep > double.Epsilon)
            {
                axis.MaximumRange = axis.MajorStep * 5;
            }
        }

        /// <summary>
        /// Undoes SetScaleMaxRange by making the span unlimited again; a null axis is ignored.
        /// </summary>
        public static void ResetScaleMaxRange(this LinearAxis axis)
        {
            if (axis == null)
            {
                return;
            }

            axis.MaximumRange = double.PositiveInfinity;
        }

        public static void UpdateYAxisRange(this LinearAxis yAxis, IMeasurementPlotScaleProvider scaleProvider, CYMENIA.Common.Data.MeasurementType measurementType, MeasurementUnit measurementUnit, double minimumDataValue, double maximumDataValue)
        {
            OxyPlotHelper.UpdateYAxisRange(yAxis, scaleProvider, measurementType, measurementUnit, minimumDataValue, maximumDataValue);
        }

        public static string GetPlotTitle(MeasurementIdentifier measurementId, MeasurementUnit measurementUnits)
        {
            return measurementId.ShortDisplayNameWithUnits(measurementUnits);
        }

        /// <summary>
        /// Also accepts an AreaSeries, since AreaSeries derives from LineSeries; the colour is the
        /// identifier's own colour converted to an OxyColor.
        /// </summary>
        public static void SetSeriesColor(LineSeries series, MeasurementIdentifier measurement)
        {
            series.Color = measurement.Color().ToOxyColor();
        }
               
        /// <summary>
        /// Applies one theme colour to the title, to every legend's text, and to the text, ticks
        /// and axis line of the selected axes. xaxis selects horizontal axes and yaxis vertical
        /// ones. A null model or axis collection does nothing.
        /// </summary>
        public static void SetAxisColorForUI(PlotModel model, bool xaxis = true, bool yaxis = true)
        {
            if (model == null || model.Axes == null)
            {
                return;
            }
            OxyColor axisColor = OxyColors.Black;
            var app = VO2Application.Current;
            // Falls back to black when there is no current application, theme or axis-line colour,
            // so the assignment above only serves as a default.
            axisColor = app?.Theme?.AxislineColor?.ToOxyColor() ?? OxyColors.Black;
            model.TitleColor = axisColor;

            foreach (var legend in model.Legends)
            {
                legend.LegendTextColor = axisColor;
            }
            
            foreach (var axis in model.Axes)
            {
                if ( (xaxis && axis.IsHorizontal() ) || ( yaxis && axis.IsVertical()) )
                {
                    axis.TextColor = axisColor;

                    axis.TicklineColor = axisColor;
                    axis.AxislineColor = axisColor;
                }
            }

        }

        public static PlotModel CreatePlotModel(MeasurementIdentifier measurement, MeasurementUnit measurementUnit, MeasurementData data = null)
        {
            List<DataPoint> dataPoints = new List<DataPoint>();
            if (data != null)
            {
                dataPoints = data
                    .Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.Value)).ToList();
            }
            return GraphHelper.CreatePlotModel(measurement, measurementUnit, dataPoints);
        }
      
        /// <summary>
        /// Returns the axis whose Key equals XaxisKey, as CreatePlotModel sets on the time axis, or
        /// null when no axis has that key. The model and its Axes must not be null.
        /// </summary>
        public static Axis GetTimeXAxis(PlotModel model)
        {
            foreach (var axis in model.Axes)
            {
                if (XaxisKey.Equals(axis.Key))
                {
                    return axis;
                }
            }
            return null;
        }

        public static string GetSeriesKey(MeasurementIdentifier id)
        {
            return OxyPlotHelper.GetSeriesKey(id);
        }

        public static string GetSeriesKey(MeasurementType type, MeasurementChannel channel = MeasurementChannel.Default)
        {
            return OxyPlotHelper.GetSeriesKey(type, channel);
        }

        public static Func<double, string> GetLabelFormatter(MeasurementType type)
        {
            return OxyPlotHelper.GetLabelFormatter(type);
        }

        /// <summary>
        /// Scale parameters are set on the linear axis first. Then, only if there are points, the
        /// time axis is fitted to their X extent and the y range is updated from their Y extremes.
        /// The legend is added but hidden.
        /// </summary>
        public static PlotModel CreatePlotModel(MeasurementIdentifier measurementIdentifier,
                                                MeasurementUnit measurementUnit,
                                                List<DataPoint> dataPoints,
                                                bool fillArea = true,
                                                int strokeThickness = 1)
        {
            IMeasurementPlotScaleProvider scaleProvider = new DefaultMeasurementPlotScale();

            var plotModel = new PlotModel
            {
                IsLegendVisible = false,
                Padding = new OxyThickness(0),
                PlotAreaBorderThickness = new OxyThickness(0),
                TitleFontSize = 14,
                Title = GetPlotTitle(measurementIdentifier, measurementUnit)
            };

            var legend = new Legend
            {
                LegendPlacement = LegendPlacement.Inside,
                LegendPosition = LegendPosition.TopRight
            };

            plotModel.Legends.Add(legend);

            LineSeries lineSeries;
            // AreaSeries derives from LineSeries, so both fit the same variable and take the key,
            // thickness and colour set below.
            if (fillArea)
            {
                lineSeries = new AreaSeries();
            }
            else
            {
                lineSeries = new LineSeries();
            }

            // The same key goes on the series and on the linear axis. OxyPlot binds the series to
            // the axis with that key, and MeasurementDataHelper maps the key back to a measurement
            // type when sorting models.
            var yAxisKey = GetSeriesKey(measurementIdentifier);
            lineSeries.YAxisKey = yAxisKey;
            lineSeries.StrokeThickness = strokeThickness;
            SetSeriesColor(lineSeries, measurementIdentifier);

            // The zero minimum applies only to an empty chart; when there are points it is
            // replaced by their smallest X.
            var timeSpanAxis = new TimeSpanAxis
            {
                Position = AxisPosition.Bottom,
                Minimum = TimeSpanAxis.ToDouble(TimeSpan.Zero),
                LabelFormatter = GetLabelFormatter(MeasurementType.SpO2),
                TickStyle = TickStyle.Inside,
                Key = XaxisKey,
                IsPanEnabled = false,
                IsZoomEnabled = false
            };

            // The axis spans 2% to 98% of the plot height, leaving a small gap at each end.
            // Panning and zooming are off on both axes.
            var linearAxis = new LinearAxis
            {
                TickStyle = TickStyle.Inside,
                AxisTickToLabelDistance = -25,
                LabelFormatter = GetLabelFormatter(measurementIdentifier.Type),
                Minimum = 0,
                Key = yAxisKey,
                IsPanEnabled = false,
                IsZoomEnabled = false,
                StartPosition = 0.02,
                EndPosition = 0.98

            };
           
            linearAxis.SetScaleParameters(scaleProvider, measurementIdentifier.Type, measurementUnit);
                       
            double minimumYValue = double.MaxValue;
            double maximumYValue = 0;
            double minimumXValue = double.MaxValue;
            double maximumXValue = 0;

            // Example: points (0, 5), (60, 12) and (30, 8) give X from 0 to 60 and Y from 5 to 12.
            // The time axis then shows exactly 0 to 60, and the y range is updated with 5 and 12.
            // Points are added in the given order without sorting.
            if (dataPoints != null && dataPoints.Count > 0)
            {
                foreach (var point in dataPoints)
                {
                    lineSeries.Points.Add(point);

                    if (point.X > maximumXValue)
                    {
                        maximumXValue = point.X;
                    }

                    if (point.X < minimumXValue)
                    {
                        minimumXValue = point.X;
                    }

                    if (point.Y > maximumYValue)
                    {
                        maximumYValue = point.Y;
                    }

                    if (point.Y < minimumYValue)
                    {
                        minimumYValue = point.Y;
                    }
                }

                
                timeSpanAxis.Minimum = minimumXValue;
                timeSpanAxis.Maximum = maximumXValue;

                linearAxis.UpdateYAxisRange(scaleProvider, measurementIdentifier.Type, measurementUnit, minimumYValue, maximumYValue);
            }


            plotModel.Axes.Add(timeSpanAxis);
            plotModel.Axes.Add(linearAxis);
            plotModel.Series.Add(lineSeries);

            return plotModel;
        }
           
    }
}
