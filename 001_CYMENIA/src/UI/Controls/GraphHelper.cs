/*
 * Static helpers that build and style OxyPlot plot models for measurement series. CreatePlotModel
 * assembles a model from a title, a time axis keyed "Time", a linear y-axis and one area or line
 * series. The y-axis key and the series key are the same string from GetSeriesKey, which ties the
 * series to its axis. Scale setup and range fitting are delegated to OxyPlotHelper, and color and
 * axis-range helpers adjust models after they are built.
 */
using System;
using System.Collections.Generic;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using OxyPlot.Xamarin.Forms;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Data.XmlParameters;
using CYMENIA.Data.Model;
using CYMENIA.OxyPlot;
using CYMENIA.UI.Controls.Databoard;

namespace CYMENIA.UI.Controls
{
    public static class GraphHelper
    {
        /// <summary>
        /// A lone series is always drawn as an area; with several series, only TimeToPeak and
        /// PeakValue stay areas and every other type becomes a line, e.g. (HeartRate, 2) gives Line
        /// but (HeartRate, 1) gives Area.
        /// </summary>
        public static PlotSeriesStyle GetPlotSeriesStyle(MeasurementType type, int seriesCount)
        {
            if (seriesCount > 1)
            {
                switch (type)
                {
                    case MeasurementType.TimeToPeak:
                    case MeasurementType.PeakValue:
                        return PlotSeriesStyle.Area;
                    default:
                        return PlotSeriesStyle.Line;
                }
            }
            return PlotSeriesStyle.Area;
        }

        /// <summary>
        /// Argument order matters: (TidalVolume, Vco2) returns false but (Vco2, TidalVolume) falls
        /// through to true. Likewise, only Vo2 as the first argument separates it from
        /// CarbonDioxide or OxygenTakenUp.
        /// </summary>
        public static bool ShouldPlotWithSameYAxis(MeasurementIdentifier first, MeasurementIdentifier second)
        {
            if (first.Type == MeasurementType.TidalVolume && second.Type == MeasurementType.Vco2)
                return false;

            if (first.Type == MeasurementType.Vo2 &&
                (second.Type == MeasurementType.CarbonDioxide || second.Type == MeasurementType.OxygenTakenUp))
                return false;

            return true;
        }

        public static void SetScaleParameters(this LinearAxis yAxis, MeasurementType measurementType,
            MeasurementUnit measurementUnit)
            => OxyPlotHelper.SetScaleParameters(yAxis, measurementType, measurementUnit);

        public static void SetScaleMaxRange(this LinearAxis axis)
        {
            // The negated comparison also skips a NaN step, since NaN > Epsilon is false; a zero
            // or negative step leaves MaximumRange untouched.
            if (axis == null || !(axis.MajorStep > double.Epsilon))
                return;

            //This sets the max range allowed for the axis before it
            //fails to get a new min/max for the axis. This is done
            //so we can see lower values on the axis rather than the
            //axis always going zero to dataseries max value. 
            //Since there are different numbers of major ticks due
            //to sizing and the max range might be too small for some
            //and too large for others we set the max range to the
            //numer of ticks multiplied by the offset.
            //These numbers are chosen after careful testing.
            axis.MaximumRange = axis.MajorStep * 5;
        }

        /// <summary>
        /// Positive infinity lifts the range cap that SetScaleMaxRange imposes, e.g. one set to 2.5
        /// for a MajorStep of 0.5.
        /// </summary>
        public static void ResetScaleMaxRange(this LinearAxis axis)
        {
            if (axis == null)
                return;

            axis.MaximumRange = double.PositiveInfinity;
        }

        public static void UpdateYAxisRange(this LinearAxis yAxis, MeasurementType measurementType,
            MeasurementUnit measurementUnit, double minimumDataValue, double maximumDataValue)
            => OxyPlotHelper.UpdateYAxisRange(yAxis, measurementType, measurementUnit, minimumDataValue,
                maximumDataValue);

        public static double GetMinimumYAxisOffset(MeasurementType measurementType, MeasurementUnit measurementUnit)
            => OxyPlotHelper.GetMinimumYAxisOffset(measurementType, measurementUnit);

        public static string GetPlotTitle(MeasurementIdentifier measurementId, MeasurementUnit measurementUnits) =>
            measurementId.ShortDisplayNameWithUnits(measurementUnits);

        public static void SetSeriesColor(LineSeries series, MeasurementIdentifier measurement)
        {
            Xamarin.Forms.Color color = MeasurementTypeColors.Color(measurement);
            series.Color = OxyPlotHelper.ToOxyColor(color);
        }

        /// <summary>
        /// Colors the title and every axis's text, tick and axis lines with the theme's axis color,
        /// falling back to black when there is no application or theme.
        /// </summary>
        public static void SetAxisColorForUI(PlotModel model)
        {
            if (model == null || model.Axes == null)
                return;

            var color = OxyColors.Black;
            var app = VO2Application.Current;
            if (app != null && app.Theme != null)
                color = ExtensionMethods.ToOxyColor(app.Theme.AxislineColor);

            model.TitleColor = color;
            foreach (var a in model.Axes)
            {
                a.TextColor = color;
                a.TicklineColor = color;
                a.AxislineColor = color;
            }
        }

