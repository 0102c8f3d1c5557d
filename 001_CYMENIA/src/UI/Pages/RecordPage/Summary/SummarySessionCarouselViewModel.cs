/*
 * Keeps one OxyPlot chart per measurement of the current session and exposes the charts,
 * reordered, as cell view models for a summary carousel. A session change clears the charts and
 * hooks the new session's ElapsedTimeChanged event. Each tick then runs OnSessionUpdated, which
 * allows at most one pass per update period and walks every device type, channel and supported
 * measurement type. For each one, ProcessSessionDataFor appends points resampled into fixed
 * segments. The chart dictionary is guarded by _sync against the main-thread rebuild in
 * UpdatePlotViewModels, which replaces the bound list whenever a chart appears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.IO;
using CYMENIA.IO.Devices;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Carousel;
using CYMENIA.UI.Message;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Summary
{
	public class SummarySessionCarouselViewModel : CarouselLayoutViewModel
	{
		/// <summary>
		/// Measurement types that are never charted, whatever the device reports.
		/// </summary>
		private readonly MeasurementType[] IGNORED_MEASUREMENTS = new[]
		{
			MeasurementType.CalibrationFlowHigh,
			MeasurementType.CalibrationFlowLow
		};

		/// <summary>
		/// Sets the minimum gap between chart passes and also the width of each plotted segment. In
		/// background mode the longer period spaces the passes, but segments keep this width.
		/// </summary>
		private readonly TimeSpan UPDATE_PERIOD = TimeSpan.FromSeconds(10);
		private readonly TimeSpan UPDATE_PERIOD_BACKGROUND = TimeSpan.FromSeconds(75);

		/// <summary>
		/// Keyed by channel and type only, so device types that report the same measurement share
		/// one chart.
		/// </summary>
		private Dictionary<MeasurementIdentifier,PlotModel> _measurementTypePlotModels;
		private object _sync = new object();

		private IList<SummaryDataCellViewModel> _plotViewModels = new List<SummaryDataCellViewModel>();
		private bool _noPlotViewModels = true;

		/// <summary>
		/// Session time, in whole seconds, of the last chart pass. Zero means the next pass runs
		/// without throttling.
		/// </summary>
		private TimeSpan _lastUpdateTime;

		public SummarySessionCarouselViewModel()
		{
			_measurementTypePlotModels = new Dictionary<MeasurementIdentifier, PlotModel>();

			Title = "Summary";
			ToolbarItems = new System.Collections.ObjectModel.ObservableCollection<ToolbarItem>();

			_lastUpdateTime = TimeSpan.Zero;
			VO2Application.Current.SessionManager.SessionChanged += OnSessionChanged;
			MessageHelper.Subscribe<ThemeChangedEvent>(this, (sender, message) => OnUpdateTheme());
		}

		public IList<SummaryDataCellViewModel> PlotViewModels
		{
			get => _plotViewModels;
			private set
			{
				// NoPlotViewModels is updated before both change notices go out, so bindings see a
				// matching pair.
				if (_plotViewModels != value)
				{
					_plotViewModels = value;
					NoPlotViewModels = _plotViewModels.Count == 0;
					RaisePropertyChanged(nameof(PlotViewModels));
					RaisePropertyChanged(nameof(NoPlotViewModels));
				}
			}
		}

		public bool NoPlotViewModels
		{
			get => _noPlotViewModels;
			set => SetProperty(ref _noPlotViewModels, value);
		}

		protected override void OnDispose(bool disposing)
		{
			base.OnDispose(disposing);

			// Only the session that is current at dispose time is unhooked from
			// ElapsedTimeChanged.
			var sessionManager = VO2Application.Current?.SessionManager;
			if (sessionManager != null)
			{
				sessionManager.SessionChanged -= OnSessionChanged;
				if (sessionManager.CurrentSession != null)
					sessionManager.CurrentSession.ElapsedTimeChanged -= OnSessionUpdated;
			}
		}

		private void OnSessionChanged(object sender, SessionChangedEventArgs e)
		{
			var oldSession = e.OldSession;
			if (oldSession != null)
			{
				oldSession.ElapsedTimeChanged -= OnSessionUpdated;
			}

			// The old session's charts are dropped before the new session is hooked, so one series
			// never mixes points from two sessions.
			lock (_sync)
				_measurementTypePlotModels.Clear();

			var session = e.NewSession;
			if (session != null)
			{
				session.ElapsedTimeChanged -= OnSessionUpdated;
				session.ElapsedTimeChanged += OnSessionUpdated;
			}

			// Resetting this lets the forced pass below run in full instead of being throttled.
			_lastUpdateTime = TimeSpan.Zero;

			// The new session is passed as sender; a null session makes OnSessionUpdated return at
			// once.
			this.OnSessionUpdated(session, EventArgs.Empty);

			UpdatePlotViewModels();
		}


		private DataPoint CreatePlotDataPoint(MeasurementDataPoint deviceMeasurementDataPoint, MeasurementUnit currentUnits, MeasurementUnit displayUnits)
		{
			double x = Axes.TimeSpanAxis.ToDouble(deviceMeasurementDataPoint.Time);
			float y = deviceMeasurementDataPoint.Value;

			// Samples are stored in the type's default units and are converted only when the
			// display unit differs.
			if (currentUnits != displayUnits)
			{
				y = MeasurementUnitConverter.Convert(currentUnits, displayUnits, y);
			}

			return new DataPoint(x, y);
		}


		private TimeSpan GetUpdatePeriod()
		{
			return VO2Application.BackgroundMode ? UPDATE_PERIOD_BACKGROUND : UPDATE_PERIOD;
		}

		private void OnSessionUpdated(object sender, EventArgs args)
		{
			if (!(sender is Session session))
				return;

			var resetPlotModels = false;

			// Example: last pass at 30 s and elapsed 38.7 s give 30 and 38; the gap of 8 is under
			// 10, so the pass is skipped. At 40.2 s the gap is 10, so the pass runs and 40 is
			// stored.
			var cutOffMin = TimeSpan.FromSeconds(Math.Floor(_lastUpdateTime.TotalSeconds));
			var cutOffMax = TimeSpan.FromSeconds(Math.Floor(session.ElapsedTime.TotalSeconds));

			if (cutOffMin > TimeSpan.Zero && cutOffMax - cutOffMin < this.GetUpdatePeriod())
				return;

			_lastUpdateTime = cutOffMax;

			SessionData sessionData = session.Data;

			DeviceType[] deviceTypes = IOHelper.DeviceTypes.ToArray();
			#region Loop through each devices
			foreach (DeviceType deviceType in deviceTypes)
			{
				MeasurementChannel[] deviceMeasurementChannels = (MeasurementChannel[])Enum.GetValues(typeof(MeasurementChannel));
				#region Loop through each device's measurement channels
				foreach (MeasurementChannel deviceMeasurementChannel in deviceMeasurementChannels)
				{
					MeasurementType[] deviceMeasurementTypes = IOHelper.GetDeviceMeasurementTypes(deviceType);
					#region Loop through each device's measurement type supported by a device
					foreach (MeasurementType deviceMeasurementType in deviceMeasurementTypes)
					{
						if (deviceMeasurementType == MeasurementType.CalibrationFlowHigh && sessionData.ContainsMeasurementData(MeasurementType.CalibrationFlowLow))
						{
							continue;
						}

						// A type is charted only if it is visible in reports, is not in the
						// ignored list and supports this channel.
						if (deviceMeasurementType.IsVisibleInReport() && !IGNORED_MEASUREMENTS.Contains(deviceMeasurementType) &&
							deviceMeasurementType.GetSupportsMeasurementChannels().Contains(deviceMeasurementChannel))
						{
							ProcessSessionDataFor(sessionData, deviceMeasurementChannel, deviceMeasurementType, cutOffMin, cutOffMax, ref resetPlotModels);
						}
					}

					#endregion
				}
				#endregion
			}
			#endregion

			// Rebuild the bound list when a chart was created or the counts disagree; otherwise
			// the existing cells keep showing the same, now extended, models.
			if (resetPlotModels || PlotViewModels.Count != _measurementTypePlotModels.Count)
				this.UpdatePlotViewModels();
		}

		private void ProcessSessionDataFor(SessionData sessionData, MeasurementChannel deviceMeasurementChannel,
			MeasurementType deviceMeasurementType, TimeSpan cutOffMin, TimeSpan cutOffMax, ref bool resetPlotModels)
		{
			PlotModel model = null;
			MeasurementIdentifier measurementIdentifier = MeasurementIdentifier.Create(deviceMeasurementChannel, deviceMeasurementType);

			//Make sure there is some data to display
			if (!sessionData.ContainsMeasurementData(measurementIdentifier))
				return;

			MeasurementData measurementData = sessionData.GetMeasurementsData(measurementIdentifier);
			if (measurementData.Count <= 0)
				return;

			MeasurementUnit displayMeasurementUnit = DisplayMeasurementUnitHelper.GetDisplayMeasurementUnit(deviceMeasurementType);
			MeasurementUnit defaultMeasurementUnit = deviceMeasurementType.DefaultUnits();

			lock (_sync)
			{
				//Get / Create chart model
				if (!_measurementTypePlotModels.TryGetValue(measurementIdentifier, out model))
				{
					model = GraphHelper.CreatePlotModel(measurementIdentifier, displayMeasurementUnit, null);
					if (model != null)
					{
						GraphHelper.SetAxisColorForUI(model);

						_measurementTypePlotModels.Add(measurementIdentifier, model);
						resetPlotModels = true;
					}
				}
			}

			// Only a chart whose first series is a LineSeries is filled.
			if (!(model?.Series.FirstOrDefault() is LineSeries firstSeries))
				return;

			MeasurementDataPoint lastDataPoint = measurementData.Last();
			// On an empty series, LastOrDefault returns a default DataPoint with X equal to 0,
			// which the gap branch below tests for.
			DataPoint lastPlotPoint = firstSeries.Points.LastOrDefault();
			//Clean up list
			int idx = 0;
			// Drop plotted points that lie later than the newest sample, so the series never runs
			// ahead of the data.
			while (firstSeries.Points.Count > 0 && lastPlotPoint.X > Axes.TimeSpanAxis.ToDouble(lastDataPoint.Time))
			{
				firstSeries.Points.RemoveAt(firstSeries.Points.Count - 1);
				lastPlotPoint = firstSeries.Points.LastOrDefault();
			}

			// Scan back over the samples inside [cutOffMin, cutOffMax]. idx stops at the newest
			// sample outside that window, or at -1 if every sample is inside.
			idx = measurementData.Count - 1;
			while (idx >= 0)
			{
				MeasurementDataPoint measurementPoint = measurementData.GetAt(idx);
				if (measurementPoint.Time >= cutOffMin && measurementPoint.Time <= cutOffMax)
				{
					idx--;
				}
				else
				{
					break;
				}
			}

			idx = MathUtil.Clamp(0, idx, measurementData.Count);
			// Step further back to the newest sample at or before the last plotted X, so the
			// segment left open by the previous pass is rebuilt from its start.
			if (idx > 0)
			{
				//Take some back to update the segmentation
				while (idx >= 0)
				{
					MeasurementDataPoint measurementPoint = measurementData.GetAt(idx);
					if (lastPlotPoint.X >= Axes.TimeSpanAxis.ToDouble(measurementPoint.Time))
					{
						break;
					}

					idx--;
				}
			}

			idx = MathUtil.Clamp(0, idx, measurementData.Count);

			// Example with the foreground period: the threshold is 12.5 s, so with cutOffMin at
			// 100 s, a last sample at or before 87.5 s counts as a gap. A single zero point is
			// added only while the series is still empty (last X is 0).
			if (lastDataPoint.Time <= cutOffMin - TimeSpan.FromSeconds(GetUpdatePeriod().TotalSeconds * 1.25))
			{
				//NOTE: There is a gap in the data at the end of the session summary
				//Fill it with 0 and move on
				if (Math.Abs(lastPlotPoint.X) < double.Epsilon)
					firstSeries.Points.Add(new DataPoint(Axes.TimeSpanAxis.ToDouble(lastDataPoint.Time), 0.0));
			}
			else
			{
				// Example: cutOffMin 0, samples at 2, 5, 9 and 12 s. The samples at 2, 5 and 9 are
				// consumed; 12 crosses the 10 s boundary, so points (0, v9) and (10, v9) are
				// added. Then 12 is consumed, the data ends, (20, v12) is added and the loop
				// stops.
				TimeSpan segmentTime = cutOffMin;
				TimeSpan nextSegmentTime = segmentTime + UPDATE_PERIOD;

				MeasurementDataPoint lastUsedDataPoint = measurementData.GetAt(idx);
				while (segmentTime < cutOffMax && idx < measurementData.Count)
				{
					MeasurementDataPoint measurementPoint = measurementData.GetAt(idx);
					if (measurementPoint.Time < nextSegmentTime)
					{
						lastUsedDataPoint = measurementPoint;
						segmentTime = measurementPoint.Time;
						idx++;

						if (idx < measurementData.Count)
							continue;
					}

					// Each segment takes the value of the last sample before its boundary,
					// converted to display units.
					DataPoint newDataPoint = CreatePlotDataPoint(lastUsedDataPoint, defaultMeasurementUnit, displayMeasurementUnit);

					if (firstSeries.Points.Count == 0)
					{
						//Insure that we start at the beginning
						newDataPoint = new DataPoint(Axes.TimeSpanAxis.ToDouble(cutOffMin), newDataPoint.Y);
						firstSeries.Points.Add(newDataPoint);
					}

					newDataPoint = new DataPoint(Axes.TimeSpanAxis.ToDouble(nextSegmentTime), newDataPoint.Y);
					firstSeries.Points.Add(newDataPoint);

					nextSegmentTime += UPDATE_PERIOD;
				}
			}

			//Fix up the axis range
			if (model != null)
			{
				UpdatePlotAxis(model, deviceMeasurementType, displayMeasurementUnit);

				model?.SafePlotModelInvalidate(true);
			}
		}

		/// <summary>
		/// X runs from zero to the session's elapsed time; GraphHelper fits Y to the lowest and
		/// highest plotted values.
		/// </summary>
		private void UpdatePlotAxis(PlotModel plotModel, MeasurementType measurementType, MeasurementUnit measurementUnit)
		{
			if (!(plotModel?.Series.FirstOrDefault() is LineSeries firstSeries))
				return;

			Axis xAxis = firstSeries.XAxis ?? plotModel.GetAxisOrDefault(firstSeries.XAxisKey, null);

			Session session = VO2Application.Current.SessionManager.CurrentSession;
			if (xAxis != null && session != null)
			{
				TimeSpan sessionDuration = session.ElapsedTime;
				xAxis.Minimum = Axes.TimeSpanAxis.ToDouble(TimeSpan.Zero);
				xAxis.Maximum = Axes.TimeSpanAxis.ToDouble(sessionDuration);
			}

			if (firstSeries.YAxis is LinearAxis yAxis &&
				firstSeries.Points.Any())
			{
				double minYValue = firstSeries.Points.Min(x => x.Y);
				double maxYValue = firstSeries.Points.Max(x => x.Y);
				GraphHelper.UpdateYAxisRange(yAxis, measurementType, measurementUnit, minYValue, maxYValue);
			}
		}

		private void UpdatePlotViewModels()
		{
			// Runs on the main thread because it assigns the bound PlotViewModels list.
			ThreadHelper.RunOnMainThread(() =>
			{
				List<PlotModel> plotModels;
				lock (_sync)
					plotModels = _measurementTypePlotModels.Values.ToList();

				//Reset current units
				Session session = VO2Application.Current.SessionManager.CurrentSession;
				if (session != null)
				{
					lock (_sync)
					{
						// On the first build the incremental charts are used as they are. Later
						// rebuilds replace each chart with one built from the whole session data
						// in display units, then refit and redraw it.
						if (PlotViewModels.Count != 0 && _measurementTypePlotModels.Count != 0)
						{
							MeasurementIdentifier[] measurementIdentifiers = _measurementTypePlotModels.Keys.ToArray();
							foreach (MeasurementIdentifier measurementIdentifier in measurementIdentifiers)
							{
								MeasurementData displayData = session.Data.GetMeasurementsData(measurementIdentifier)
									.ConvertInternalToDisplay();

								PlotModel model = GraphHelper.CreatePlotModel(measurementIdentifier, displayData.MeasurementUnit, displayData);

								GraphHelper.SetAxisColorForUI(model);

								_measurementTypePlotModels[measurementIdentifier] = model;

								UpdatePlotAxis(_measurementTypePlotModels[measurementIdentifier], measurementIdentifier.Type, displayData.MeasurementUnit);
								_measurementTypePlotModels[measurementIdentifier].SafePlotModelInvalidate(true);
							}
						}

						plotModels = _measurementTypePlotModels.Values.ToList();

						//Re-order
						MeasurementDataHelper.Reorder(plotModels);
					}
				}

				// A new list is assigned so that the setter raises its change notices and updates
				// NoPlotViewModels.
				PlotViewModels = new ViewModelList<SummaryDataCellViewModel, PlotModel>(plotModels, p => new SummaryDataCellViewModel(p));
			});
		}

		/// <summary>
		/// Recolours the axes after a theme change without rebuilding any chart; disposed cells are
		/// skipped.
		/// </summary>
		private void OnUpdateTheme()
		{
			foreach (var viewModel in PlotViewModels)
			{
				if (!viewModel.IsDisposed && viewModel.Model != null)
				{
					GraphHelper.SetAxisColorForUI(viewModel.Model);
					viewModel.Model.SafePlotModelInvalidate(false);
				}
			}
		}

		public override void Shown()
		{
			// Throttling still applies, so showing the page within one update period of the last
			// pass adds no points. A null current session makes the call return at once.
			this.OnSessionUpdated(VO2Application.Current.SessionManager.CurrentSession, EventArgs.Empty);
		}

		public override void Showing()
		{

		}

		public override void Hidden()
		{

		}

		public override void Hiding()
		{

		}
	}
}
