/*
 * Runs a modal page for reviewing and editing the maximal metrics of a step test session. The
 * constructor derives the values from the session and the step test metrics, keeping a working
 * clone for editing and a separate clone of the originally calculated values for reset. OK and
 * Reset always save and Back saves on request, all through SaveAsync, which stores edited values
 * on the session or clears them. Completed resolves when the page closes: true after OK, false
 * after Back.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Common.Analysis.Studies.MaximalMetrics;
using CYMENIA.Common.Data.MaximalMetrics;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewMaximalMetrics
{
    public class ReviewMaximalMetricsViewModel : PageViewModel<Data.Session>
    {
        private readonly TaskCompletionSource<bool> _tcs;

        private readonly MaximalMetricsContainer _original;

        private StepTestMetricsReviewItemViewModel _metricsViewModel;

        public ReviewMaximalMetricsViewModel(Data.Session model, StepTestMetricsReviewItemViewModel metricsViewModel) : base(model)
        {
            _tcs = new TaskCompletionSource<bool>();

            _metricsViewModel = metricsViewModel;

            OkCommand = new AsyncCommand(OnOkAsync);
            ResetCommand = new AsyncCommand(OnResetAsync);
            BackCommand = new AsyncCommand(OnBackAsync);

            var values = new MaximalMetricsDataSelector(new CYMENIA.Data.Model.ReportingSessionModel(model.OrganizationForSession, model.AthleteForSession, model.Meta, model.Data), metricsViewModel.StepTestMetrics);
            var data = values.Values.Clone();
            // The reset values are held as their own clone and cloned again on each reset.
            _original = values.OriginalCalculatedValues.Clone();

            MaximalMetrics = new MaximalMetricsViewModel(_metricsViewModel, data);
        }

        public MaximalMetricsViewModel MaximalMetrics { get; }

        public IBaseCommand OkCommand { get; }

        public IBaseCommand ResetCommand { get; }

        public IBaseCommand BackCommand { get; }

        /// <summary>
        /// Callers can await Completed to learn how the modal closed; TrySetResult ignores a second
        /// completion instead of throwing.
        /// </summary>
        public Task Completed => _tcs.Task;

        private async Task OnBackAsync()
        {
            // The prompt appears only for edited values that differ from what the session stores,
            // or when it stores none; any answer but "Yes" closes without saving.
            if (Model != null && MaximalMetrics.Model.IsEdited)
            {
                if (Model.Meta.Maximal == null || !MaximalMetricsContainerHelper.Equals(MaximalMetrics.Model, Model.Meta.Maximal))
                {
                    var result = await UIHelper.ShowAlertAsync("Save Changes", "Do you want to save your changes?", "Yes", null, "No");
                    if (result.Equals("Yes"))
                    {
                        await SaveAsync();
                    }
                }
            }

            await NavigationUtil.PopModalAsync(Navigation);
            _tcs.TrySetResult(false);
        }

        private async Task OnOkAsync()
        {
            await SaveAsync();
            // SaveAsync handles its own failures, so the page closes and Completed reports true
            // even when saving failed.
            await NavigationUtil.PopModalAsync(Navigation);
            _tcs.TrySetResult(true);
        }

        private async Task OnResetAsync()
        {
            var result = await UIHelper.ShowAlertAsync("Reset", "Do you want to reset to the original calculated values? All changes you have made will be lost.", "Yes", null, "No");
            if (result.Equals("Yes"))
            {
                // A fresh clone is assigned each time, leaving _original available for later
                // resets; the reset is then saved at once.
                MaximalMetrics.Model = _original.Clone();
                await UIHelper.ShowAlertAsync("Reset", "Values have been reset.", "OK");
                await SaveAsync();
            }
        }

        private async Task SaveAsync()
        {
            var sessionManager = DefaultServiceLocator.Get<SessionManager>();
            try
            {
                // Values not marked edited clear the stored maximal metrics, so the session then
                // stores none.
                if (MaximalMetrics.Model.IsEdited)
                {
                    Model.SetMaximal(MaximalMetrics.Model);
                }
                else
                {
                    Model.SetMaximal(null);
                }

                await sessionManager.SaveAsync(Model, false);
            }
            catch (Exception ex)
            {
                Log.Error("ReviewTrainingZonesViewModel.SaveAsync", ex);
                await UIHelper.ShowAlertAsync("Save Error", $"The changes to the session could not be save. Please try again.", "OK");

                // After a failed save the session manager reloads its current session.
                await sessionManager.ReloadCurrentAsync();
            }
        }
    }
}