        /// <summary>
        /// Key that marks the time axis; CreatePlotModel assigns it and GetTimeXAxis searches for
        /// it.
        /// </summary>
        public const string XaxisKey = "Time";

        //Creates a plot model from data for unit testing. Does no error checking <3
        public static PlotModel CreatePlotModel(MeasurementIdentifier measurement, MeasurementUnit measurementUnit,
            MeasurementData data = null)
        {
            var points = new List<DataPoint>();
            if (data != null)
            {
                foreach (var sec in data)
                {
                    var val = sec.Value;
                    points.Add(new DataPoint(TimeSpanAxis.ToDouble(sec.Time), val));
                }
            }

            return CreatePlotModel(measurement, measurementUnit, points, true, 1);
        }

        /// <summary>
        /// Returns the first axis whose Key equals XaxisKey, or null when the model has none.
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

        public static string GetSeriesKey(MeasurementIdentifier id) => OxyPlotHelper.GetSeriesKey(id);

        public static string GetSeriesKey(MeasurementType type, MeasurementChannel channel = MeasurementChannel.None)
            => OxyPlotHelper.GetSeriesKey(type, channel);

        public static Func<double, string> GetLabelFormatter(MeasurementType type)
            => OxyPlotHelper.GetLabelFormatter(type);

        /// <summary>
        /// Builds the title, the series, the time axis and the y-axis in that order, fits both axes
        /// to the points when there are any, then adds the axes before the series.
        /// </summary>
        public static PlotModel CreatePlotModel(MeasurementIdentifier measurementIdentifier, MeasurementUnit measurementUnit,
            List<DataPoint> dataPoints, bool fillArea = true, int strokeThickness = 1)
        {
            var model = new PlotModel()
            {
                LegendPlacement = LegendPlacement.Inside,
                IsLegendVisible = false,
                LegendPosition = LegendPosition.TopRight,
                Padding = new OxyThickness(0),
                PlotAreaBorderThickness = new OxyThickness(0),
                TitleFontSize = 14,
                Title = GetPlotTitle(measurementIdentifier, measurementUnit),
            };

            LineSeries dataSeries;
            // AreaSeries derives from LineSeries in OxyPlot, so either kind can be held and
            // configured through the same variable.
            if (fillArea)
                dataSeries = new AreaSeries();
            else
                dataSeries = new LineSeries();

            // The same key is used for the series and the y-axis so OxyPlot draws the series
            // against this axis; MeasurementDataHelper also maps axis keys back to measurement
            // types through these keys.
            var yAxisKey = GetSeriesKey(measurementIdentifier);
            dataSeries.YAxisKey = yAxisKey;
            dataSeries.StrokeThickness = strokeThickness;
            SetSeriesColor(dataSeries, measurementIdentifier);

            // The time axis starts at zero and cannot be panned or zoomed; with data, its bounds
            // are replaced by the observed X range below.
            var timeAxis = new TimeSpanAxis()
            {
                Position = AxisPosition.Bottom,
                Minimum = TimeSpanAxis.ToDouble(System.TimeSpan.Zero),
                LabelFormatter = GetLabelFormatter(MeasurementType.Time),
                TickStyle = TickStyle.Inside,
                Key = XaxisKey,
                IsPanEnabled = false,
                IsZoomEnabled = false,
            };

            // Start and end positions of 0.02 and 0.98 leave a 2% margin at each end of the
            // vertical axis, and the negative tick-to-label distance places labels inside the plot
            // area.
            var yAxis = new LinearAxis()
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
            yAxis.SetScaleParameters(measurementIdentifier.Type, measurementUnit);

            // The minimums start at double.MaxValue but the maximums start at 0, so all-negative
            // data keeps a maximum of 0; for Y values -3 and -1 this gives yMin -3 and yMax 0.
            var yMin = double.MaxValue;
            var yMax = 0d;
            var xMin = double.MaxValue;
            var xMax = 0d;
            if (dataPoints != null && dataPoints.Count > 0)
            {
                foreach (var point in dataPoints)
                {
                    dataSeries.Points.Add(point);

                    // set the time axis bounds
                    if (point.X > xMax)
                        xMax = point.X;
                    if (point.X < xMin)
                        xMin = point.X;

                    // measure y min/max
                    if (point.Y > yMax)
                        yMax = point.Y;
                    if (point.Y < yMin)
                        yMin = point.Y;
                }

                // set time axis bounds
                timeAxis.Minimum = xMin;
                timeAxis.Maximum = xMax;

                // The y range is fitted only when points exist; otherwise the axis keeps Minimum 0
                // and the scale parameters set above.
                yAxis.UpdateYAxisRange(measurementIdentifier.Type, measurementUnit, yMin, yMax);
            }

            model.Axes.Add(timeAxis);
            model.Axes.Add(yAxis);
            model.Series.Add(dataSeries);

            return model;
        }
    }
}
