/*
 * Binds an athlete's profile (name, notes, birth date, sex, height, weight and their units) to an
 * editing page and writes changes back through AthleteProfileManager. The model listens to the
 * session, athlete and organization managers. Athlete changes, organization changes and page
 * appearance all run RefreshUserModel, which clears the fields, sends the user to the athlete
 * list, or copies the current athlete into the properties through PopulateFields. Unit, sex, date,
 * height and weight setters start a background SaveProfile(false) on each change, while name and
 * notes only mark the model Modified until the save command runs. The isLoadingData flag is true
 * from construction until PopulateFields has filled the fields, and it keeps those saves from
 * firing while stored data is loaded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.AthleteProfilePage
{
    /// <summary>
    /// Athlete profile page model.
    /// </summary>
    public class AthleteProfilePageModel : PageViewModel<object>
    {
        private bool _modified;
        /// <summary>
        /// True from construction until PopulateFields has run through once, and again during each
        /// later PopulateFields. SaveProfile returns at once while it is set, so setters fired by
        /// loading do not write the loaded values back.
        /// </summary>
        private bool isLoadingData;
        private string _organizationName;
        private string _userName;
        private string _heightUnitSelected;
        private string _weightUnitSelected;
        private string _sexUnitSelected;
        private DateTime _birthDate;
        private float? _weightInput;
        private float? _heightInput;
        private string _notes;

        /// <summary>
        /// Initializes a new instance of the <see cref="AthleteProfilePageModel"/> class.
        /// </summary>
        public AthleteProfilePageModel()
            : base(null)
        {
            // Starts in the loading state, so no automatic save can happen before any athlete data
            // has been shown.
            isLoadingData = true;
            Title = "Athlete Profile";
            // The save button passes true, so a success notice is shown; the automatic saves from
            // setters pass false.
            SaveProfileCommand = new BaseCommand(async () => await SaveProfile(true));
            ChangeProfileCommand = new BaseCommand(async () => await OnChangeProfileCommand());
            ActionsCommand = new BaseCommand(ShowActionsMenu);
            // These three subscriptions keep the page model in step with the managers, and
            // OnDispose removes the same handlers.
            DefaultServiceLocator.Get<SessionManager>().SessionChanged += OnSessionChanged;
            DefaultServiceLocator.Get<AthleteProfileManager>().CurrentChanged += OnAthleteChanged;
            DefaultServiceLocator.Get<OrganizationManager>().CurrentChanged += OnOrganizationChanged;
        }

        /// <summary>
        /// List of possible height units.
        /// </summary>
        public List<string> HeightUnits { get; } = new List<string>() { "cm", "inches" };

        /// <summary>
        /// List of possible weight units.
        /// </summary>
        public List<string> WeightUnits { get; } = new List<string>() { "kg", "lbs" };

        /// <summary>
        /// List of possible sexes.
        /// </summary>
        public List<string> SexUnits { get; } = new List<string>() { AthleteSex.Male.ToString(), AthleteSex.Female.ToString() };

        /// <summary>
        /// Gets save profile command.
        /// </summary>
        public IBaseCommand SaveProfileCommand { get; private set; }

        /// <summary>
        /// Gets change profile command.
        /// </summary>
        public IBaseCommand ChangeProfileCommand { get; private set; }

        /// <summary>
        /// Gets show action list command.
        /// </summary>
        public IBaseCommand ActionsCommand { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether profile data can be saved.
        /// </summary>
        public bool Modified
        {
            get { return _modified; }
            set { SetProperty(ref _modified, value); }
        }

        /// <summary>
        /// Gets or sets organization name.
        /// </summary>
        public string OrganizationName
        {
            get { return _organizationName; }
            set { SetProperty(ref _organizationName, value); }
        }

        /// <summary>
        /// Gets or sets user name.
        /// </summary>
        public string UserName
        {
            get { return _userName; }
            set
            {
                // This only marks the profile as changed. The name is written on the next save,
                // whether that comes from the save command or from a setter that saves
                // automatically.
                if (SetProperty(ref _userName, value))
                {
                    Modified = true;
                }
            }
        }

        /// <summary>
        /// Gets maximum user name length.
        /// </summary>
        public int UserNameMaxLength
        {
            get { return 128; }
        }

        /// <summary>
        /// Gets or sets notes.
        /// </summary>
        public string Notes
        {
            get { return _notes; }
            set
            {
                if (SetProperty(ref _notes, value))
                {
                    Modified = true;
                }
            }
        }

        /// <summary>
        /// Gets notes max length.
        /// </summary>
        public int NotesMaxLength
        {
            get { return 1024; }
        }

        /// <summary>
        /// Gets or sets selected height unit.
        /// </summary>
        public string HeightUnitSelected
        {
            get { return _heightUnitSelected; }
            set
            {
                // SetProperty returns true only when the value differs, so choosing the same unit
                // again neither marks the model nor saves.
                if (SetProperty(ref _heightUnitSelected, value))
                {
                    Modified = true;
                    // The save is not awaited. While isLoadingData is set it returns immediately,
                    // so loading a profile does not write it back.
                    ThreadHelper.Forget(SaveProfile(false));
                }
            }
        }

        /// <summary>
        /// Gets or sets selected weight unit.
        /// </summary>
        public string WeightUnitSelected
        {
            get { return _weightUnitSelected; }
            set
            {
                if (SetProperty(ref _weightUnitSelected, value))
                {
                    Modified = true;
                    ThreadHelper.Forget(SaveProfile(false));
                }
            }
        }

        /// <summary>
        /// Gets or sets user sex.
        /// </summary>
        public string SexUnitSelected
        {
            get { return _sexUnitSelected; }
            set
            {
                if (SetProperty(ref _sexUnitSelected, value))
                {
                    Modified = true;
                    ThreadHelper.Forget(SaveProfile(false));
                }
            }
        }

        /// <summary>
        /// Gets or sets user birth date.
        /// </summary>
        public DateTime BirthDate
        {
            get { return _birthDate; }
            set
            {
                if (SetProperty(ref _birthDate, value))
                {
                    Modified = true;
                    ThreadHelper.Forget(SaveProfile(false));
                    // Age is computed from BirthDate, so bindings must be told that it changed as
                    // well.
                    RaisePropertyChanged(nameof(Age));
                }
            }
        }

        /// <summary>
        /// Gets user age.
        /// </summary>
        public int Age
        {
            get { return DateTimeUtil.CalculateAge(BirthDate); }
        }

        /// <summary>
        /// Gets or sets user height in selected unit.
        /// </summary>
        public float? HeightInput
        {
            get { return _heightInput; }
            set
            {
                if (SetProperty(ref _heightInput, value))
                {
                    Modified = true;
                    ThreadHelper.Forget(SaveProfile(false));
                }
            }
        }

        /// <summary>
        /// Gets or sets user weight in selected unit.
        /// </summary>
        public float? WeightInput
        {
            get { return _weightInput; }
            set
            {
                if (SetProperty(ref _weightInput, value))
                {
                    Modified = true;
                    ThreadHelper.Forget(SaveProfile(false));
                }
            }
        }

        /// <summary>
        /// Gets value indicating whether any session is currently active (not finished).
        /// </summary>
        public bool IsSessionActive
        {
            get
            {
                // Each link of the chain is checked for null, so the property can be read before
                // the application or a session exists. A session in any state other than Finished
                // counts as active.
                return VO2Application.Current != null
                    && VO2Application.Current.SessionManager != null
                    && VO2Application.Current.SessionManager.CurrentSession != null
                    && VO2Application.Current.SessionManager.CurrentSession.State != SessionState.Finished;
            }
        }

        private void ShowActionsMenu()
        {
            // The sheet's result is read in a continuation. Picking the delete entry hands over to
            // DeleteAsync for the checks and confirmation; any other choice does nothing.
            UIHelper.ShowActionSheetAsync("Delete Athlete", "Cancel").ContinueWith(async (task) =>
            {
                if (task.Result == "Delete Athlete")
                {
                    await DeleteAsync();
                }
            });
        }

        private async Task DeleteAsync()
        {
            // Deletion is refused while IsSessionActive is true, before any manager is consulted.
            if (IsSessionActive)
            {
                await UIHelper.ShowProgressErrorAsync("Delete profile", "Cannot delete athlete during recording.");
                return;
            }

            var orgManager = DefaultServiceLocator.Get<OrganizationManager>();
            var athletManager = DefaultServiceLocator.Get<AthleteProfileManager>();
            var athlete = athletManager.Current;
            if (athlete == null)
            {
                // no current user?
                return;
            }

            try
            {
                // can delete only if more than one athlete exists in db
                var athletes = await athletManager.GetAllAsync(orgManager.Current);
                // Counts the athletes in the current organization. A delete from this page goes
                // ahead only when at least two profiles exist.
                if (athletes.Count < 2)
                {
                    // The alert is not awaited, so the method returns while the alert is still
                    // shown.
                    ThreadHelper.Forget(UIHelper.ShowAlertAsync("Delete Athlete", "The last athlete profile cannot be deleted. Create another profile first."));
                    return;
                }
                else
                {
                    // The confirmation warns that recordings are deleted with the athlete. Only
                    // the exact "Delete" answer continues.
                    var result = await UIHelper.ShowAlertAsync("Delete Athlete", $"Deleting an athlete profile will also delete all of its recordings. Are you sure you want to delete '{athlete.Name}'?", null, "Delete", "Cancel", true);
                    if (result == "Delete")
                    {
                        await athletManager.DeleteAsync(athlete);

                        // select anohter athlete
                        // refresh user list after athlete is removed
                        var otherAthlete = (await athletManager.GetAllAsync(orgManager.Current)).FirstOrDefault();
                        // If the list is empty after deletion, a new profile is created, so there
                        // is still a current athlete to show.
                        if (otherAthlete == null)
                        {
                            otherAthlete = await athletManager.CreateAsync(orgManager.Current);
                        }

                        // RefreshUserModel then reloads the fields from the newly current athlete.
                        athletManager.UpdateCurrent(otherAthlete);
                        RefreshUserModel();
                    }
                }
            }
            catch (System.Exception e)
            {
                // A failure in listing, confirming, deleting or creating ends up here. The error
                // is logged and a generic message is shown instead of being rethrown.
                Log.Error($"delete athlete error", e);
                await UIHelper.ShowProgressErrorAsync("Delete Athlete", "Unexpected error occurred, please try again");
            }
        }

        /// <summary>
        /// Refreshes the user model.
        /// </summary>
        public void RefreshUserModel()
        {
            // if organization does not exist, profile cannot be displayed or created
            if (DefaultServiceLocator.Get<OrganizationManager>().Current == null)
            {
                // Clearing with no organization still runs the setters. Each resulting SaveProfile
                // stops at the organization check, so nothing is written.
                ClearFields();
            }

            // if page exists and current athlete does not exist, then change athlete profile
            if (IsPageAppeared && DefaultServiceLocator.Get<AthleteProfileManager>().Current == null)
            {
                // With the page showing and no current athlete, the user is sent to the athlete
                // list instead of seeing filled fields. The navigation waits 200 ms on the main
                // thread and is skipped if a recording has become active in the meantime. The
                // method then returns without calling PopulateFields.
                ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
                {
                    await Task.Delay(200);
                    if (!IsSessionActive)
                    {
                        ThreadHelper.Forget(OnChangeProfileCommand());
                    }
                }, false));
                return;
            }

            // PopulateFields returns early when the organization or the athlete is missing, so in
            // those cases this call changes nothing.
            PopulateFields();
        }

        /// <summary>
        /// Saves user profile data.
        /// </summary>
        /// <param name="showNotifications">Indicates whether to show notification after operation is complete.</param>
        /// <returns>Task object for the async operation.</returns>
        public async Task SaveProfile(bool showNotifications)
        {
            if (isLoadingData)
            {
                // do not attempt save while data is being loaded
                return;
            }
            var orgManager = DefaultServiceLocator.Get<OrganizationManager>();
            if (orgManager.Current == null)
            {
                // organization is not set, should not attempt to save the profile
                return;
            }

            var athleteManager = DefaultServiceLocator.Get<AthleteProfileManager>();
            var user = athleteManager.Current;
            // A missing athlete is created in the current organization, and Modified is forced
            // true. This way the new record is filled and saved even when nothing has been edited.
            if (user == null)
            {
                // create user
                user = await athleteManager.CreateAsync(orgManager.Current);
                Modified = true;
            }

            if (!Modified)
            {
                // nothing to save
                return;
            }

            user.Name = UserName;
            user.BirthDate = BirthDate;
            // The sex string comes from SexUnits or PopulateFields, and both build it with
            // AthleteSex.ToString, so it parses back to the same value. AthleteSex.Male is passed
            // as the fallback argument.
            user.Sex = EnumUtil.Parse(SexUnitSelected, AthleteSex.Male);

            // Heights from 1 to 500 are truncated to an int and copied, so 180.7 becomes 180.
            // Entries below 1 or above 500 are pulled back to the bound in HeightInput itself, and
            // that setter then starts another save of its own.
            if (HeightInput.HasValue)
            {
                if (HeightInput < 1)
                {
                    HeightInput = 1;
                }
                else if (HeightInput > 500)
                {
                    HeightInput = 500;
                }
                else
                {
                    user.Height = (int)HeightInput.Value;
                }
            }

            // Any selection other than the exact string "inches", including null, is stored as
            // centimeters.
            if (HeightUnitSelected == "inches")
            {
                user.HeightUnit = HeightUnit.Inch;
            }
            else
            {
                user.HeightUnit = HeightUnit.Centimeter;
            }

            // Weight follows the same 1 to 500 rule but keeps its fraction, so 72.5 stays 72.5.
            if (WeightInput.HasValue)
            {
                if (WeightInput < 1)
                {
                    WeightInput = 1;
                }
                else if (WeightInput > 500)
                {
                    WeightInput = 500;
                }
                else
                {
                    user.Weight = WeightInput.GetValueOrDefault();
                }
            }

            // Any selection other than the exact string "lbs", including null, is stored as
            // kilograms.
            if (WeightUnitSelected == "lbs")
            {
                user.WeightUnit = Common.Data.Units.WeightUnit.Pound;
            }
            else
            {
                user.WeightUnit = Common.Data.Units.WeightUnit.Kilogram;
            }

            string notes = Notes;
            if (!string.IsNullOrEmpty(notes))
            {
                // Only 1024 characters are stored, matching NotesMaxLength in the editor.
                notes = notes.Length > 1024 ? notes.Substring(0, 1024) : notes;
            }
            user.Notes = notes;

            // save user profile to the database
            await athleteManager.SaveAsync(user);

            // update current athlete profile with the actual from database (with assgined Id)
            athleteManager.UpdateCurrent(user);

            // Modified is cleared only after the save and any notice have finished. If SaveAsync
            // throws, Modified stays true and the next save tries again.
            if (showNotifications)
            {
                await UIHelper.ShowProgressSuccessAsync("Profile saved", "Your profile has been saved", TimeSpan.FromSeconds(2));
            }

            Modified = false;
        }

        /// <summary>
        /// Asynchronously handle click on change profile button.
        /// </summary>
        /// <returns>A task object associated with the async operation.</returns>
        public async Task OnChangeProfileCommand()
        {
            // Navigation happens only while the page is showing and no recording is active.
            if (IsPageAppeared)
            {
                if (IsSessionActive)
                {
                    await UIHelper.ShowProgressErrorAsync("Change profile", "Cannot change athlete during a recording.");
                }
                else
                {
                    // Nothing is pushed when the athlete list or the organization list is already
                    // on top. This keeps the delayed redirect in RefreshUserModel, or repeated
                    // taps, from stacking copies of the list.
                    var lastPage = Navigation.NavigationStack.LastOrDefault();
                    if (!(lastPage is AthleteProfileListPage) && !(lastPage is CYMENIA.UI.Pages.OrganizationProfilePage.OrganizationProfileListPage))
                    {
                        await Navigation.PushAsync(new AthleteProfileListPage());
                    }
                }
            }
        }

        /// <summary>
        /// Resets the values shown when no organization exists. Sex and unit selections keep their
        /// last value, and the birth date falls back to the current time.
        /// </summary>
        private void ClearFields()
        {
            OrganizationName = string.Empty;
            UserName = null;
            HeightInput = null;
            WeightInput = null;
            BirthDate = DateTime.Now;
            Notes = null;
        }

        private void PopulateFields()
        {
            var org = DefaultServiceLocator.Get<OrganizationManager>().Current;
            if (org == null)
            {
                return;
            }

            var athlete = DefaultServiceLocator.Get<AthleteProfileManager>().Current;
            if (athlete == null)
            {
                // no profile exists
                return;
            }

            // Raising the flag here suppresses the automatic saves that the setters below would
            // start. The finally block lowers it even if a setter throws, and that also ends the
            // initial loading state set in the constructor.
            isLoadingData = true;
            try
            {
                OrganizationName = org.Name;
                if (!string.IsNullOrEmpty(athlete.Name))
                {
                    UserName = athlete.Name;
                }
                else
                {
                    UserName = null;
                }

                if (!string.IsNullOrEmpty(athlete.Notes))
                {
                    Notes = athlete.Notes;
                }
                else
                {
                    Notes = null;
                }

                // A stored height of zero is treated as unset and shown as an empty field. Weight
                // below follows the same rule using a float comparison.
                if (athlete.Height != 0)
                {
                    HeightInput = athlete.Height;
                }
                else
                {
                    HeightInput = null;
                }

                // The enum's integer value is used as an index into HeightUnits, so the order of
                // that list must match the enum's numbering. An out-of-range value leaves the
                // previous selection in place. WeightUnits is indexed the same way below.
                int selectedHeightUnitIndex = (int)athlete.HeightUnit;
                if (selectedHeightUnitIndex >= 0 && selectedHeightUnitIndex < HeightUnits.Count)
                {
                    HeightUnitSelected = HeightUnits[selectedHeightUnitIndex];
                }

                if (MathUtil.FloatEquals(athlete.Weight, 0))
                {
                    WeightInput = null;
                }
                else
                {
                    WeightInput = athlete.Weight;
                }

                int selectedWeightUnitIndex = (int)athlete.WeightUnit;
                if (selectedWeightUnitIndex >= 0 && selectedWeightUnitIndex < WeightUnits.Count)
                {
                    WeightUnitSelected = WeightUnits[selectedWeightUnitIndex];
                }

                // DateTime.MinValue is taken to mean no birth date, and the current time is shown
                // instead.
                if (athlete.BirthDate != DateTime.MinValue)
                {
                    BirthDate = athlete.BirthDate;
                }
                else
                {
                    BirthDate = DateTime.Now;
                }

                // The enum's ToString gives the same strings that SexUnits holds, so the picker
                // finds the matching entry.
                SexUnitSelected = athlete.Sex.ToString();
            }
            finally
            {
                // Modified is not reset here. Any value that differed from the previous one leaves
                // it true after loading, until the next successful SaveProfile clears it.
                isLoadingData = false;
            }
        }

        private void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            if (e.OldSession != null)
            {
                e.OldSession.StateChanged -= OnSessionStateChanged;
            }

            if (e.NewSession != null)
            {
                // Removing the handler before adding it keeps it to a single subscription, even if
                // the same session arrives twice.
                e.NewSession.StateChanged -= OnSessionStateChanged;
                e.NewSession.StateChanged += OnSessionStateChanged;
            }

            // The active state depends on the current session, so bindings are refreshed on every
            // swap and on every state change below.
            RaisePropertyChanged(nameof(IsSessionActive));
        }

        private void OnSessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsSessionActive));
        }

        private void OnAthleteChanged(object sender, System.EventArgs args)
        {
            // A new current athlete and a new organization both reload the page through the same
            // RefreshUserModel path.
            RefreshUserModel();
        }

        private void OnOrganizationChanged(object sender, System.EventArgs args)
        {
            RefreshUserModel();
        }

        /// <inheritdoc />
        public override void PageAppearing()
        {
            base.PageAppearing();
            // Reloads the fields on each appearance. If IsPageAppeared is set by then and no
            // athlete is current, RefreshUserModel starts the redirect to the athlete list.
            RefreshUserModel();
        }

        public override void PageDisappearing()
        {
            base.PageDisappearing();
        }

        protected override void OnDispose(bool disposing)
        {
            // Only the current session's StateChanged handler is detached here. The three manager
            // events are unsubscribed so that their handlers, which hold this instance, stop
            // calling RefreshUserModel after disposal.
            if (DefaultServiceLocator.Get<SessionManager>().CurrentSession != null)
            {
                DefaultServiceLocator.Get<SessionManager>().CurrentSession.StateChanged -= OnSessionStateChanged;
            }
            DefaultServiceLocator.Get<SessionManager>().SessionChanged -= OnSessionChanged;
            DefaultServiceLocator.Get<AthleteProfileManager>().CurrentChanged -= OnAthleteChanged;
            DefaultServiceLocator.Get<OrganizationManager>().CurrentChanged -= OnOrganizationChanged;
            base.OnDispose(disposing);
        }
    }
}
