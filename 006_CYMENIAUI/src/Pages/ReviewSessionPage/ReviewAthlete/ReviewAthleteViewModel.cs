/*
 * Backs a modal page that lists a session's athlete details and its height and weight as review
 * cells, and lets a caller await the page closing. When the model changes, OnModelChanged moves
 * the weight-change handler from the old session to the new one and UpdateModel rebuilds the cell
 * list on the main thread. A weight change asks the user whether to recalculate weight-based
 * measurements and, on "Yes", recalculates and saves the session.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Threading.Tasks;
using CYMENIA.Common.Data.Units;
using CYMENIA.Data;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.ReviewSessionPage.ReviewItems;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewAthlete
{
    public class ReviewAthleteViewModel : PageViewModel<Session>
    {
        TaskCompletionSource<bool> _tcs;
        List<ViewModel> _athleteItems = new List<ViewModel>();

        public ReviewAthleteViewModel(Session model) : base(model)
        {
            _tcs = new TaskCompletionSource<bool>();
            OkCommand = new AsyncCommand(OnOkAsync);
            ItemTemplateSelector = new ReviewSessionPageModel.ReviewSessionDataTemplateSelector();
        }

        public Xamarin.Forms.DataTemplateSelector ItemTemplateSelector { get; private set; }

        /// <summary>
        /// UpdateModel swaps in a new list object instead of clearing this one, then raises
        /// ListViewItems so bindings read the new reference.
        /// </summary>
        public IList ListViewItems => _athleteItems;

        public IBaseCommand OkCommand { get; private set; }

        public Task Completed => _tcs.Task;

        private async Task OnOkAsync()
        {
            await NavigationUtil.PopModalAsync(Navigation);
            // The page is popped before Completed finishes, and TrySetResult does not throw if the
            // command runs again.
            _tcs.TrySetResult(true);
        }

        private void CreateAthleteItems(Session model)
        {
            var athlete = model.AthleteForSession;
            if (athlete != null)
            {
                _athleteItems.Add(new ReviewSessionMetaCellViewModel(model, "Values from Athlete Profile", ""));
                _athleteItems.Add(new ReviewSessionMetaCellViewModel(model, "   Name", athlete.Name ?? ""));
                // For an Age of 34 the cell shows "34 yrs"; a null name shows as an empty string.
                _athleteItems.Add(new ReviewSessionMetaCellViewModel(model, "   Age", string.Format("{0} yrs", athlete.Age)));
                _athleteItems.Add(new ReviewSessionMetaCellViewModel(model, "   Sex", $"{athlete.Sex}"));
            }

            // The session's height and weight are the athlete's, so a session without an athlete
            // has none to show.
            if (athlete == null)
                return;

            _athleteItems.Add(new ReviewSessionMetaCellViewModel(model, "Values for this Session", ""));
            // Unit labels come from the athlete's units, and both cells get the same 1.0 and 500.0
            // pair.
            _athleteItems.Add(new ReviewSessionMetaHeightViewModel(model, "   Height " + HeightUnitHelper.ToShortString(model.AthleteForSession.HeightUnit), 1.0f, 500.0f));
            _athleteItems.Add(new ReviewSessionMetaWeightViewModel(model, "   Weight " + WeightUnitHelper.ToShortString(model.AthleteForSession.WeightUnit, model.AthleteForSession.Weight), 1.0f, 500.0f));
        }

        #region ViewModelBase overrides

        void UpdateModel(Session model)
        {
            if (model == null)
            {
                return;
            }

            if (!CYMENIA.Threading.ThreadHelper.IsOnMainThread)
            {
                // Off the main thread the whole update is queued onto it and this call returns at
                // once, so the list and Title change only there.
                CYMENIA.Threading.ThreadHelper.RunOnMainThread(() => { UpdateModel(model); });
                return;
            }

            _athleteItems = new List<ViewModel>();

            // Removing before adding leaves one subscription even when the same session is updated
            // twice.
            model.AthleteWeightChanged -= OnAthleteWeightChanged;
            model.AthleteWeightChanged += OnAthleteWeightChanged;

            Title = model.Meta.Name;

            CreateAthleteItems(model);

            RaisePropertyChanged("ListViewItems");
        }

        protected override void OnModelChanged(Session newModel, Session oldModel)
        {
            if (oldModel != null)
            {
                oldModel.AthleteWeightChanged -= OnAthleteWeightChanged;
                // Clears the old cells so none linger if the new model is null.
                _athleteItems = new List<ViewModel>();
            }

            base.OnModelChanged(newModel, oldModel);
            if (newModel != null)
            {
                UpdateModel(newModel);
            }
        }

        private void OnAthleteWeightChanged(object sender, EventArgs args)
        {
            UIHelper.ShowAlertAsync("Athlete Weight Changed", "Would you like to recalculate session data related to weight?", "Yes", null, "No")
                .ContinueWith(task  =>
                {
                    // The result is the chosen button's text, hence the comparison with the "Yes"
                    // passed above.
                    if (task.Result == "Yes")
                    {
                        var sessionManager = DefaultServiceLocator.Get<SessionManager>();
                        Model.ReCalculateMeasurementsByAthleteWeight();
                        try
                        {
                            // If starting the save throws, the error is logged, the user is
                            // alerted and the current session is reloaded.
                            CYMENIA.Threading.ThreadHelper.Forget(sessionManager.SaveAsync(Model));
                        }
                        catch (Exception e)
                        {
                            Common.Diagnostics.Log.Error($"faield to save session after weight change: {e.Message}", e);
                            CYMENIA.Threading.ThreadHelper.Forget(UIHelper.ShowAlertAsync("Save Error", "The changes to the session could not be save. Please try again.", "OK"));
                            CYMENIA.Threading.ThreadHelper.Forget(sessionManager.ReloadCurrentAsync());
                        }
                    }
                });
        }
        #endregion
    }
}
