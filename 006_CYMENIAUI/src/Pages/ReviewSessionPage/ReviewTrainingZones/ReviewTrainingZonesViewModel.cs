/*
 * Lets the user review and edit a step-test session's ventilatory thresholds (VT1, VT2) and
 * training zones, next to metabolic and ventilation charts that mark the threshold times. The
 * constructor builds the zone editor from the selector's calculated zones and keeps a separate
 * clone of the original zones for reset. It creates the charts once, then moves their VT markers
 * whenever the editor reports a change to the model, VT1, VT2 or their times. Ok, Back and Reset
 * all reach SaveAsync, which may offer to recalculate zones from edited VTs, validates them,
 * stores them on the session and persists it. Completed resolves true after Ok and false after
 * Back, each after the modal page is popped.
 */
#region

	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;
	using System.Threading.Tasks;
	using Humanizer;
	using CYMENIA.Common.Analysis;
	using CYMENIA.Common.Analysis.Studies;
	using CYMENIA.Common.Analysis.Studies.MeasurementStatistics;
	using CYMENIA.Common.Analysis.Studies.Smooth;
	using CYMENIA.Common.Analysis.Studies.TrainingZones;
	using CYMENIA.Common.Data;
	using CYMENIA.Common.Data.Protocols;
	using CYMENIA.Common.Data.TrainingZones;
	using CYMENIA.Common.Data.Units;
	using CYMENIA.Common.Diagnostics;
	using CYMENIA.Common.Plot;
	using CYMENIA.Common.Util;
	using CYMENIA.Data;
	using CYMENIA.OxyPlot;
	using CYMENIA.UI.Controls;
	using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;
	using CYMENIA.UI.Util;
	using CYMENIA.UI.ViewModels;
	using CYMENIA.Util;
	using Xamarin.Essentials;

#endregion

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewTrainingZones
{
	public class ReviewTrainingZonesViewModel : PageViewModel<Session>
	{
#region Private Fields

		/// <summary>
		/// Backs Completed; TrySetResult is used so a second close attempt does not throw.
		/// </summary>
		private TaskCompletionSource<bool> _tcs;
		/// <summary>
		/// Set by SaveAsync when the user cancels the validation warning, and read by OnOkAsync
		/// right after awaiting SaveAsync.
		/// </summary>
		private bool _saveCancelled;
		/// <summary>
		/// Never handed to the editor directly; Reset assigns a fresh clone, so edits can't change
		/// this copy.
		/// </summary>
		private readonly TrainingZoneContainer _original;

		private StepTestMetricsReviewItemViewModel _metricsViewModel;

		/// <summary>
		/// Colour for visible VT markers; a marker at time zero gets transparent instead.
		/// </summary>
		private global::OxyPlot.OxyColor VTColor =
			CYMENIA.UI.Util.ColorUtil.ToOxyColor(VO2Application.Current.Theme.LabelTextColor);

#endregion

#region Constructors

		public ReviewTrainingZonesViewModel(Session model,
			StepTestMetricsReviewItemViewModel metricsViewModel) : base(model)
		{			
			_tcs = new TaskCompletionSource<bool>();
			_metricsViewModel = metricsViewModel;

			OkCommand = new AsyncCommand(OnOkAsync);
			ResetCommand = new AsyncCommand(OnResetAsync);
			BackCommand = new AsyncCommand(OnBackAsync);
			ViewVTFAQCommand = new AsyncCommand(OnViewVTFAQAsync);

			var selector = new TrainingZoneDataSelector(new CYMENIA.Data.Model.ReportingSessionModel(model.OrganizationForSession, model.AthleteForSession, model.Meta, model.Data), 
				metricsViewModel.StepTestMetrics, 
				metricsViewModel.StepTestMetrics.ThresholdMetrics,
				metricsViewModel.MaximalMetrics.Model);

			// Cloned so that editing in the zone editor leaves the selector's objects untouched.
			var calculatedTrainingZones = selector.TrainingZones.Clone();
			_original = selector.OriginalCalculatedTrainingZones.Clone();
				
			var range = _metricsViewModel.StepTestMetrics.ProtocolData
				.FindTestingPhaseStartEnd();
			
			// A testing phase shorter than one second is stretched to the session end while
			// keeping its start, e.g. Min 0 s and Max 0.4 s with 20 minutes elapsed gives 0 to
			// 1200 s.
			if(range.TotalSeconds < 1)
			{
				range = new TimeSpanRange(range.Min, model.ElapsedTime);
			}

			
			// The casts truncate fractional seconds, so 95.8 s becomes 95.
			int start = (int)range.Min.TotalSeconds;
			int end = (int)range.Max.TotalSeconds;
			
			TrainingZones = new TrainingZonesViewModel( 
				_metricsViewModel, calculatedTrainingZones, start, end);

			TrainingZones.PropertyChanged += TrainingZones_PropertyChanged;

			// UpdatePlots must follow CreatePlots, because it only works on the plot models that
			// CreatePlots assigns.
			CreatePlots();
			UpdatePlots();
		}

		/// <summary>
		/// Only these five property names trigger a redraw; any other change leaves the charts as
		/// they are.
		/// </summary>
		void TrainingZones_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(TrainingZonesViewModel.Model) ||
			    e.PropertyName == nameof(TrainingZonesViewModel.VT1) ||
			    e.PropertyName == nameof(TrainingZonesViewModel.VT2) ||
			    e.PropertyName == nameof(TrainingZonesViewModel.VT1TimeSeconds) ||
			    e.PropertyName == nameof(TrainingZonesViewModel.VT2TimeSeconds))
			{
				UpdatePlots();
			}	
		}

		public ReviewSessionDataCellViewModel MetabolismPlotModel { get; private set; }
		public ReviewSessionDataCellViewModel VentilationPlotModel { get; private set; }

