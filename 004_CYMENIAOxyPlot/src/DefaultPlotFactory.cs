namespace CYMENIA.OxyPlot
{
  using System;
  using System.Collections.Generic;
  using System.Linq;

  using CYMENIA.Common.Analysis.Studies.MeasurementStatistics;
  using CYMENIA.Common.Analysis.Studies.RmrSummary;
  using CYMENIA.Common.Analysis.Studies.StepTest;
  using CYMENIA.Common.Analysis.Studies.StepTestSummary;
  using CYMENIA.Common.Data;
  using CYMENIA.Common.Data.Protocols;
  using CYMENIA.Common.Data.TypeExtensions;
  using CYMENIA.Common.Data.Units;
  using CYMENIA.Common.Plot;
  using CYMENIA.Common.Plot.Scale;
  using CYMENIA.Common.Translation;
  using CYMENIA.PDF;

  using global::OxyPlot;
  using global::OxyPlot.Annotations;
  using global::OxyPlot.Axes;
  using global::OxyPlot.Series;

  /// <summary>
  /// Builds the OxyPlot charts of the reports and review pages. Time plots put the session on a
  /// time axis keyed OxyPlotHelper.XaxisKey that starts at 0 s and runs to the end of the data, so
  /// the PDF pages can lay protocol phases and session marks under it; each measurement gets its
  /// own series and y axis keyed by its series key, coloured by MeasurementTypeColors, and scaled
  /// by the scale provider given to the constructor.
  /// </summary>
  public class DefaultPlotFactory : IMeasurementPlotFactory
  {
    /// <summary>
    /// The plot area spans the whole width; the time range is drawn between these fractions of
    /// it, so the y-axis labels, which sit inside the plot, have room on both sides.
    /// </summary>
    public const double TimeAxisStartPosition = 0.08;
    public const double TimeAxisEndPosition = 0.92;

    public const string LoadAxisKey = "Load";
    public const string DateAxisKey = "Date";

    /// <summary>
    /// The measurement plots of a session and the types each shows, in report order. A type
    /// appears in one plot only.
    /// </summary>
    private static readonly (MeasurementPlotIdentifier Id, MeasurementType[] Types)[] plotGroups =
    {
      (MeasurementPlotIdentifier.Metabolic, new[] {
        MeasurementType.OxygenConsumptionByWeight, MeasurementType.OxygenConsumption,
        MeasurementType.CarbonDioxideProductionByWeight, MeasurementType.CarbonDioxideProduction,
        MeasurementType.RespiratoryExchangeRatio, MeasurementType.HeartRate }),
      (MeasurementPlotIdentifier.Ventilation, new[] {
        MeasurementType.Ventilation, MeasurementType.TidalVolume, MeasurementType.RespiratoryFrequency }),
      (MeasurementPlotIdentifier.GasExchange, new[] {
        MeasurementType.FractionOfExpiredOxygen, MeasurementType.FractionOfExpiredCO2,
        MeasurementType.EqO2, MeasurementType.EqCO2, MeasurementType.VentilationVO2 }),
      (MeasurementPlotIdentifier.Motion, new[] {
        MeasurementType.CyclingPower, MeasurementType.Speed, MeasurementType.Cadence, MeasurementType.Inclination }),
      (MeasurementPlotIdentifier.Oxygenation, new[] {
        MeasurementType.SmO2, MeasurementType.THb, MeasurementType.SpO2 }),
      (MeasurementPlotIdentifier.TrainRedOxygenation, new[] {
        MeasurementType.TSI, MeasurementType.HbDiff, MeasurementType.MuscleState }),
      (MeasurementPlotIdentifier.CORE, new[] {
        MeasurementType.BodyTemperature, MeasurementType.SkinTemperature, MeasurementType.CoreHSI }),
      (MeasurementPlotIdentifier.SubstrateUtilization, new[] {
        MeasurementType.PercentageCarbohydrateOxidation, MeasurementType.PercentageFatOxidation }),
    };

    private static readonly OxyColor vt1Color = OxyColor.FromUInt32(0xFF909090);
    private static readonly OxyColor vt2Color = OxyColor.FromUInt32(0xFF808080);

    protected readonly IMeasurementPlotScaleProvider _scaleProvider;

    /// <summary>
    /// A null provider falls back to DefaultMeasurementPlotScale.
    /// </summary>
    public DefaultPlotFactory(IMeasurementPlotScaleProvider scaleProvider)
    {
      _scaleProvider = scaleProvider ?? new DefaultMeasurementPlotScale();
    }

    #region Time plots

    /// <summary>
    /// One plot of the session's key values: VO2 (by weight when measured), heart rate and the
    /// protocol's intensity measurement (power or speed); a resting test (no intensity) shows VCO2
    /// instead. Never null.
    /// </summary>
    public IMeasurementPlot CreateExportPdfSummaryPlot(
      MeasurementDataSet avgData,
      MeasurementDataSet rawData,
      MeasurementStatisticSet metricsData,
      ProtocolIntensityType? intensityType = null)
    {
      var types = new List<MeasurementType>
      {
        MeasurementType.OxygenConsumptionByWeight, MeasurementType.OxygenConsumption, MeasurementType.HeartRate
      };
      if (intensityType.HasValue)
      {
        types.Add(intensityType.Value.GetMeasurementType());
      }
      else
      {
        types.Add(MeasurementType.CarbonDioxideProductionByWeight);
        types.Add(MeasurementType.CarbonDioxideProduction);
      }

      var ids = SelectIdentifiers(types, avgData, rawData, metricsData);
      // Only one VO2 and one VCO2 line: the by-weight value wins when both are there.
      ids = ids.Where(x => !(x.Type == MeasurementType.OxygenConsumption && ids.Any(y => y.Type == MeasurementType.OxygenConsumptionByWeight))
                        && !(x.Type == MeasurementType.CarbonDioxideProduction && ids.Any(y => y.Type == MeasurementType.CarbonDioxideProductionByWeight)))
               .ToList();

      // The page reads the time axis of this plot unchecked, so without data it still gets an
      // empty time plot.
      var plot = CreateTimePlot(MeasurementPlotIdentifier.Metabolic, ids, null, avgData, rawData, metricsData, null)
        ?? new DefaultMeasurementPlot(MeasurementPlotIdentifier.Metabolic, CreateTimeModel(MeasurementPlotIdentifier.Metabolic, 0), null);
      // The page that draws it heads the section itself.
      plot.Title = null;
      return plot;
    }

    /// <summary>
    /// One plot per measurement group (metabolic, ventilation, gas exchange, motion, oxygenation,
    /// Train.Red, CORE, substrate utilization) that has data; groups without data give no plot.
    /// The motion plot also draws the protocol's step target (power or speed) dashed when an
    /// intensity type is given. Every plot carries the annotations.
    /// </summary>
    public List<IMeasurementPlot> CreateExportPdfPlots(
      MeasurementDataSet avgData,
      MeasurementDataSet rawData,
      MeasurementStatisticSet metricsData,
      ProtocolIntensityType? intensityType = null,
      IEnumerable<IPlotAnnotation> annotations = null)
    {
      var plots = new List<IMeasurementPlot>();
      foreach (var group in plotGroups)
      {
        var ids = SelectIdentifiers(group.Types, avgData, rawData, metricsData);

        MeasurementIdentifier? target = null;
        if (group.Id == MeasurementPlotIdentifier.Motion && intensityType.HasValue)
        {
          var targetId = MeasurementIdentifier.Create(intensityType.Value.GetTargetMeasurementType());
          if (FindData(targetId, avgData, rawData) != null)
          {
            target = targetId;
          }
        }

        var plot = CreateTimePlot(group.Id, ids, target, avgData, rawData, metricsData, annotations);
        if (plot != null)
        {
          plots.Add(plot);
        }
      }

      return plots;
    }

    /// <summary>
    /// The identifiers of the given types that have points. When statistics are given, only
    /// measurements they keep for the report count (GetReducedStatisticSetForUi drops all-zero
    /// series and VO2/VCO2 when the by-weight value is there). Ordered by MeasurementTypeOrder,
    /// then channel.
    /// </summary>
    protected List<MeasurementIdentifier> SelectIdentifiers(
      IEnumerable<MeasurementType> types, MeasurementDataSet avgData, MeasurementDataSet rawData, MeasurementStatisticSet metricsData)
    {
      var reduced = metricsData?.GetReducedStatisticSetForUi();
      var result = new List<MeasurementIdentifier>();
      foreach (var data in AllData(avgData, rawData))
      {
        var id = data.MeasurementIdentifier;
        if (!types.Contains(id.Type) || data.Count == 0 || result.Contains(id))
        {
          continue;
        }

        if (reduced != null && !reduced.Contains(id))
        {
          continue;
        }

        result.Add(id);
      }

      return result.OrderBy(x => x.Order()).ThenBy(x => x.Channel).ToList();
    }

    /// <summary>
    /// Returns null when there is nothing to draw. Averaged data is drawn where it exists, raw
    /// data otherwise. The first two value axes show on the left and right; further ones only
    /// scale their series.
    /// </summary>
    protected IMeasurementPlot CreateTimePlot(
      MeasurementPlotIdentifier identifier,
      IList<MeasurementIdentifier> ids,
      MeasurementIdentifier? target,
      MeasurementDataSet avgData,
      MeasurementDataSet rawData,
      MeasurementStatisticSet metricsData,
      IEnumerable<IPlotAnnotation> annotations)
    {
      if (ids.Count == 0 && !target.HasValue)
      {
        return null;
      }

      var model = CreateTimeModel(identifier, SessionDuration(avgData, rawData));
      var items = new List<MeasurementPlotItem>();
      var single = ids.Count == 1 && !target.HasValue;

      for (int i = 0; i < ids.Count; i++)
      {
        var data = FindData(ids[i], avgData, rawData);
        AddTimeSeries(model, ids[i], data, i, single);

        var statistic = metricsData?.Find(ids[i]);
        if (statistic != null)
        {
          items.Add(new MeasurementPlotItem(statistic));
        }
      }

      if (target.HasValue)
      {
        var data = FindData(target.Value, avgData, rawData);
        // The step target shares the axis of the measured intensity (power or speed) when that
        // is plotted, so the two read on one scale.
        var measured = OxyPlotHelper.GetSeriesKey(ProtocolIntensityTypeHelper.GetMeasurementType(
          target.Value.Type == MeasurementType.StepPowerIntensity ? ProtocolIntensityType.Wattage : ProtocolIntensityType.Speed));
        var series = AddTimeSeries(model, target.Value, data, ids.Count, false, model.Axes.Any(x => x.Key == measured) ? measured : null);
        series.LineStyle = LineStyle.Dash;
      }

      AddAnnotations(model, annotations);

      return new DefaultMeasurementPlot(identifier, model, items);
    }

    protected PlotModel CreateTimeModel(MeasurementPlotIdentifier identifier, double duration)
    {
      var model = new PlotModel
      {
        Title = PlotTitle(identifier),
        TitleFontSize = 14,
        IsLegendVisible = false,
        Padding = new OxyThickness(0),
        // No side margins: the time axis positions alone set where time 0 and the end lie.
        PlotMargins = new OxyThickness(0, double.NaN, 0, double.NaN),
        PlotAreaBorderThickness = new OxyThickness(0),
      };

      model.Axes.Add(new TimeSpanAxis
      {
        Key = OxyPlotHelper.XaxisKey,
        Position = AxisPosition.Bottom,
        Minimum = 0,
        Maximum = duration > 0 ? duration : 60,
        StartPosition = TimeAxisStartPosition,
        EndPosition = TimeAxisEndPosition,
        LabelFormatter = OxyPlotHelper.GetLabelFormatter(MeasurementType.Elapsed),
        TickStyle = TickStyle.Inside,
        IsPanEnabled = false,
        IsZoomEnabled = false,
      });

      return model;
    }

    /// <summary>
    /// Adds the series of one measurement on its own y axis (or on yAxisKey when given). The series
    /// tag is a SeriesMeasurement, which the PDF pages use to retitle it in the report language.
    /// </summary>
    protected LineSeries AddTimeSeries(PlotModel model, MeasurementIdentifier id, IMeasurementData data, int index, bool fillArea, string yAxisKey = null)
    {
      var unit = data.MeasurementUnit;
      var points = data.Select(x => new DataPoint(TimeSpanAxis.ToDouble(x.Time), x.Value)).ToList();

      if (yAxisKey == null)
      {
        yAxisKey = OxyPlotHelper.GetSeriesKey(id);
        var values = points.Select(x => x.Y).Where(x => !double.IsNaN(x)).ToList();
        var axis = CreateValueAxis(id, unit, index, values.DefaultIfEmpty(0).Min(), values.DefaultIfEmpty(0).Max());
        model.Axes.Add(axis);
      }

      LineSeries series = fillArea ? new AreaSeries() : new LineSeries();
      series.Title = OxyPlotHelper.GetPlotTitle(id, unit);
      series.Tag = new SeriesMeasurement { Id = id, Units = unit };
      series.XAxisKey = OxyPlotHelper.XaxisKey;
      series.YAxisKey = yAxisKey;
      series.StrokeThickness = 1.5;
      OxyPlotHelper.SetSeriesColor(series, id);
      if (series is AreaSeries area)
      {
        area.Fill = OxyColor.FromAColor(64, series.Color);
        area.Color2 = OxyColors.Transparent;
      }

      series.Points.AddRange(points);
      model.Series.Add(series);
      return series;
    }

    /// <summary>
    /// Labels sit inside the plot, in the colour of their series. Even indexes go left, odd ones
    /// right; only the first two are visible. The range comes from the scale provider.
    /// </summary>
    protected LinearAxis CreateValueAxis(MeasurementIdentifier id, MeasurementUnit unit, int index, double minimum, double maximum)
    {
      var color = id.Color().ToOxyColor();
      var axis = new LinearAxis
      {
        Key = OxyPlotHelper.GetSeriesKey(id),
        Position = index % 2 == 0 ? AxisPosition.Left : AxisPosition.Right,
        IsAxisVisible = index < 2,
        TickStyle = TickStyle.Inside,
        AxisTickToLabelDistance = -25,
        LabelFormatter = OxyPlotHelper.GetLabelFormatter(id.Type),
        Minimum = 0,
        TextColor = color,
        TicklineColor = color,
        MajorGridlineStyle = index == 0 ? LineStyle.Solid : LineStyle.None,
        MajorGridlineColor = OxyColor.FromAColor(40, OxyColors.Gray),
        StartPosition = 0.02,
        EndPosition = 0.98,
        IsPanEnabled = false,
        IsZoomEnabled = false,
      };

      axis.SetScaleParameters(_scaleProvider, id.Type, unit);
      axis.UpdateYAxisRange(_scaleProvider, id.Type, unit, minimum, maximum);
      return axis;
    }

    /// <summary>
    /// Vertical lines become OxyPlot line annotations at their X (seconds on the time axis),
    /// tagged with the annotation's Tag so a page can find and move them later.
    /// </summary>
    protected void AddAnnotations(PlotModel model, IEnumerable<IPlotAnnotation> annotations)
    {
      if (annotations == null)
      {
        return;
      }

      foreach (var line in annotations.OfType<PlotVerticalLineAnnotation>())
      {
        var color = line.LineColor.ToOxyColor();
        model.Annotations.Add(new LineAnnotation
        {
          Type = LineAnnotationType.Vertical,
          X = line.X,
          Text = line.Label,
          Tag = line.Tag,
          Color = color,
          TextColor = color,
          TextLinePosition = line.TextLinePosition,
          LineStyle = LineStyle.Dash,
          StrokeThickness = 1,
          XAxisKey = OxyPlotHelper.XaxisKey,
        });
      }
    }

    /// <summary>
    /// Seconds from the session start to the last point of any series.
    /// </summary>
    protected static double SessionDuration(MeasurementDataSet avgData, MeasurementDataSet rawData)
    {
      double duration = 0;
      foreach (var data in AllData(avgData, rawData))
      {
        if (data.Count > 0)
        {
          duration = Math.Max(duration, data.Max(x => x.Time).TotalSeconds);
        }
      }

      return duration;
    }

    protected static IMeasurementData FindData(MeasurementIdentifier id, MeasurementDataSet avgData, MeasurementDataSet rawData)
    {
      return avgData?.FindMeasurementsData(id) ?? rawData?.FindMeasurementsData(id);
    }

    private static IEnumerable<IMeasurementData> AllData(MeasurementDataSet avgData, MeasurementDataSet rawData)
    {
      var all = Enumerable.Empty<IMeasurementData>();
      if (avgData != null)
      {
        all = all.Concat(avgData);
      }

      if (rawData != null)
      {
        all = all.Concat(rawData);
      }

      return all.Where(x => x != null);
    }

    #endregion

    #region Summary plots

    /// <summary>
    /// The athlete's VO2max and HRmax over the dates of their step tests, one plot each.
    /// </summary>
    public List<IPlot> CreateSummaryPlots(StepTestSummaryMetrics metricsData)
    {
      var plots = new List<IPlot>();
      if (metricsData == null)
      {
        return plots;
      }

      AddDatePlot(plots, MeasurementPlotIdentifier.Metabolic, MeasurementType.OxygenConsumptionByWeight,
        Translate(TranslationID.Report_StepTest_MaximalMetrics_VO2max_Title), metricsData.VO2Max);
      AddDatePlot(plots, MeasurementPlotIdentifier.Other, MeasurementType.HeartRate, "HRmax", metricsData.HRMax);
      return plots;
    }

    /// <summary>
    /// The athlete's resting energy expenditure (kcal/day) and resting heart rate over the dates
    /// of their resting tests, one plot each.
    /// </summary>
    public List<IPlot> CreateSummaryPlots(RmrSummaryMetrics metricsData)
    {
      var plots = new List<IPlot>();
      if (metricsData == null)
      {
        return plots;
      }

      AddDatePlot(plots, MeasurementPlotIdentifier.Metabolic, MeasurementType.OxygenConsumptionCalorie,
        Translate(TranslationID.Report_RMR_REE_Title) + " [kcal/day]", metricsData.Ree, MeasurementUnit.None);
      AddDatePlot(plots, MeasurementPlotIdentifier.Other, MeasurementType.HeartRate,
        Translate(TranslationID.Report_RMR_YourRestingHeartRate_Title), metricsData.RestingHr, MeasurementUnit.None);
      return plots;
    }

    /// <summary>
    /// A dated line with a marker per test; nothing is added for an empty list. The unit, when not
    /// given, is the type's default unit and is appended to the title.
    /// </summary>
    private void AddDatePlot(List<IPlot> plots, MeasurementPlotIdentifier identifier, MeasurementType type, string title,
      IEnumerable<DateTimeValue> values, MeasurementUnit? unit = null)
    {
      var points = values?.OrderBy(x => x.X).ToList();
      if (points == null || points.Count == 0)
      {
        return;
      }

      var id = MeasurementIdentifier.Create(type);
      var units = unit ?? type.DefaultUnits();
      var unitLabel = units.GetShortLabel();
      if (!string.IsNullOrWhiteSpace(unitLabel))
      {
        title += $" [{unitLabel}]";
      }

      var model = new PlotModel { Title = title, TitleFontSize = 14, IsLegendVisible = false };
      var first = points.First().X.LocalDateTime;
      var last = points.Last().X.LocalDateTime;
      model.Axes.Add(new DateTimeAxis
      {
        Key = DateAxisKey,
        Position = AxisPosition.Bottom,
        StringFormat = "d MMM yy",
        // A day either side keeps single tests and the end points off the plot border.
        Minimum = DateTimeAxis.ToDouble(first.AddDays(-1)),
        Maximum = DateTimeAxis.ToDouble(last.AddDays(1)),
      });

      var color = id.Color().ToOxyColor();
      var axis = new LinearAxis
      {
        Key = OxyPlotHelper.GetSeriesKey(id),
        Position = AxisPosition.Left,
        LabelFormatter = OxyPlotHelper.GetLabelFormatter(type),
        MajorGridlineStyle = LineStyle.Solid,
        MajorGridlineColor = OxyColor.FromAColor(40, OxyColors.Gray),
        TextColor = color,
        MinimumPadding = 0.1,
        MaximumPadding = 0.1,
      };
      axis.UpdateYAxisRange(_scaleProvider, type, units, points.Min(x => x.Y), points.Max(x => x.Y));
      model.Axes.Add(axis);

      var series = new LineSeries
      {
        Title = title,
        Tag = new SeriesMeasurement { Id = id, Units = units },
        XAxisKey = DateAxisKey,
        YAxisKey = axis.Key,
        Color = color,
        StrokeThickness = 1.5,
        MarkerType = MarkerType.Circle,
        MarkerSize = 3,
        MarkerFill = color,
      };
      series.Points.AddRange(points.Select(x => new DataPoint(DateTimeAxis.ToDouble(x.X.LocalDateTime), x.Y)));
      model.Series.Add(series);

      plots.Add(new DefaultPlot(identifier, model));
    }

    #endregion

    #region Performance plots

    /// <summary>
    /// Two plots of the step averages against load: heart rate and VO2/kg. Each data item (the
    /// session, then the sessions it is compared with) gives its steps as a line with markers and
    /// its linear fit over the fitted steps, dashed. Thresholds (VT1, VT2) of items that carry
    /// them are vertical lines at their load; a maximal value is a marked point.
    /// </summary>
    public List<IMeasurementPlot> CreatePerformancePlots(IEnumerable<PerformancePlotData> data)
    {
      var plots = new List<IMeasurementPlot>();
      var items = data?.Where(x => x?.Metrics?.StepAvgs != null && x.Metrics.StepAvgs.Count > 0).ToList();
      if (items == null || items.Count == 0)
      {
        return plots;
      }

      plots.Add(CreatePerformancePlot(MeasurementPlotIdentifier.LoadToHRPerformance, MeasurementType.HeartRate, items,
        x => x.Hr, m => m.LoadToHr, m => m.LoadToHrRange.X, m => m.LoadToHrRange.Y, t => t.HeartRateValue, v => v.Hr.Value));
      plots.Add(CreatePerformancePlot(MeasurementPlotIdentifier.LoadToVo2Performance, MeasurementType.OxygenConsumptionByWeight, items,
        x => x.Vo2ByWeight, m => m.LoadToVo2, m => m.LoadToVo2Range.X, m => m.LoadToVo2Range.Y, t => t.VO2Value, v => v.Vo2.Value));
      return plots;
    }

    /// <summary>
    /// The fits have the plotted value as x and the load as y (load = slope * value + intercept),
    /// so the fitted line is drawn through the loads the fit gives at the lowest and highest
    /// fitted values.
    /// </summary>
    private IMeasurementPlot CreatePerformancePlot(
      MeasurementPlotIdentifier identifier,
      MeasurementType valueType,
      List<PerformancePlotData> items,
      Func<ProtocolStepAvg, double> value,
      Func<StepTestMetrics, LinearRelationship> fit,
      Func<StepTestMetrics, double> fitStart,
      Func<StepTestMetrics, double> fitEnd,
      Func<Threshold, double> thresholdValue,
      Func<CYMENIA.Common.Data.MaximalMetrics.MaximalMetricsContainer, double> maximalValue)
    {
      var valueId = MeasurementIdentifier.Create(valueType);
      var valueUnit = valueType.DefaultUnits();
      var loadId = MeasurementIdentifier.Create(items[0].Metrics.IntensityMeasurementType);
      var loadUnit = items[0].Metrics.IntensityMeasurementUnits;

      var model = new PlotModel
      {
        Title = PlotTitle(identifier),
        TitleFontSize = 14,
        IsLegendVisible = items.Count > 1,
      };
      model.Legends.Add(new global::OxyPlot.Legends.Legend
      {
        LegendPlacement = global::OxyPlot.Legends.LegendPlacement.Inside,
        LegendPosition = global::OxyPlot.Legends.LegendPosition.TopLeft,
      });

      model.Axes.Add(new LinearAxis
      {
        Key = LoadAxisKey,
        Position = AxisPosition.Bottom,
        Title = OxyPlotHelper.GetPlotTitle(loadId, loadUnit),
        LabelFormatter = OxyPlotHelper.GetLabelFormatter(loadId.Type),
        MajorGridlineStyle = LineStyle.Solid,
        MajorGridlineColor = OxyColor.FromAColor(40, OxyColors.Gray),
      });

      var values = items.SelectMany(x => x.Metrics.StepAvgs).Select(value).ToList();
      var yAxis = new LinearAxis
      {
        Key = OxyPlotHelper.GetSeriesKey(valueId),
        Position = AxisPosition.Left,
        Title = OxyPlotHelper.GetPlotTitle(valueId, valueUnit),
        LabelFormatter = OxyPlotHelper.GetLabelFormatter(valueType),
        MajorGridlineStyle = LineStyle.Solid,
        MajorGridlineColor = OxyColor.FromAColor(40, OxyColors.Gray),
      };
      yAxis.SetScaleParameters(_scaleProvider, valueType, valueUnit);
      yAxis.UpdateYAxisRange(_scaleProvider, valueType, valueUnit, values.Min(), values.Max());
      model.Axes.Add(yAxis);

      for (int i = 0; i < items.Count; i++)
      {
        var metrics = items[i].Metrics;
        // The session itself in the measurement's colour, the compared sessions in greys.
        var color = i == 0 ? valueId.Color().ToOxyColor() : RGBAColors.Gray.AddLuminosity(0.08 * (i - 1)).ToOxyColor();
        var title = metrics.Session?.StartTime?.LocalDateTime.ToString("d") ?? $"#{i + 1}";

        var steps = new LineSeries
        {
          Title = title,
          Tag = new SeriesMeasurement { Id = valueId, Units = valueUnit },
          XAxisKey = LoadAxisKey,
          YAxisKey = yAxis.Key,
          Color = color,
          StrokeThickness = i == 0 ? 1.5 : 1,
          MarkerType = MarkerType.Circle,
          MarkerSize = 3,
          MarkerFill = color,
        };
        steps.Points.AddRange(metrics.StepAvgs.Select(x => new DataPoint(x.Intensity, value(x))));
        model.Series.Add(steps);

        var line = FitLine(metrics, fit(metrics), (int)fitStart(metrics), (int)fitEnd(metrics), value, yAxis.Key, color);
        if (line != null)
        {
          model.Series.Add(line);
        }

        var thresholds = items[i].ThresholdMetrics;
        if (thresholds != null)
        {
          AddThreshold(model, "VT1", thresholds.VT1, vt1Color);
          AddThreshold(model, "VT2", thresholds.VT2, vt2Color);
        }

        var maximal = items[i].MaximalMetrics?.Values;
        if (maximal != null && maximal.Intensity.Value > 0 && maximalValue(maximal) > 0)
        {
          model.Annotations.Add(new PointAnnotation
          {
            X = maximal.Intensity.Value,
            Y = maximalValue(maximal),
            Text = "max",
            Fill = color,
            XAxisKey = LoadAxisKey,
            YAxisKey = yAxis.Key,
          });
        }
      }

      return new DefaultMeasurementPlot(identifier, model, null);
    }

    private static LineSeries FitLine(StepTestMetrics metrics, LinearRelationship fit, int start, int end,
      Func<ProtocolStepAvg, double> value, string yAxisKey, OxyColor color)
    {
      if (fit == null || Math.Abs(fit.Slope) < double.Epsilon || end <= start
          || start < 0 || end >= metrics.StepAvgs.Count)
      {
        return null;
      }

      var fitted = metrics.StepAvgs.Skip(start).Take(end - start + 1).Select(value).ToList();
      var low = fitted.Min();
      var high = fitted.Max();
      var line = new LineSeries
      {
        XAxisKey = LoadAxisKey,
        YAxisKey = yAxisKey,
        Color = color,
        LineStyle = LineStyle.Dash,
        StrokeThickness = 1,
        RenderInLegend = false,
      };
      line.Points.Add(new DataPoint(fit.GetY(low), low));
      line.Points.Add(new DataPoint(fit.GetY(high), high));
      return line;
    }

    private static void AddThreshold(PlotModel model, string label, Threshold? threshold, OxyColor color)
    {
      if (!threshold.HasValue || threshold.Value.IntensityValue <= 0)
      {
        return;
      }

      model.Annotations.Add(new LineAnnotation
      {
        Type = LineAnnotationType.Vertical,
        X = threshold.Value.IntensityValue,
        Text = label,
        Tag = label.ToLowerInvariant(),
        Color = color,
        TextColor = color,
        TextLinePosition = 0.9,
        LineStyle = LineStyle.Dash,
        XAxisKey = LoadAxisKey,
      });
    }

    #endregion

    #region Fuel sources

    /// <summary>
    /// A pie of the carbohydrate and fat shares, each slice in its measurement colour and
    /// labelled with its share; a share of zero or less gets no slice.
    /// </summary>
    public IPdfPlot CreateFuelSourcesPlot(double choPercent, double fatPercent)
    {
      var model = new PlotModel { IsLegendVisible = false, Padding = new OxyThickness(0) };
      var pie = new PieSeries
      {
        StrokeThickness = 1,
        Stroke = OxyColors.White,
        InsideLabelFormat = "{2:0}%",
        OutsideLabelFormat = "{1}",
        InsideLabelColor = OxyColors.White,
        AngleSpan = 360,
        StartAngle = -90,
      };

      if (choPercent > 0)
      {
        pie.Slices.Add(new PieSlice(Translate(TranslationID.Report_Measure_CarbohydrateOxidation), choPercent)
        {
          Fill = MeasurementIdentifier.Create(MeasurementType.PercentageCarbohydrateOxidation).Color().ToOxyColor()
        });
      }

      if (fatPercent > 0)
      {
        pie.Slices.Add(new PieSlice(Translate(TranslationID.Report_Measure_FatOxidation), fatPercent)
        {
          Fill = MeasurementIdentifier.Create(MeasurementType.PercentageFatOxidation).Color().ToOxyColor()
        });
      }

      model.Series.Add(pie);
      return new DefaultPlot(MeasurementPlotIdentifier.SubstrateUtilizationPie, model);
    }

    #endregion

    protected static string Translate(TranslationID id)
    {
      return TranslationManager.Translate(id, TranslationLangID.EN);
    }

    /// <summary>
    /// The English plot name, which PlotReportItem also takes as the item name.
    /// </summary>
    protected static string PlotTitle(MeasurementPlotIdentifier identifier)
    {
      switch (identifier)
      {
        case MeasurementPlotIdentifier.Metabolic: return Translate(TranslationID.Report_Plot_Metabolic);
        case MeasurementPlotIdentifier.Ventilation: return Translate(TranslationID.Report_Plot_Ventilation);
        case MeasurementPlotIdentifier.GasExchange: return Translate(TranslationID.Report_Plot_GasExchange);
        case MeasurementPlotIdentifier.Motion: return Translate(TranslationID.Report_Plot_Motion);
        case MeasurementPlotIdentifier.Oxygenation: return Translate(TranslationID.Report_Plot_Oxygenation);
        case MeasurementPlotIdentifier.TrainRedOxygenation: return Translate(TranslationID.Report_Plot_TrainRedOxygenation);
        case MeasurementPlotIdentifier.CORE: return Translate(TranslationID.Report_Plot_CORE);
        case MeasurementPlotIdentifier.LoadToHRPerformance: return Translate(TranslationID.Report_Plot_LoadToHRPerformance);
        case MeasurementPlotIdentifier.LoadToVo2Performance: return Translate(TranslationID.Report_Plot_LoadToVo2Performance);
        case MeasurementPlotIdentifier.SubstrateUtilization: return Translate(TranslationID.Report_Plot_SubstrateUtilization);
        case MeasurementPlotIdentifier.SubstrateUtilizationPie: return Translate(TranslationID.Report_Plot_SubstrateUtilizationPie);
        default: return string.Empty;
      }
    }
  }
}
