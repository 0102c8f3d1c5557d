/*
 * Backs the page where a user adds marks to the current session. Each entry is a text or numeric
 * item; the entry layout is loaded from and saved to ConfigurationManager.Current, and the entry
 * values are logged as measurement records at one chosen mark time. The mark time stays between
 * zero and the session's elapsed whole seconds, and it jumps to the elapsed time only on reset.
 * Saving logs the edited entries, stores the layout if entries were added or deleted, clears the
 * list and returns to the root page. Cancelling discards the entries, asking first if any value
 * was edited. A session change or a workout finish triggers cancel, and leaving the page saves
 * without an empty mark and then disposes the model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.ObjectModel;

using CYMENIA.BaseTypes;
using CYMENIA.Core.Message;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using CYMENIA.Data;
using CYMENIA.Data.SessionMarks;
using CYMENIA.Data.DataBoards;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.TypeExtensions;
using CYMENIA.Common.Diagnostics;
using Humanizer;

namespace CYMENIA.UI.Pages.RecordPage.Databoard.EditSessionMarks
{
    public class EditSessionMarkPageModel : PageViewModel<Session>
    {

        /// <summary>
        /// Tracks only added or deleted entries, not edited values. It decides whether the layout
        /// is written back to the configuration.
        /// </summary>
        private bool _itemsModified;
        private int _maximumTimeSeconds;
        private TimeSpan _markTime;

        /// <summary>
        /// Checked in OnAddMarkAsync, which counts the entry about to be added.
        /// </summary>
        private const int MAX_MARKS = 100;

        public EditSessionMarkPageModel(Session model) 
            : base(model)
        {
            // Every command is disabled once the model is disposed.
            ResetTimeCommand = new BaseCommand(OnResetTime, () => IsDisposed == false);
            AddMarkCommand = new AsyncCommand(OnAddMarkAsync, (p) => IsDisposed == false);
            SaveAndFinishCommand = new AsyncCommand(async() => await OnSaveAndCompleteAsync(true), (p) => IsDisposed == false);
            CancelCommand = new AsyncCommand(OnCancelAsync, (p) => IsDisposed == false);

            Items = new ObservableCollection<SessionMarkItemViewModel>();

            // Both subscriptions route to OnSessionChanged and are removed in OnDispose.
            DefaultServiceLocator.Get<SessionManager>().SessionChanged += OnSessionChanged;

            MessageHelper.Subscribe<FinishWorkoutEvent>(this, (s, m) => OnSessionChanged(null, null));

            // The entries are rebuilt from the saved layout, and then Update sets the maximum and
            // starts the mark time at the elapsed whole seconds.
            LoadConfiguration();

            Update(true);
        }

        public int MarkTimeSeconds
        {
            get
            {
                // Truncates, so 75.9 seconds reads as 75.
                return (int)MarkTime.TotalSeconds;
            }
            set
            {
                if (value != (int)MarkTime.TotalSeconds)
                {
                    // Out-of-range values are dropped. For example, with a maximum of 120, a value
                    // of 150 leaves MarkTime unchanged, but the notification still fires so a
                    // bound control reads back the old value.
                    if (value <= MaximumTimeSeconds && value >= 0)
                        MarkTime = TimeSpan.FromSeconds(value);

                    RaisePropertyChanged();
                }
            }
        }

        public int MaximumTimeSeconds
        {
            get
            {
                return _maximumTimeSeconds;
            }
            set
            {
                SetProperty(ref _maximumTimeSeconds, value);
            }
        }

        public TimeSpan MarkTime
        {
            get
            {
                return _markTime;
            }
            set
            {
                if (SetProperty(ref _markTime, value))
                {
                    RaisePropertyChanged(nameof(MarkTimeSeconds));
                    // A change also notifies MarkTimeSeconds and MarkTimeFormatted, so views bound
                    // to either refresh.
                    RaisePropertyChanged("MarkTimeFormatted");
                }
            }
        }

        public IList<SessionMarkItemViewModel> Items { get; }

        public IBaseCommand ResetTimeCommand { get; }

        public IBaseCommand AddMarkCommand { get; }

        public IBaseCommand SaveAndFinishCommand { get; }

        public IBaseCommand CancelCommand { get; }

        /// <summary>
        /// Set only when the user confirms the cancel prompt.
        /// </summary>
        public bool IsCancelled { get; private set; }

        /// <summary>
        /// Returns the number of records logged, or 0 when no session is current. On an exception
        /// it logs the error and returns the count reached so far.
        /// </summary>
        public async Task<int> OnSaveAndCompleteAsync(bool addEmptyMark = true)
        {
            int count = 0;
            bool showConfirmation = false;
            // Records go to the SessionManager's current session, not to this page's Model.
            SessionManager sessionManager = CYMENIA.Util.DefaultServiceLocator.Get<SessionManager>();
            Session session = sessionManager.CurrentSession;
            try
            {

                if (session == null)
                    return 0;

                // Log new marks
                var time = TimeSpan.FromSeconds(this.MarkTimeSeconds);
                // The copy is taken before the first await, so the loop sees the entries as they
                // were when saving began, even if Items changes later.
                var marks = new List<SessionMarkItemViewModel>(Items);
                foreach (var mark in marks)
                {
                    double value = 0.0;
                    // Entries the user never edited, including untouched ones loaded from the
                    // layout, are not logged.
                    if (mark.IsModified == true)
                    {
                        string label = string.Empty;
                        MeasurementRecordType type = MeasurementRecordType.SessionMark;

                        if (mark is SessionMarkNumberViewModel numberMark)
                        {
                            type = MeasurementRecordType.SessionMarkNumber;
                            // The three preset types get their own record type and keep an empty
                            // label. Anything else is a plain numeric mark whose trimmed label
                            // falls back to Default; for example, Other with a blank label and
                            // value 3.5 logs SessionMarkNumber 3.5 labelled Default.
                            switch (numberMark.MarkType)
                            {
                                case SessionMarkType.Lactate:
                                    type = MeasurementRecordType.SessionMarkLactate;
                                    break;
                                case SessionMarkType.RPE:
                                    type = MeasurementRecordType.SessionMarkRPE;
                                    break;
                                case SessionMarkType.SPO2:
                                    type = MeasurementRecordType.SessionMarkSPO2;
                                    break;
                                default:
                                    label = (numberMark.Label ?? "").Trim();
                                    if (String.IsNullOrWhiteSpace(label))
                                        label = "Default";
                                    break;
                            }

                            // An edited numeric entry with no value is skipped and not counted.
                            if (numberMark.Value == null)
                                continue;
                            value = numberMark.Value.GetValueOrDefault();

                        }
                        else if (mark is SessionMarkTextViewModel textMark)
                        {
                            type = MeasurementRecordType.SessionMark;
                            // Text marks carry their text as the label with a value of 0.0, and
                            // blank text is skipped.
                            label = textMark.Value;

                            if (string.IsNullOrWhiteSpace(label))
                                continue;

                            label = label.Trim();
                        }
                        else
                        {
                            continue;
                        }

                        await sessionManager.SampleLogAsync(session, time, type, value, label);
                        count++;
                    }
                }

                // With addEmptyMark true, a save with nothing to log still records one bare
                // SessionMark at the mark time.
                if ((count == 0) && (addEmptyMark == true))
                {
                    await sessionManager.SampleLogAsync(session, time, MeasurementRecordType.SessionMark, 0.0, "");
                    count++;
                }

                // Save new user defined mark items
                if (_itemsModified == true)
                {
                    await this.SaveConfigurationAsync();
                    _itemsModified = false;
                }

                await ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    // Once the model is disposed, for example after PageDisappearing, the entries
                    // stay and no navigation happens.
                    if (IsDisposed == true)
                        return;

                    // Clear marks.
                    Items.Clear();

                    // Display confirmation of saved marks.
                    if ((count > 0) && (showConfirmation == true))
                        ThreadHelper.Forget( UIHelper.ShowProgressAsync("Saved", $"{count} Marks Saved.", TimeSpan.FromSeconds(2)) );

                     // Navigate back to the main data board page.
                    await Controls.NavigationUtil.PopToRootAsync(this.Navigation);

                },false);
            }
            catch (Exception ex)
            {
                CYMENIA.Common.Diagnostics.Log.Error("Error saving marks", ex);
            }

            return count;
        }

        #region Configuration

        /// <summary>
        /// Replaces the saved layout with the current entries in order. Numeric entries keep their
        /// type and label, text entries store only the Text type, and values are not stored.
        /// Expects ConfigurationManager.Current to be loaded.
        /// </summary>
        private async Task SaveConfigurationAsync()
        {
            var configuration = ConfigurationManager.Current;
            configuration.MarksConfiguration.Items.Clear();
            foreach (var markItem in Items)
            {
                if (markItem is SessionMarkNumberViewModel numeric)
                {
                    var itemConfig = new SessionMarksItemConfiguration(numeric.MarkType, numeric.Label);
                    configuration.MarksConfiguration.Items.Add(itemConfig);
                }
                else if (markItem is SessionMarkTextViewModel text)
                {
                    var itemConfig = new SessionMarksItemConfiguration(SessionMarkType.Text, null);
                    configuration.MarksConfiguration.Items.Add(itemConfig);
                }
            }
            await ConfigurationManager.SaveAsync();
        }

        /// <summary>
        /// The fresh list matches the configuration, so the layout flag is cleared.
        /// </summary>
        private void LoadConfiguration()
        {
            if (IsDisposed == true)
                return;
            Items.Clear();
            _itemsModified = false;
            foreach (var markConfig in ConfigurationManager.Current.MarksConfiguration.Items)
            {
                Items.Add(CreateMarkViewModel(markConfig.Type, markConfig.Label));
            }
           
        }

        #endregion
        

        /// <summary>
        /// Discards all entries and returns to the root page. The prompt appears only when some
        /// entry has an edited value, and declining it leaves the page as it is.
        /// </summary>
        private async Task OnCancelAsync()
        {
            if (IsDisposed == true)
                return;

            // If there are any modified fields, confirm cancel.
            if (Items.Where(x => x.IsModified).Any())
            {
                bool confirmed = await this.ConfirmCancel();
                if (confirmed == false)
                    return;
            }

            Items.Clear();
            await Controls.NavigationUtil.PopToRootAsync(this.Navigation);
        }

        private async Task<bool> ConfirmCancel()
        {
            if (IsDisposed == true)
                return false;

            string yesOption = "Yes";
            // Only the Yes option confirms; any other answer returns false.
            string option = await UIHelper.ShowAlertAsync("Cancel Session Marks", "Are you sure you want to cancel, the marks you have added will not be saved?", null, yesOption, "No");
            if (option == yesOption)
            {
                this.IsCancelled = true;
                return true;
            }
            return false;
        }

        private async Task OnAddMarkAsync()
        {
            // The entry about to be added is counted, so with 98 entries adding gives 99, while
            // with 99 entries adding is refused.
            if (Items.Count+1 >= MAX_MARKS)
            {
                await UIHelper.ShowAlertAsync("Too many fields", $"Maximum number fields is {MAX_MARKS}", "OK",null,null,false);
                return;
            }

            // Present a list of user defined mark entries.
            var options = new List<string>();
            options.Add("Text Value");
            options.Add("Number - RPE\\SPO2\\Lactate\\Other");

            // The result is matched against the option strings, so Cancel or any other result adds
            // nothing.
            string action = await UIHelper.ShowActionSheetAsync(null,"Cancel", options.ToArray());

            if (action == options[0])
            {
                Items.Add(CreateMarkViewModel(SessionMarkType.Text));
                _itemsModified = true;
            }
            else if (action == options[1])
            {
                // A Number entry starts with the Other item type and an editable label.
                Items.Add(CreateMarkViewModel(SessionMarkType.Number));
                _itemsModified = true;
            }
        }

        /// <summary>
        /// Removing an entry changes the layout, so the layout is saved on the next save.
        /// </summary>
        public void DeleteMark(SessionMarkItemViewModel markModel)
        {
            Items.Remove(markModel);
            _itemsModified = true;
        }

        private void OnResetTime()
        {
            Update(true);
        }

        /// <summary>
        /// Without reset, only the maximum follows the session: elapsed 0.4 seconds gives a maximum
        /// of 1, and 75.9 gives 75. Without a session the time is zero and the maximum is 1.
        /// </summary>
        private void Update(bool reset)
        {
            if (this.Model == null)
            {
                MarkTime = TimeSpan.Zero;
                MaximumTimeSeconds = 1;
            }
            else
            {
                MaximumTimeSeconds = Math.Max(1, (int)Model.ElapsedTime.TotalSeconds);
                if (reset)
                    MarkTime = TimeSpan.FromSeconds((int)Model.ElapsedTime.TotalSeconds);
            }
        }

        /// <summary>
        /// Keeps ElapsedTimeChanged attached only to the current session, so updates stop when the
        /// model is replaced or cleared.
        /// </summary>
        protected override void OnModelChanged(Session newModel, Session oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            if (oldModel != null)
                oldModel.ElapsedTimeChanged -= OnElapsedTimeChanged;
            if (newModel != null)
                newModel.ElapsedTimeChanged += OnElapsedTimeChanged;
        }

        private void OnElapsedTimeChanged(object sender, EventArgs e)
        {
            Update(false);
        }

        /// <summary>
        /// Logs edited entries without an empty mark and saves a changed layout, then disposes at
        /// once. The save's main-thread step checks IsDisposed, so after disposal it skips clearing
        /// and navigating.
        /// </summary>
        public override void PageDisappearing()
        {
            base.PageDisappearing();
            ThreadHelper.Forget( OnSaveAndCompleteAsync(false));
            this.Dispose();
        }

        /// <summary>
        /// Removes the subscriptions added in the constructor and clears Model.
        /// </summary>
        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            DefaultServiceLocator.Get<SessionManager>().SessionChanged -= OnSessionChanged;
            MessageHelper.Unsubscribe<FinishWorkoutEvent>(this);
            this.Model = null;
        }

        /// <summary>
        /// Runs the cancel command on the main thread, so if values were edited the user is asked
        /// before the entries are discarded.
        /// </summary>
        private void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            if (IsDisposed == true)
                return;

            ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                CancelCommand.Execute(null);
                await NoOp.Task();
            },true));
        }

        /// <summary>
        /// Text gives a text entry, and every other type, including the presets, gives a numeric
        /// entry preset to that type.
        /// </summary>
        protected virtual SessionMarkItemViewModel CreateMarkViewModel(SessionMarkType type, string label = null)
        {
            if (type == SessionMarkType.Text)
                return new SessionMarkTextViewModel(this);
            else
                return new SessionMarkNumberViewModel(this, label, type);
        }

    }

    /// <summary>
    /// Base of an entry row. It keeps a back reference so its delete command removes the row
    /// through DeleteMark, and subclasses set IsModified when a value changes.
    /// </summary>
    public class SessionMarkItemViewModel : BaseObservableObject
    {
        protected EditSessionMarkPageModel _parent;
        public SessionMarkItemViewModel(EditSessionMarkPageModel parent)
        {
            _parent = parent;
            DeleteCommand = new BaseCommand(OnDelete);
            IsModified = false;
        }

        public IBaseCommand DeleteCommand { get; }

        public bool IsModified { get; protected set; }

        private void OnDelete()
        {
            this._parent.DeleteMark(this);
        }
    }

    public class SessionMarkTextViewModel : SessionMarkItemViewModel
    {
        private string _value;
        public SessionMarkTextViewModel(EditSessionMarkPageModel parent) 
            : base(parent)
        {
            IsModified = false;
        }

        public string Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (SetProperty(ref _value, value))
                {
                    // Set only on an actual change, so binding the same text again keeps an
                    // unedited entry out of the save.
                    IsModified = true;
                }
            }
        }

        /// <summary>
        /// Exposed for the entry control, while Value itself accepts any length.
        /// </summary>
        public int ValueMaxLength => 128;
    }

    public class SessionMarkNumberViewModel : SessionMarkItemViewModel
    {
        private const string LACTATE_TYPE = "Lactate";
        private const string RPE_TYPE = "RPE";
        private const string SPO2_TYPE = "SPO2";
        private const string OTHER_TYPE = "Other";

        private string _label;
        private double? _value;

        private string _selectedItemType;

        /// <summary>
        /// The item type is set before the label, and IsModified is reset last, because both
        /// setters mark the entry as modified.
        /// </summary>
        public SessionMarkNumberViewModel(EditSessionMarkPageModel parent, string label, SessionMarkType markType) 
            : base(parent)
        {
            ItemTypes = new string[] 
            { 
                LACTATE_TYPE,
                RPE_TYPE,
                SPO2_TYPE,
                OTHER_TYPE
            };

            SelectedItemType = MarkTypeToItemValue( markType);
            Label = label;
            IsModified = false;
        }

        public string Label
        {
            get
            {
                return _label;
            }
            set
            {
                if (SetProperty(ref _label, value))
                {
                    IsModified = true;
                }
            }
        }

        public int LabelMaxLength => 128;

        public double? Value
        {
            get
            {
                return _value;
            }
            set
            {
                if (SetProperty(ref _value, value))
                {
                    IsModified = true;
                }
            }
        }


        /// <summary>
        /// The label is editable only for Other or when nothing is selected, and the preset types
        /// save with an empty label.
        /// </summary>
        public bool IsLabelEditable => string.IsNullOrEmpty(this.SelectedItemType) || (this.SelectedItemType == OTHER_TYPE);

        public IEnumerable<string> ItemTypes { get; }

        public string SelectedItemType
        {
            get
            {
                return _selectedItemType;
            }
            // The dependent properties are announced even when the same value is set again, so
            // bound limits and the label state refresh in any case.
            set
            {
                if (SetProperty(ref _selectedItemType, value))
                {
                    IsModified = true;
                }
                // Notify the label cell to update its enabled state to match the label entry
                RaisePropertyChanged(nameof(IsLabelEditable));
                RaisePropertyChanged(nameof(NumericMaximum));
                RaisePropertyChanged(nameof(NumericMinimum));
                RaisePropertyChanged(nameof(NumericDecimals));
            }
        }

        public SessionMarkType MarkType => ItemValueToMarkType(SelectedItemType);

        /// <summary>
        /// The decimal places come from the record type that the mark type maps to.
        /// </summary>
        public int NumericDecimals => ItemValueToMarkType(SelectedItemType).RecordType().Decimals();

        /// <summary>
        /// Bounds offered to the numeric entry are 0 to 30 for Lactate, 0 to 20 for RPE, 0 to 100
        /// for SPO2, and -10000 to 10000 otherwise; Value is not clamped here.
        /// </summary>
        public float NumericMinimum
        {
            get
            {
                switch(ItemValueToMarkType(SelectedItemType))
                {
                    case SessionMarkType.Lactate:
                        return 0.0f;
                    case SessionMarkType.RPE:
                        return 0.0f;
                    case SessionMarkType.SPO2:
                        return 0.0f;
                }
                return -10000.0f;
            }
        }
        public float NumericMaximum
        {
            get
            {
                switch (ItemValueToMarkType(SelectedItemType))
                {
                    case SessionMarkType.Lactate:
                        return 30.0f;
                    case SessionMarkType.RPE:
                        return 20.0f;
                    case SessionMarkType.SPO2:
                        return 100.0f;
                }
                return 10000.0f;
            }
        }
        /// <summary>
        /// Null, Other or any unknown text maps to Number, so Number round-trips as Number, then
        /// Other, then Number again.
        /// </summary>
        private SessionMarkType ItemValueToMarkType(string value)
        {
            switch (value ?? "")
            {
                case LACTATE_TYPE:
                    return SessionMarkType.Lactate;
                case RPE_TYPE:
                    return SessionMarkType.RPE;
                case SPO2_TYPE:
                    return SessionMarkType.SPO2;
                default:
                    return SessionMarkType.Number;
            }
        }
        /// <summary>
        /// Number, Text and any other type become Other.
        /// </summary>
        private string MarkTypeToItemValue(SessionMarkType value)
        {
            switch (value)
            {
                case SessionMarkType.Lactate:
                    return LACTATE_TYPE;
                case SessionMarkType.RPE:
                    return RPE_TYPE;
                case SessionMarkType.SPO2:
                    return SPO2_TYPE;
                default:
                    return OTHER_TYPE;
            }
        }
    }
}
