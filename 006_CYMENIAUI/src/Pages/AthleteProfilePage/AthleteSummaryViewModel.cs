/*
 * Builds the athlete profile summary shown in the app. The page view model syncs athlete data,
 * keeps the current athlete's completed sessions, picks the most recent step tests and resting
 * tests, and loads each one. It then passes that list to SummaryPlotsViewModel, which runs the
 * sessions through the athlete summary report builder to get the latest step test and RMR metrics
 * and the OxyPlot charts. A semaphore lets only one summary load run at a time. A reload starts
 * when the current athlete changes or when a sync finishes. DeleteAthleteUseCase syncs, loads
 * every completed session of an athlete, and deletes them and the athlete only if all loaded and
 * the user did not cancel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Common.Reporting.ReportItems.Plot;
using CYMENIA.Common.Reporting.Reports.AthleteSummaryReport;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.Model;
using CYMENIA.Data.Reporting;
using CYMENIA.OxyPlot;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.ReviewSessionPage;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.AthleteProfilePage
{
   /// <summary>
   /// Page view model for the summary; it owns the plots view model and rebuilds its session list
   /// on each load.
   /// </summary>
   public class AthleteSummaryViewModel : CYMENIA.UI.ViewModels.ViewModel
   {
      /// <summary>
      /// Caps how many sessions of each plan type enter the summary, so at most 16 sessions are
      /// loaded per refresh.
      /// </summary>
      private const int SESSION_SUMMARY_LIMIT = 8;

      private readonly SessionManager _sessionManager;
      private readonly CYMENIA.Data.AthleteProfileManager _athleteProfileManager;
      private readonly IDataSyncManager _syncManager;

      private System.String _recordSessionsDetails;
      /// <summary>
      /// Binary semaphore (one slot) that stops two loads from clearing and refilling the plots at
      /// the same time.
      /// </summary>
      private System.Threading.SemaphoreSlim _sync = new System.Threading.SemaphoreSlim(1, 1);


      public AthleteSummaryViewModel()
      {
         _sessionManager = DefaultServiceLocator.Get<CYMENIA.Data.SessionManager>();
         _athleteProfileManager = DefaultServiceLocator.Get<CYMENIA.Data.AthleteProfileManager>();
         _syncManager = DefaultServiceLocator.Get<IDataSyncManager>();

         // Loads run on a background thread, and the constructor leaves results empty until the
         // first load completes.
         this.IsLoadOnBackgroundThread = true;
         this.Plots = new SummaryPlotsViewModel();
         this.RecordSessionsDetails = "";

         StartSessionCommand = new AsyncCommand(OnStartSession);
         ReviewSessionsCommand = new AsyncCommand(OnReviewSessions);
         // Both subscriptions start a reload: one after a sync, one after a switch of the current
         // athlete.
         _syncManager.IsBusyChanged += this._syncManager_IsBusyChanged;
         _athleteProfileManager.CurrentChanged += this.OnAthleteCurrentChanged;
      }

      private void OnAthleteCurrentChanged(object sender, System.EventArgs e)
      {
         ThreadHelper.RunOnBackgroundThread(this.LoadAsync);
      }

      /// <summary>
      /// IsBusy combines this model's state with the sync manager's, so both derived properties are
      /// raised whenever sync busy state flips.
      /// </summary>
      private void _syncManager_IsBusyChanged(object sender, System.EventArgs e)
      {
         this.RaisePropertyChanged("IsBusy");
         this.RaisePropertyChanged("IsNotBusy");

         // Reloads only when the sync has just finished and no load of this model is already
         // running, which avoids queueing a second load behind the semaphore.
         if (!_syncManager.IsBusy && !base.IsBusy)
         {
            ThreadHelper.Forget(this.LoadAsync());
         }
      }

      public IBaseCommand StartSessionCommand { get; }
      public IBaseCommand ReviewSessionsCommand { get; }

      public SummaryPlotsViewModel Plots { get; }


      public System.String RecordSessionsDetails
      {
         get => _recordSessionsDetails;
         set => SetProperty(ref _recordSessionsDetails, value);
      }

      /// <summary>
      /// Reports busy while either the sync manager or this view model's own load is working, so
      /// bindings show one combined busy state.
      /// </summary>
      public override bool IsBusy => base.IsBusy || _syncManager.IsBusy;

      private async Task OnStartSession()
      {
         await NavigationUtil.ShowRecordTab();
         MessageHelper.Send(new StartWorkoutEvent());
      }

      private async Task OnReviewSessions()
      {
         await NavigationUtil.ShowSessionsTab();
      }

      /// <summary>
      /// Clears the summary, retries the athlete sync, then rebuilds the plots from the newest
      /// completed sessions of the current athlete.
      /// </summary>
      protected override async Task OnLoadAsync()
      {
         // If another load still holds the semaphore after 30 seconds, this call returns without
         // doing anything.
         if (!await this._sync.WaitAsync(TimeSpan.FromSeconds(30)).ConfigureAwait(false))
         {
            return;
         }

         try
         {
            // The previous sessions and the count text are cleared before the sync, so stale data
            // is not shown during a long retry loop.
            this.Plots.Model = new List<Data.Session>();
            this.RecordSessionsDetails = "";

            try
            {

               int retry = 0;
               // Retries while the sync reports false, up to 30 attempts with 2 seconds between
               // them, so it can wait about a minute plus sync time; the first true result ends
               // the loop.
               while (retry < 30 && !await this._athleteProfileManager.PerformSyncAsync(null, false, false).ConfigureAwait(false))
               {
                  retry++;
                  await Task.Delay(TimeSpan.FromSeconds(2));
               }
            }
            catch (TaskCanceledException) { }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
               // Sync failures are only logged; the summary still builds from whatever data is
               // stored locally.
               Log.Error("Athlete summary Data Sync Failed: " + ex.Message, ex);
            }

            var athlete = _athleteProfileManager.Current;
            if (athlete == null)
            {
               return;
            }

            //get recent session records
            var sessionRecords = await this._sessionManager.LoadAllMetaAsync(athlete);
            {
               // Only completed sessions count; the text counts them across every plan type, e.g.
               // 12 complete sessions gives "12 Sessions Recorded".
               sessionRecords = sessionRecords.Where(x => x.State == SessionState.Complete);
               this.RecordSessionsDetails = $"{sessionRecords.Count()} Sessions Recorded";

               // Newest first, so the Take calls below keep the most recent sessions of each type.
               var stepTestSessions = sessionRecords
                  .Where(x => x.PlanType == ProtocolPlanType.StepTest || x.PlanType == ProtocolPlanType.RestingTest)
                  .OrderByDescending(x => x.StartTime);

               // Take before OrderBy: of 10 step tests, the 8 newest are kept and then put back in
               // oldest-first order.
               var recentStepTestRecords = stepTestSessions
                  .Where(x => x.PlanType == ProtocolPlanType.StepTest)
                  .Take(SESSION_SUMMARY_LIMIT)
                  .OrderBy(x => x.StartTime);

               // RMR sessions get their own limit of 8, so one plan type
               // cannot crowd the other out of the summary.
               var recentRmsSessionRecords = stepTestSessions
                  .Where(x => x.PlanType == ProtocolPlanType.RestingTest)
                  .Take(SESSION_SUMMARY_LIMIT)
                  .OrderBy(x => x.StartTime);


               // Union removes a record that appears in both lists; the result is sorted so all
               // sessions run oldest first.
               var combinedSessionRecords = recentStepTestRecords.Union(recentRmsSessionRecords).OrderBy(x => x.StartTime);

               //try to load each session, not an efficient design, but prevents bad 
               // session files from interupting user experience.
               var sessionsForSummary = new List<Data.Session>();
               // Current is read again after the awaits above. Sessions load for whichever athlete
               // is current now, and if none is current, the plots receive an empty list.
               var currentAthlete = _athleteProfileManager.Current;
               if (currentAthlete != null)
               {
                  foreach (var sessionRecord in combinedSessionRecords)
                  {
                     // A session that throws while loading comes back null and is left out, so one
                     // bad file only removes that session.
                     var session = await this.LoadSessionAsync(currentAthlete, sessionRecord);
                     if (session != null)
                     {
                        sessionsForSummary.Add(session);
                     }
                  }
               }

               //fill summary
               this.Plots.Model = sessionsForSummary;
               // Runs the plot view model's load on the list just assigned, filling metrics and
               // charts.
               await this.Plots.LoadAsync();
            }
         }
         finally
         {
            // Released in finally so a failed or early-returning load does not block later loads
            // for the 30-second wait.
            this._sync.Release();
         }
      }

      /// <summary>
      /// Wraps the session manager load and turns any exception, cancellation included, into null
      /// for the caller to skip.
      /// </summary>
      private async Task<Data.Session> LoadSessionAsync(CYMENIA.Data.Athlete athlete, SessionRecord record)
      {
         try
         {
            return await this._sessionManager.LoadAsync(athlete, record);
         }
         catch (Exception)
         {
            return null;
         }
      }
   }

   /// <summary>
   /// Turns a list of sessions, passed oldest first by the page model, into summary metrics,
   /// ratings and plots. Commands open the sessions behind the latest step test and RMR results.
   /// </summary>
   public class SummaryPlotsViewModel : CYMENIA.UI.ViewModels.ViewModel<List<Data.Session>>
   {
      public SummaryPlotsViewModel() : base(default)
      {
         // Each metric starts with a display label, a units label and a number format; the
         // intensity label and units are replaced on load by those of the measured intensity type.
         VO2Max = new ReportMetricViewModel("VO2 max", "mL/kg/min", Common.Data.TypeExtensions.MeasurementTypeStringFormat.ValueFormat(MeasurementType.OxygenConsumptionByWeight));
         HRMax = new ReportMetricViewModel("HR max", "bpm", Common.Data.TypeExtensions.MeasurementTypeStringFormat.ValueFormat(MeasurementType.HeartRate));
         IntensityMax = new ReportMetricViewModel("Power max", Common.Data.TypeExtensions.MeasurementTypeStringFormat.ValueFormat(MeasurementType.CyclingPower), "#.##");
         RestingEnergyExpenditure = new ReportMetricViewModel("RMR", "kcal/day", "#.##");
         BodyMassIndex = new ReportMetricViewModel("Body Mass Index", "", "#.##");
         RestingHeartRate = new ReportMetricViewModel("Resting Heart Rate", "bpm", "#.##");

         ViewStepTestSessionCommand = new AsyncCommand(OnViewStepTest);
         ViewRMRSessionCommand = new AsyncCommand(OnViewRMR);

         // Starts every metric at zero and every rating text at "No Data" before any model is
         // assigned.
         this.Reset();
      }


      #region View Model Properties

      public bool IsEmpty
      {
         get
         {
            // True for null or an empty list; after Reset, Items is an empty list, so this reads
            // true until plots load.
            return this.Items == null || !this.Items.Any();
         }
      }

      public List<ViewModel<global::OxyPlot.PlotModel>> Items { get; private set; }
      public Int32 VO2MaxRating { get; private set; }
      public String VO2MaxRatingText { get; private set; }
      public String RestingHeartRateText { get; private set; }
      public DateTimeOffset? RecentStepTestTime { get; private set; }

      public ReportMetricViewModel VO2Max { get; }

      public ReportMetricViewModel HRMax { get; }

      public ReportMetricViewModel IntensityMax { get; }

      public DateTimeOffset? RecentRMRTime { get; private set; }

      public ReportMetricViewModel RestingEnergyExpenditure { get; }

      public ReportMetricViewModel BodyMassIndex { get; }

      public ReportMetricViewModel RestingHeartRate { get; }

      public bool IsStepTestValid { get; private set; }

      public bool IsRMRTestValid { get; private set; }

      #endregion

      #region Commands

      public IBaseCommand ViewStepTestSessionCommand { get; }

      public IBaseCommand ViewRMRSessionCommand { get; }

      #endregion

      #region Properties that are referenced by commands

      /// <summary>
      /// Kept only so the view commands can find the session behind the latest step test.
      /// </summary>
      private CYMENIA.Common.Analysis.Studies.StepTest.StepTestMetrics RecentStepTest { get; set; }

      private CYMENIA.Common.Analysis.Studies.Rmr.RmrMetrics RecentRMRTest { get; set; }

      #endregion

      /// <summary>
      /// A new session list immediately clears old results and notifies bindings, so values from a
      /// previous athlete do not linger until the next load.
      /// </summary>
      protected override void OnModelChanged(List<Data.Session> newModel, List<Data.Session> oldModel)
      {
         base.OnModelChanged(newModel, oldModel);
         this.Reset();
         this.Invalidate();
      }


      /// <summary>
      /// Builds an athlete summary report from all model sessions and reads the latest metrics and
      /// plots from it. The finally block raises every change notification even when building
      /// throws, though the exception still reaches the caller.
      /// </summary>
      protected override async Task OnLoadAsync()
      {
         try
         {
            this.Reset();

            var sessions = this.Model;
            // Only the first session is checked; a null or empty list leaves the reset values in
            // place.
            var session = sessions?.FirstOrDefault();
            if (session != null)
            {

               //create analysis package using report logic to construct analysis package
               var athlete = await session.FindAthleteForSessionAsync();
               var builder = new AthleteSummaryReportBuilder();
               builder.MeasurementUnitTable(SessionReportHelper.CreateUnitConversionTable());
               builder.MeasurementFactory(new Common.Reporting.Model.ReportingMeasurementFactory());
               builder.PlotFactory(DefaultServiceLocator.Get<IMeasurementPlotFactory>());
               builder.Sessions(sessions.Select(x => new ReportingSessionModel(x.OrganizationForSession, athlete, x.Meta, x.Data)).ToList<IMeasurementSession>());
               // The report gives the plot items, and the out analysis package gives the computed
               // metrics per study type.
               var report = builder.Create(null, out var analysisPackage);

               //read the metric for each test
               var stepTests = analysisPackage.FindByType<CYMENIA.Common.Analysis.Studies.StepTestSummary.StepTestSummaryMetrics>();
               if (stepTests != null && stepTests.Metrics.Any())
               {
                  // Takes the last entry of the metrics list; the sessions were handed in oldest
                  // first.
                  var last = stepTests.Metrics.Last();
                  this.RecentStepTest = last;
                  this.RecentStepTestTime = last.Session.StartTime;

                  var maximalMetrics = new CYMENIA.Common.Analysis.Studies.MaximalMetrics.MaximalMetricsDataSelector(last.Session, last);
                  VO2Max.Value = maximalMetrics.Values.Vo2.Value;
                  HRMax.Value = maximalMetrics.Values.Hr.Value;
                  // Intensity text follows the measured type rather than staying "Power max", and
                  // the value format follows the type as well.
                  IntensityMax.Label = maximalMetrics.Values.Intensity.Identifier.Type.ShortDisplayName() + " max";
                  IntensityMax.UnitsLabel = maximalMetrics.Values.Intensity.Units.GetShortLabel();
                  IntensityMax.ValueFormat = maximalMetrics.Values.Intensity.Identifier.Type.ValueFormat();
                  IntensityMax.Value = maximalMetrics.Values.Intensity.Value;

                  //build a range scale with access to the vo2 max scales
                  var scale = last.CreateVo2MaxScale(maximalMetrics.Values.Vo2.Value);

                  // Casting truncates the percentage, e.g. 87.9 becomes 87.
                  this.VO2MaxRating = (int)scale.Vo2MaxPercent;
                  this.VO2MaxRatingText = scale.CurrentRange.GetTitle();
                  this.IsStepTestValid = true;
               }

               var rmrTests = analysisPackage.FindByType<CYMENIA.Common.Analysis.Studies.RmrSummary.RmrSummaryMetrics>();
               if (rmrTests != null && rmrTests.Metrics.Any())
               {
                  var last = rmrTests.Metrics.Last();
                  this.RecentRMRTest = last;
                  this.RecentRMRTime = last.Session.StartTime;


                  RestingEnergyExpenditure.Value = last.Ree;
                  BodyMassIndex.Value = last.Bmi;

                  var formatter = new CYMENIA.Common.Analysis.Studies.Rmr.RmrMetricsFormatter(last);
                  // Resting heart rate is truncated to a whole number, e.g. 61.7 becomes 61, while
                  // the category text comes from the formatter.
                  this.RestingHeartRate.Value = (int)last.RestingHr;
                  this.RestingHeartRateText = formatter.RestingHrCategory;
                  this.IsRMRTestValid = true;
               }

               //get the plots
               var plots = new List<IPlot>();
               // Only report items that hold plots are kept; other report content is ignored here.
               foreach (var item in report.Items)
               {
                  if (item is PlotReportItem)
                  {
                     plots.Add((item as PlotReportItem).Content);
                  }
               }

               //load the plots
               var plotModel = new List<ViewModel<global::OxyPlot.PlotModel>>();
               foreach (var plot in plots)
               {
                  // Plots that are not OxyPlot based are skipped, because the view can only show
                  // OxyPlot models.
                  if (plot is IOxyPlot)
                  {
                     var model = (plot as IOxyPlot).Plot;

                     model.PlotAreaBorderThickness = new global::OxyPlot.OxyThickness(1);
                     model.PlotAreaBorderColor = global::OxyPlot.OxyColors.LightGray;
                     // NaN margins let OxyPlot size the plot margins automatically.
                     model.PlotMargins = new global::OxyPlot.OxyThickness(double.NaN);

                     GraphHelper.SetAxisColorForUI(model);

                     plotModel.Add(new PlotViewModel(plot, model));
                  }
               }

               // Items is replaced only when there is a first session; otherwise it stays the
               // empty list from Reset.
               this.Items = plotModel;
            }
         }
         finally
         {
            this.Invalidate();
         }
      }

      /// <summary>
      /// Returns all results to their no-data state without raising notifications; callers follow
      /// with Invalidate. The IntensityMax label, units and format are not restored, so they keep
      /// those of the last step test.
      /// </summary>
      private void Reset()
      {
         this.Items = new List<ViewModel<global::OxyPlot.PlotModel>>();

         RecentStepTest = null;
         RecentStepTestTime = null;
         IsStepTestValid = false;

         RecentRMRTest = null;
         RecentRMRTime = null;
         IsRMRTestValid = false;

         //reset results with numeric metrics
         VO2Max.Value = 0;
         HRMax.Value = 0;
         IntensityMax.Value = 0;
         BodyMassIndex.Value = 0;
         RestingEnergyExpenditure.Value = 0;

         VO2MaxRating = 0;
         VO2MaxRatingText = "No Data";

         this.RestingHeartRate.Value = 0;
         RestingHeartRateText = "No Data";
      }

      /// <summary>
      /// Raises a change for every result property, because Reset and load set backing values
      /// without notifying.
      /// </summary>
      private void Invalidate()
      {
         this.RaisePropertyChanged(nameof(this.IsStepTestValid));
         this.RaisePropertyChanged(nameof(this.IsRMRTestValid));
         this.RaisePropertyChanged(nameof(this.RecentStepTestTime));
         this.RaisePropertyChanged(nameof(this.RecentRMRTime));

         this.RaisePropertyChanged(nameof(this.VO2Max));
         this.RaisePropertyChanged(nameof(this.HRMax));
         this.RaisePropertyChanged(nameof(this.IntensityMax));
         this.RaisePropertyChanged(nameof(this.RestingEnergyExpenditure));
         this.RaisePropertyChanged(nameof(this.BodyMassIndex));
         this.RaisePropertyChanged(nameof(this.VO2MaxRating));
         this.RaisePropertyChanged(nameof(this.VO2MaxRatingText));
         this.RaisePropertyChanged(nameof(this.RestingHeartRate));
         this.RaisePropertyChanged(nameof(this.RestingHeartRateText));

         this.RaisePropertyChanged(nameof(this.IsEmpty));
         this.RaisePropertyChanged(nameof(this.Items));
      }

      /// <summary>
      /// Opens the review page for the session behind the latest step test. It does so only when
      /// that test exists and a model session with the same identification is found.
      /// </summary>
      public async Task OnViewStepTest()
      {
         if (this.RecentStepTest != null)
         {
            var session = RecentStepTest.Session;
            if (session != null)
            {
               var sessionModel = this.Model.FirstOrDefault(x => x.Identification == session.Identification);
               if (sessionModel != null)
               {
                  await NavigationUtil.PushAsync(this.Navigation, new ReviewSessionPage.ReviewSessionPage(sessionModel));
               }
            }
         }
      }

      /// <summary>
      /// Same lookup as the step test command, using the latest RMR result's session.
      /// </summary>
      public async Task OnViewRMR()
      {
         if (this.RecentRMRTest != null)
         {
            var session = RecentRMRTest.Session;
            if (session != null)
            {
               var sessionModel = this.Model.FirstOrDefault(x => x.Identification == session.Identification);
               if (sessionModel != null)
               {
                  await NavigationUtil.PushAsync(this.Navigation, new ReviewSessionPage.ReviewSessionPage(sessionModel));
               }
            }
         }
      }
   }

   /// <summary>
   /// Wraps an OxyPlot model for binding and keeps the source plot alongside it.
   /// </summary>
   public class PlotViewModel : CYMENIA.UI.ViewModels.ViewModel<global::OxyPlot.PlotModel>
   {
      public PlotViewModel(CYMENIA.Common.Plot.IPlot plot, global::OxyPlot.PlotModel plotModel) : base(plotModel)
      {
         this.Plot = plot;
      }

      private CYMENIA.Common.Plot.IPlot Plot { get; }
   }

   /// <summary>
   /// One-shot workflow to delete an athlete and their completed sessions. After Perform returns
   /// false, ErrorTitle and ErrorDetail describe why.
   /// </summary>
   public class DeleteAthleteUseCase
   {
      private readonly CYMENIA.Data.Athlete _sourceAthlete;

      private string _errorTitle;
      private string _errorDetails;

      public DeleteAthleteUseCase(CYMENIA.Data.Athlete source)
      {
         _sourceAthlete = source;
      }

      public string ErrorTitle => _errorTitle;

      public string ErrorDetail => _errorDetails;

      //perform single use CRDL workflow
      public async Task<bool> Perform(IProgressCallback progressCallback = default, CancellationToken? cancelToken = default)
      {
         //services
         var sessionManager = DefaultServiceLocator.Get<SessionManager>();
         var athleteManager = DefaultServiceLocator.Get<CYMENIA.Data.AthleteProfileManager>();

         bool success = false;
         try
         {
            // Refuses to run while a session is active, returning false with an error set.
            if (sessionManager.HasCurrentSession)
            {
               this.onError("Active Session", "Cannot complete operation while there is an active session");
               return false;
            }

            //notify
            this.onProgress(progressCallback, "Processing Athlete " + _sourceAthlete.Name, 0);

            //do a sync
            await this.PerformDataSyncAsync(progressCallback, cancelToken);

            List<SessionModel> sessionsToDelete = new List<SessionModel>();
            {
               var records = await sessionManager.LoadAllMetaAsync(_sourceAthlete);

               //any session for the athlete that has a sync error will prevent deletion
               //of the Athlete.     
               success = true;

               // Progress is count over total, e.g. with 4 records it reports 0.25, 0.5, 0.75 and
               // 1. With no records the loop never runs, and the athlete is deleted with success
               // true.
               int total = records.Count();
               int count = 0;
               int failedCount = 0;
               foreach(var record in records)
               {
                  count++;
                  this.onProgress(progressCallback, $"Processing Session {count} of {total}", (float)count / total);

                  //determine if the user has interupted this work flow.
                  if (cancelToken.IsCancelled())
                  {
                     // Cancellation is checked once per record, before that record is loaded;
                     // nothing has been deleted yet at this point.
                     success = false;
                     //interupted, break out of master loop
                     break;
                  }

                  // Only completed sessions are loaded and queued for deletion; records in other
                  // states neither block nor join the delete.
                  if(record.State == SessionState.Complete)
                  {
                     var session = await sessionManager.LoadAsync(_sourceAthlete, record);
                     if (session != null)
                     {
                        //find sessions recorded for the user and delete
                        sessionsToDelete.Add(session.Model);
                        await Task.Delay(5); //don't slam the processor, let other get a chance to process so the UI can be reflect progress change.

                     }
                     else
                     {
                        //could not load a session, this indicates that the external data was not removed properly.
                        //bad, we need rollback of the entire delete operation
                        success = false;
                        // The loop goes on after a failure, so failedCount covers every complete
                        // session that could not be loaded.
                        failedCount++;
                     }
                  }
               }

               //if we have made it this far, proceed with session/athlete deletion
               if (success)
               {
                  // Sessions are deleted one by one in record order, and the athlete is deleted
                  // last.
                  foreach (var sessionModel in sessionsToDelete)
                  {
                     await sessionManager.DeleteAsync(sessionModel);
                  }

                  //delete the athlete
                  await athleteManager.DeleteAsync(_sourceAthlete);
               }
               else if (cancelToken.IsCancelled())
               {
                  this.onError("Cancelled", $"The operation did not complete.");
               }
               else
               {
                  // Cancellation wins over load failures when both happened, so this message
                  // appears only for failed loads.
                  this.onError("Warning", $"{failedCount} or more sessions could not be processed.");
               }
            }
         }
         catch (TaskCanceledException)
         {
            // A TaskCanceledException from any awaited step is reported as a cancel; other
            // exceptions get the generic warning with their message.
            success = false;
            this.onError("Cancelled", $"The operation did not complete.");
         }
         catch (Exception ex)
         {
            Log.Error("Error during delete athlete.", ex);
            success = false;

            this.onError("Warning", $"Unexpected error occured. Please try again. {ex.Message}.");
         }

         // Stays false when the service throws, including during the delete loop, with the error
         // fields filled.
         return success;
      }

      /// <summary>
      /// Reports the sync stage at zero percent, then runs a full download and upload sync with the
      /// caller's token.
      /// </summary>
      private async Task<bool> PerformDataSyncAsync(IProgressCallback callback, CancellationToken? token)
      {
         this.onProgress(callback, "Syncing data, please wait...", 0);
         return await DefaultServiceLocator.Get<CYMENIA.Data.SessionManager>().PerformSyncAsync(cancelToken: token, download: true, upload: true);
      }

      /// <summary>
      /// A null callback is allowed; progress is then dropped.
      /// </summary>
      private void onProgress(IProgressCallback callback, string message, float percentage)
      {
         if(callback != null)
         {
            callback.OnUpdateProgress(message, percentage);
         }
      }

      /// <summary>
      /// Each call replaces the previous title and detail, so the last error recorded is the one
      /// shown.
      /// </summary>
      private void onError(string title, string detail)
      {
         _errorTitle = title;
         _errorDetails = detail;
      }
   }
}
