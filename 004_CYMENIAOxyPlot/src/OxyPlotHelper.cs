/*
 * Helpers that link measurement identifiers to OxyPlot series keys, convert colors, choose axis
 * label formatters, and apply scale-provider settings to a linear Y axis. Keys made by
 * GetSeriesKey are meant to be read back by GetMeasurementIdentifierFromSeriesKey. The two axis
 * extension methods do nothing when the axis or the provider is null.
 */
namespace CYMENIA.OxyPlot
{
  using System;

  using CYMENIA.Common.Data;
  using CYMENIA.Common.Data.TypeExtensions;
  using CYMENIA.Common.Data.Units;
  using CYMENIA.Common.Plot;
  using CYMENIA.Common.Util;

  using global::OxyPlot;
  using global::OxyPlot.Axes;
  using global::OxyPlot.Series;

  public static class OxyPlotHelper
  {
    /// <summary>
    /// DefaultMeasurementPlot.GetTimeXAxis compares axis keys with this value.
    /// </summary>
    public const string XaxisKey = "Time";

    public static string GetSeriesKey(MeasurementIdentifier id)
    {
      return GetSeriesKey(id.Type, id.Channel);
    }

    /// <summary>
    /// Keys have the form "Value+{type}+{channel}", e.g. "Value+TidalVolume+Default", and are parsed back by
    /// GetMeasurementIdentifierFromSeriesKey.
    /// </summary>
    public static string GetSeriesKey(MeasurementType type, MeasurementChannel channel = MeasurementChannel.Default)
    {
      return $"Value+{type}+{channel}";
    }

    public static MeasurementIdentifier GetMeasurementIdentifierFromSeriesKey(string key)
    {
      var type = MeasurementType.None;
      var channel = MeasurementChannel.Default;
      // A null key throws here. A key that does not split into exactly three parts gives
      // MeasurementType.None and MeasurementChannel.Default. The first part is never checked, so
      // "X+TidalVolume+Default" parses like a real key.
      var parts = key.Split('+');
      if (parts.Length == 3)
      {
        type = EnumUtil.Parse<MeasurementType>(parts[1], MeasurementType.None);
        channel = EnumUtil.Parse<MeasurementChannel>(parts[2], MeasurementChannel.Default);
      }

      return MeasurementIdentifier.Create(channel, type);
    }

    public static OxyColor ToOxyColor(this RGBAColor color)
    {
      // The alpha byte goes first because FromArgb takes alpha, red, green, blue.
      return OxyColor.FromArgb(color.Alpha, color.Red, color.Green, color.Blue);
    }

    public static void SetSeriesColor(LineSeries series, MeasurementIdentifier measurement)
    {
      series.Color = MeasurementTypeColors.Color(measurement).ToOxyColor();
    }

    public static string GetPlotTitle(MeasurementIdentifier measurement, MeasurementUnit measurementUnits)
    {
      return MeasurementTypeNames.ShortDisplayNameWithUnits(measurement, measurementUnits);
    }

    private static readonly Func<double, string> labelFormatterTime = x =>
    {
      // For 125 seconds this gives "2:05", and for 3725 seconds "1:02:05". The hour format starts
      // at 3600 seconds.
      var ts = TimeSpan.FromSeconds(x);
      return ts.ToString(x >= 3600 ? @"h\:mm\:ss" : @"m\:ss");
    };

    /// <summary>
    /// With one decimal place, 12.345 becomes "12.3". The separator follows the current culture.
    /// </summary>
    private static readonly Func<double, string> labelFormatterTv = x => x.ToString("0.0");

    private static readonly Func<double, string> labelFormatterDefault =
      x => Math.Round(x, 2).ToString();

    public static Func<double, string> GetLabelFormatter(MeasurementType type)
    {
      switch (type)
      {
        case MeasurementType.TidalVolume:
          return labelFormatterTv;
        case MeasurementType.Elapsed:
        case MeasurementType.RemainingStepTime:
          return labelFormatterTime;
        default:
          return labelFormatterDefault;
      }
    }

    public static void UpdateYAxisRange(
      this LinearAxis yAxis,
      IMeasurementPlotScaleProvider scaleProvider,
      MeasurementType measurementType,
      MeasurementUnit measurementUnit,
      double minimumDataValue,
      double maximumDataValue)
    {
      if (yAxis == null || scaleProvider == null)
      {
        return;
      }

      // A null range from the provider leaves the axis's Minimum and Maximum as they were.
      var yRange = scaleProvider.GetYAxisRange(measurementType, measurementUnit, minimumDataValue, maximumDataValue);

      if (yRange != null)
      {
        yAxis.Minimum = yRange.Value.Min;
        yAxis.Maximum = yRange.Value.Max;
      }
    }

    public static void SetScaleParameters(
      this LinearAxis yAxis,
      IMeasurementPlotScaleProvider scaleProvider,
      MeasurementType measurementType,
      MeasurementUnit measurementUnit)
    {
      if (yAxis == null || scaleProvider == null)
      {
        return;
      }

      var scale = scaleProvider.GetScaleParameters(measurementType, measurementUnit);

      // Each setting is copied only when the provider gives a value. Otherwise the axis keeps what
      // it already had.
      if (scale.MinimumRange.HasValue)
      {
        yAxis.MinimumRange = scale.MinimumRange.Value;
      }

      if (scale.MaximumRange.HasValue)
      {
        yAxis.MaximumRange = scale.MaximumRange.Value;
      }

      if (scale.AbsoluteMaximum.HasValue)
      {
        yAxis.AbsoluteMaximum = scale.AbsoluteMaximum.Value;
      }

      if (scale.MajorStep.HasValue)
      {
        yAxis.MajorStep = scale.MajorStep.Value;
      }

      if (scale.MinorStep.HasValue)
      {
        yAxis.MinorStep = scale.MinorStep.Value;
      }

      if (scale.AxisTickToLabelDistance.HasValue)
      {
        yAxis.AxisTickToLabelDistance = scale.AxisTickToLabelDistance.Value;
      }

      if (scale.Minimum.HasValue)
      {
        yAxis.Minimum = scale.Minimum.Value;
      }
    }
  }
}
