/*
 * Page model for adding marks to the running session. It loads the saved list of mark slots from
 * configuration and lets the user add, delete and fill in text or number marks. On save it logs
 * each modified mark at the chosen time, writes the slot list back and returns to the root page.
 * The mark time is in whole seconds between 0 and the session's elapsed time, and that upper limit
 * follows ElapsedTimeChanged. A session change or a finish-workout message runs the cancel
 * command, and leaving the page disposes the model, which removes those subscriptions.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.Data.SessionMarks;
using CYMENIA.Threading;
using CYMENIA.UI.Message;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
namespace CYMENIA.UI.Pages.RecordPage.Databoard.EditSessionMarks
{
    public class EditSessionMarkPageModel : PageViewModel<Session>
    {
        private int _maximumTimeSeconds;
        private TimeSpan _markTime;

        public EditSessionMarkPageModel(Session model) : base(model)
        {
            // Each command reports itself disabled once the model is disposed.
            ResetTimeCommand = new BaseCommand(OnResetTime, () => !IsDisposed);
            AddMarkCommand = new AsyncCommand(OnAddMarkAsync, (p) => !IsDisposed);
            SaveAndFinishCommand = new AsyncCommand(OnSaveAndCompleteAsync, (p) => !IsDisposed);
            CancelCommand = new AsyncCommand(OnCancelAsync, (p) => !IsDisposed);

            Items = new ObservableCollection<SessionMarkItemViewModel>();

            //For whatever changes it has, when the session is changed, we need to cancel our current work
            DefaultServiceLocator.Get<SessionManager>().SessionChanged += OnSessionChanged;

            // Removed again in OnDispose; a finish-workout message takes the same route as a
            // session change and ends in the cancel command.
            MessageHelper.Subscribe<FinishWorkoutEvent>(this, (s, m) =>
            {
                //This needs to fire when we click the stop button, the cancel button sets IsCancelled to true just to make sure we are marked as cancelled 
                //from further membership checks
                OnSessionChanged(null, null);
            });

            // Items are filled first, then Update(true) sets the limit and starts MarkTime at the
            // current elapsed second.
            LoadConfiguration();
            Update(true);
        }

        /// <summary>
        /// Whole seconds of MarkTime. An out-of-range value is ignored, but a change is still
        /// raised so a bound control snaps back: with MaximumTimeSeconds 120, setting 150 leaves
        /// MarkTime as it was.
        /// </summary>
        public int MarkTimeSeconds
        {
            get => (int)MarkTime.TotalSeconds;
            set
            {
                if (value != (int)(MarkTime.TotalSeconds))
                {
                    if (value <= MaximumTimeSeconds && value >= 0)
                        MarkTime = TimeSpan.FromSeconds(value);

                    RaisePropertyChanged();
                }
            }
        }
        public int MaximumTimeSeconds
        {
            get => _maximumTimeSeconds;
            set => SetProperty(ref _maximumTimeSeconds, value);
        }
        public TimeSpan MarkTime
        {
            get => _markTime;
            set
            {
                // MarkTimeSeconds and MarkTimeFormatted are derived from MarkTime, so they are
                // re-notified only when it really changes.
                if (SetProperty(ref _markTime, value))
                {
                    RaisePropertyChanged(nameof(MarkTimeSeconds));
                    RaisePropertyChanged(nameof(MarkTimeFormatted));
                }
            }
        }
        public System.Collections.Generic.IList<SessionMarkItemViewModel> Items { get; }


        public IBaseCommand ResetTimeCommand { get; }
        public IBaseCommand AddMarkCommand { get; }
        public IBaseCommand SaveAndFinishCommand { get; }
        public IBaseCommand CancelCommand { get; }
        public bool IsCancelled { get; private set; }


        /// <summary>
        /// Returns the number of entries logged, or 0 without saving or leaving the page when there
        /// is no current session.
        /// </summary>
        public async Task<int> OnSaveAndCompleteAsync()
        {
            bool showConfirmation = false;

            var sessionManager = VO2Application.Current.SessionManager;
            var session = sessionManager.CurrentSession;
            if (session == null)
                return 0;

            //Convert view models into Marks
            int count = 0;
            // Built from whole seconds, so any fraction in MarkTime is dropped before logging.
            TimeSpan time = TimeSpan.FromSeconds(MarkTimeSeconds);
            // A snapshot of Items is iterated, so the loop works on a fixed copy while it awaits.
            var marks = new System.Collections.Generic.List<SessionMarkItemViewModel>(Items);
            foreach (var markViewModel in marks)
            {
                double value = 0;
                string label = string.Empty;
                MeasurementRecordType markType = MeasurementRecordType.SessionMarkText;
                // Unmodified marks log nothing, so a slot loaded from configuration and left
                // untouched is skipped.
                if (markViewModel.IsModified)
                {
                    if (markViewModel is SessionMarkNumberViewModel numberMarkViewModel)
                    {
                        markType = MeasurementRecordType.SessionMarkNumeric;

                        // Lactate, RPE and SPO2 get their own record types and keep an empty
                        // label. Any other kind logs as numeric with its trimmed label, or
                        // "Default" when that is blank.
                        switch (numberMarkViewModel.MarkType)
                        {
                            case SessionMarkType.Lactate:
                                markType = MeasurementRecordType.SessionMarkLactate;
                                break;
                            case SessionMarkType.RPE:
                                markType = MeasurementRecordType.SessionMarkRPE;
                                break;
                            case SessionMarkType.SPO2:
                                markType = MeasurementRecordType.SessionMarkSPO2;
                                break;

                            default:
                                label = (numberMarkViewModel.Label ?? "").Trim();
                                if (string.IsNullOrWhiteSpace(label))
                                {
                                    label = "Default";
                                }
                                break;
                        }

                        // A number mark with no value is skipped even when modified, and it is not
                        // counted.
                        if (!numberMarkViewModel.Value.HasValue)
                            continue;

                        value = numberMarkViewModel.Value.Value;
                    }
                    else if (markViewModel is SessionMarkTextViewModel textMarkViewModel)
                    {
                        markType = MeasurementRecordType.SessionMarkText;

                        label = textMarkViewModel.Value;
                        // Text marks that are blank or only whitespace are skipped; others are
                        // logged trimmed.
                        if (string.IsNullOrWhiteSpace(label))
                            continue;

                        label = label.Trim();
                    }
                    else
                    {
                        continue;
                    }
                    await sessionManager.SampleLogAsync(session, time, markType, value, label);
                    count++;
                }
            }

            // The empty marker depends on the list being empty, not on count. If every item is
            // skipped as unmodified or blank, nothing is logged and 0 is returned.
            if (marks.Count == 0)
            {
                //Always log a empty marker if there are no marks
                await sessionManager.SampleLogAsync(session, time, MeasurementRecordType.SessionMarkText, 0, "");
                count++;
            }

            // The slot layout is saved from Items before the main-thread block below clears them.
            await SaveConfigurationAsync();
            // Clearing the bound Items and navigating are done on the main thread.
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                Items.Clear();
                if (count > 0 & showConfirmation)
                {
                    ThreadHelper.Forget(UIHelper.ShowProgressAsync("Saved", string.Format("{0} Marks Saved.", count), TimeSpan.FromSeconds(2), "OK"));
                }
                await Navigation.PopToRootAsync();
            });
            return count;
        }
        /// <summary>
        /// Rebuilds the configured slot list from Items. Number marks keep their kind and label,
        /// and text marks are stored as Text with no label; entered values are not stored.
        /// </summary>
        private async Task SaveConfigurationAsync()
        {
            var configuration = ConfigurationManager.Current;

            configuration.MarksConfiguration.Items.Clear();
            foreach (SessionMarkItemViewModel markVM in Items)
            {
                if (markVM is SessionMarkNumberViewModel numberViewModel)
                {
                    var markConfig = new SessionMarksItemConfiguration(numberViewModel.MarkType, numberViewModel.Label);
                    configuration.MarksConfiguration.Items.Add(markConfig);
                }
                else if (markVM is SessionMarkTextViewModel textViewModel)
                {
                    var markConfig = new SessionMarksItemConfiguration(SessionMarkType.Text, null);
                    configuration.MarksConfiguration.Items.Add(markConfig);
                }
            }
            await ConfigurationManager.SaveAsync();
        }
        /// <summary>
        /// Replaces Items with one view model per configured slot, so a saved layout comes back as
        /// empty, unmodified marks.
        /// </summary>
        private void LoadConfiguration()
        {
            Items.Clear();
            var configuration = CYMENIA.Data.ConfigurationManager.Current;
            foreach (var item in configuration.MarksConfiguration.Items)
            {
                Items.Add(CreateMarkViewModel(item.Type, item.Label));
            }
        }
        /// <summary>
        /// Asks for confirmation only if some mark is modified; if the user declines, the page and
        /// its marks stay as they are.
        /// </summary>
        private async Task OnCancelAsync()
        {
            if (IsDisposed)
                return;

            //See if we have any changes and confirm exiting if we do
            if (Items.Where((x) => x.IsModified).Any())
            {
                if (!await ConfirmCancel())
                    return;
            }

            //Clear out all of the current marks
            Items.Clear();

            await Navigation.PopToRootAsync();
        }
        /// <summary>
        /// Returns true and sets IsCancelled only when the returned button text equals "Yes".
        /// </summary>
        private async Task<bool> ConfirmCancel()
        {
            string okay = "Yes";

            if (await UIHelper.ShowAlertAsync("Cancel Session Marks", "Are you sure you want to cancel, the marks you have added will not be saved?",
                null, okay, "No") == okay)
            {
                IsCancelled = true;
                return true;
            }
            return false;
        }
        /// <summary>
        /// Any answer other than the two button labels, such as Cancel, adds nothing.
        /// </summary>
        private async Task OnAddMarkAsync()
        {
            //Let the user decide what type of mark to add
            var buttons = new System.Collections.Generic.List<string>();
            buttons.Add("Text Mark");
            buttons.Add("Number Mark");
            var action = await UIHelper.ShowActionSheetAsync(null, "Cancel", buttons.ToArray());
            switch (action)
            {
                case "Text Mark":
                    Items.Add(CreateMarkViewModel(SessionMarkType.Text));
                    break;
                case "Number Mark":
                    Items.Add(CreateMarkViewModel(SessionMarkType.Number));
                    break;
            }
        }
        public void DeleteMark(SessionMarkItemViewModel markModel)
        {
            Items.Remove(markModel);
        }
        private void OnResetTime()
        {
            Update(true);
        }
        /// <summary>
        /// With no session, the time and the limit both drop to 0. Otherwise the limit is the
        /// elapsed whole seconds but at least 1: 0.4 s elapsed gives a limit of 1 and, on reset, a
        /// MarkTime of 0. Elapsed-time ticks pass false, so only the limit grows and the user's
        /// chosen time is kept.
        /// </summary>
        private void Update(bool reset)
        {
            if (Model == null)
            {
                MarkTime = TimeSpan.Zero;
                MaximumTimeSeconds = 0;
                return;
            }
            MaximumTimeSeconds = Math.Max(1, (int)Model.ElapsedTime.TotalSeconds);
            if (reset)
            {
                MarkTime = TimeSpan.FromSeconds((int)Model.ElapsedTime.TotalSeconds);
            }
        }
        /// <summary>
        /// Moves the ElapsedTimeChanged handler from the old session to the new one, so setting
        /// Model to null in OnDispose also unhooks it.
        /// </summary>
        protected override void OnModelChanged(Session newModel, Session oldModel)
        {
            base.OnModelChanged(newModel, oldModel);
            if (oldModel != null)
            {
                oldModel.ElapsedTimeChanged -= OnElapsedTimeChanged;
            }
            if (newModel != null)
            {
                newModel.ElapsedTimeChanged += OnElapsedTimeChanged;
            }
        }
        private void OnElapsedTimeChanged(object sender, EventArgs e)
        {
            Update(false);
        }
        /// <summary>
        /// Leaving the page disposes the model, which disables the commands and drops the
        /// subscriptions.
        /// </summary>
        public override void PageDisappearing()
        {
            base.PageDisappearing();
            Dispose();
        }
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            DefaultServiceLocator.Get<SessionManager>().SessionChanged -= OnSessionChanged;
            MessageHelper.Unsubscribe<FinishWorkoutEvent>(this);
            Model = null;
        }
        /// <summary>
        /// Runs the cancel command on the main thread; if marks were modified, the user is still
        /// asked to confirm before leaving.
        /// </summary>
        private void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            //When the session changes out we need to cancel, and return to the main page
            if (IsDisposed)
                return;

            ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                CancelCommand.Execute(null);
                await Task.FromResult(true);
            }));
        }
        /// <summary>
        /// Text becomes a text mark, and the label is not used. Number and every other kind,
        /// including Lactate, RPE and SPO2 from configuration, become number marks whose picker
        /// starts on the matching kind.
        /// </summary>
        protected virtual SessionMarkItemViewModel CreateMarkViewModel(SessionMarkType type, string label = null)
        {
            //Create the correct object type for each of the views
            switch (type)
            {
                case SessionMarkType.Text:
                    return new SessionMarkTextViewModel(this);

                case SessionMarkType.Number: //User dropdown to select types
                default:
                    return new SessionMarkNumberViewModel(this, label, type);
            }
        }
    }
}