#endregion

#region Public Properties

		public TrainingZonesViewModel TrainingZones { get; }

		public IBaseCommand OkCommand { get; }
		public IBaseCommand ResetCommand { get; }
		public IBaseCommand BackCommand { get; }
		public IBaseCommand ViewVTFAQCommand { get; }

		public Task Completed => _tcs.Task;


		#endregion
#region Private Methods
		private async Task OnBackAsync()
		{
			// Asks about saving only when the zones are edited and the session has no stored
			// thresholds or they compare unequal; otherwise, or on No, it closes without saving.
			if(Model != null && TrainingZones.Model.IsEdited)
			{
				if(Model.Meta.Thresholds == null || TrainingZones.Model != Model.Meta.Thresholds)
				{
					if ((await UIHelper
						.ShowAlertAsync("Save Changes", 
							"Do you want to save your changes?", "Yes", null, "No"))
						.Equals("Yes"))
					{
						await SaveAsync();
					}
				}
			}
			
			await NavigationUtil.PopModalAsync(Navigation);
			_tcs.TrySetResult(false);

		}

		/// <summary>
		/// If the user cancels the validation warning, the page stays open and Completed stays
		/// pending.
		/// </summary>
		private async Task OnOkAsync()
		{
			await SaveAsync();
			if (_saveCancelled)
			{
				return;
			}
			await NavigationUtil.PopModalAsync(Navigation);
			_tcs.TrySetResult(true);
		}

		private async Task OnResetAsync()
		{
			// Confirm
			if((await UIHelper
				.ShowAlertAsync("Reset", 
					"Do you want to reset to the original calculated values? All changes you have made will be lost.", 
					"Yes", null, "No"))
				.Equals("Yes"))
			{
				// A new clone is used each time, so later edits never reach _original; the reset
				// values are then saved right away.
				TrainingZones.Model = _original.Clone();
				await UIHelper.ShowAlertAsync("Reset", "Values have been reset.", "OK");
				
				await SaveAsync();
			}
		}

		private async Task OnViewVTFAQAsync()
		{
			// Any exception from opening the browser is caught, so the page simply stays as it is.
			try
			{
				await Browser.OpenAsync("https://vendor.example/2023/05/05/ventilatory-thresholds/");
			}
			catch (Exception ex)
			{
				//Something wrong in browser so can't use    
			}
		}

		private async Task SaveAsync()
		{
			var manager = DefaultServiceLocator.Get<SessionManager>();
			// Cleared on every call, so a cancellation from an earlier save cannot block this one.
			_saveCancelled = false;

			try
			{
				
				if (TrainingZones.Model.IsEdited)
				{
					// The recalculation offer comes before validation, so the validator checks
					// whichever zones the user accepted.
					if (TrainingZones.IsVTModified)
					{
						await CalculateTrainingZonesAsync();
					}
					
					// Cancelling the warning leaves without saving, and OnOkAsync keeps the page
					// open.
					if (!await ValidateTrainingZonesAsync())
					{
						_saveCancelled = true;
						return;
					}
					
					Model.SetThresholds(TrainingZones.Model);
				}
				else
				{
					//save original thresholds
					Model.SetThresholds(null);

				}


				// With a null model this would throw into the catch below; Model is assumed set
				// for the whole save.
				await manager.SaveAsync(Model, false); //do not download json as this Review reached by selecting Current Session, otherwise there is an endless loop
			}
			catch(Exception ex)
			{
				// On any failure the user is told and the manager reloads the current session.
				Log.Error("ReviewTrainingZonesViewModel.SaveAsync", ex);
				await UIHelper.ShowAlertAsync("Save Error", "The changes to the session could not be save. Please try again.", "OK");
				await manager.ReloadCurrentAsync();
			}
		}

		private async Task CalculateTrainingZonesAsync()
		{
			try
			{
				var thresholds = TrainingZones.Model;
				var intensityUnit = _metricsViewModel.StepTestMetrics.ThresholdMetrics.IntensityUnit;
				// If the factory returns null, no prompt is shown and the zones stay as edited; if
				// it throws, an error alert is shown and the zones are unchanged.
				var zones = VentilatoryTrainingZoneFactory.Create(thresholds.VT1, thresholds.VT2, intensityUnit, thresholds.IsEdited);

				if (zones != null)
				{
					if ((await UIHelper
						.ShowAlertAsync("Calculate Training Zones", "Do you want to calculate training zones using the updated VT values?", "Yes", null, "No"))
						.Equals("Yes"))
					{
						TrainingZones.Model = zones;
					}
				}
			}
			catch (Exception ex)
			{
				Log.Error("Training Zones could not be calculated", ex);
				await UIHelper
					.ShowAlertAsync("Error", "Training Zones could not be calculated from the provided VT values", "OK");
			}
		}

		private async Task<bool> ValidateTrainingZonesAsync()
		{
			// An empty result means valid; otherwise the user sees every message and only Cancel
			// returns false.
			var r = TrainingZoneValidator.Validate(TrainingZones.Model);
			if (r.Any())
			{
				var message = "";
				var messages = AnalysisValidationCodeMessage.ToMessage(r);
				foreach (var m in messages)
				{
					// Each message becomes a bulleted line, e.g. two messages A and B give "• A\n•
					// B\n".
					message += $"• {m}\n";
				}

				if ((await UIHelper.ShowAlertAsync("Training Zone Warning", message, "Save anyway", null, "Cancel"))
                    .Equals("Cancel"))
				{
					return false;
				}
			}
			return true;
		}

		private void CreatePlots()
		{
			Session s = Model;
			TrainingZoneContainer zones = TrainingZones.Model;

			IMeasurementPlotFactory factory = DefaultServiceLocator.Get<IMeasurementPlotFactory>();
			var package = _metricsViewModel.AnalysisPackage;
			var stepMetrics = _metricsViewModel.StepTestMetrics;

			RawMeasurementDataSet raw = package.FindByType<RawMeasurementDataSet>();
			SmoothMeasurementDataSet smooth = package.FindByType<SmoothMeasurementDataSet>();
			MeasurementStatisticMetrics statMetrics = package.FindByType<MeasurementStatisticMetrics>();

			var thresholdMetrics = _metricsViewModel.StepTestMetrics.ThresholdMetrics;
			ProtocolIntensityType? intensity = null;
			
			// HasProtocolPlan is compared to true, so null or false counts as no plan; intensity
			// is passed to the plots only for non-resting plans.
			ProtocolPlanType type = s.HasProtocolPlan == true ? s.ProtocolPlan.Type : ProtocolPlanType.None;
			if (s.ProtocolPlan != null && type != ProtocolPlanType.RestingTest)
			{
				intensity = s.ProtocolPlan.IntensityType;
			}

			var annotations = new List<IPlotAnnotation>();
			// The "vt1" and "vt2" tags are how UpdatePlotsVTs finds these markers later; their
			// lines stay transparent until UpdatePlots colours them.
			annotations.Add(new PlotVerticalLineAnnotation { Tag = "vt1", X = zones.VT1.TimeInSeconds, Label = "VT1", LineColor = RGBAColors.Transparent, TextLinePosition = 0.95 });
			annotations.Add(new PlotVerticalLineAnnotation { Tag = "vt2", X = zones.VT2.TimeInSeconds, Label = "VT2", LineColor = RGBAColors.Transparent, TextLinePosition = 0.95 });

			var plots = factory.CreateExportPdfPlots(
				smooth.DataSet,
				raw.DataSet,
				statMetrics.Data,
				intensity, annotations);

			// A plot the factory did not produce leaves its view model null, and UpdatePlots skips
			// it through the null-conditional access.
			var mtabPlot = plots.FirstOrDefault(x => x.Identifier == MeasurementPlotIdentifier.Metabolic);
			var ventPlot = plots.FirstOrDefault(x => x.Identifier == MeasurementPlotIdentifier.Ventilation);

			MetabolismPlotModel = mtabPlot != null ?
				new ReviewSessionDataCellViewModel(Model, mtabPlot) : null;
			VentilationPlotModel = ventPlot != null ?
				new ReviewSessionDataCellViewModel(Model, ventPlot) : null;
		}

		private void UpdatePlots()
		{
			UpdatePlotsVTs(MetabolismPlotModel?.Model);
			UpdatePlotsVTs(VentilationPlotModel?.Model);
		}

		private void UpdatePlotsVTs(global::OxyPlot.PlotModel plot)
		{
			// Nothing happens if either the plot or the zone container is null.
			TrainingZoneContainer c = TrainingZones.Model; 
			
			if(plot != null && c != null)
			{
				var vt1Anno = plot.Annotations.FirstOrDefault(x => "vt1".Equals(x.Tag)) as global::OxyPlot.Annotations.LineAnnotation;
				var vt2Anno = plot.Annotations.FirstOrDefault(x => "vt2".Equals(x.Tag)) as global::OxyPlot.Annotations.LineAnnotation;

				if (vt1Anno != null)
				{
					vt1Anno.X = c.VT1.TimeInSeconds;
					// A VT time of zero hides the marker by making both its text and its line
					// transparent.
					vt1Anno.TextColor = vt1Anno.X.IsZero() ? global::OxyPlot.OxyColors.Transparent : VTColor;
					vt1Anno.Color = vt1Anno.TextColor;
				}

				if(vt2Anno != null)
				{
					vt2Anno.X = c.VT2.TimeInSeconds;
					vt2Anno.TextColor = vt2Anno.X.IsZero() ? global::OxyPlot.OxyColors.Transparent : VTColor;
					vt2Anno.Color = vt2Anno.TextColor;
				}
				
				// Every non-horizontal axis is hidden on each update, leaving only the time axis
				// visible.
				foreach (var axis in plot.Axes)
				{
					if (!axis.IsHorizontal())
					{
						axis.IsAxisVisible = false;
					}
				}
				
				// Passing true tells OxyPlot to refresh its data before it redraws with the moved
				// markers.
				plot.InvalidatePlot(true);
			}
		}

		#endregion
	}

	/// <summary>
	/// Holds one read-only warning text for binding.
	/// </summary>
	public class TrainingZoneWarningViewModel : ViewModel
	{
		public TrainingZoneWarningViewModel(string text)
		{
			Text = text;
		}

		public string Text { get; }
	}
}
