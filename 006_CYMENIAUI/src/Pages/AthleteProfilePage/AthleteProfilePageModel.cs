/*
 * A view model for an athlete profile page. It copies the current athlete from
 * AthleteProfileManager into bindable fields (name, notes, birth date, height, weight, their units
 * and sex) and writes edits back through SaveProfile. RefreshUserModel is the central reload path.
 * It runs when the page appears and when the current athlete or organization changes, and it
 * clears or fills the fields on the main thread, prompts for a profile when none is current, and
 * can load summary data. The shared flags _isLoadingData and _isMovingAthlete make SaveProfile
 * return early, so filling fields in code or moving an athlete does not write back. The event
 * subscriptions made in the constructor are removed in OnDispose.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using CYMENIA.Common.Data.Units;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Util;
using CYMENIA.Data;
using CYMENIA.Data.Model;
using CYMENIA.Data.DataAccess.Exceptions;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.MoveAthletePage;
using CYMENIA.UI.Pages.RootPage;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.AthleteProfilePage
{
	public class AthleteProfilePageModel : PageViewModel<object>
	{
		/// <summary>
		/// Only ages 1 to 17 show the under-age warning; an age of 0, such as from a birth date set
		/// to now, does not.
		/// </summary>
		private const int MIN_AGE = 18;

		/// <summary>
		/// Set by any edit and cleared only after a successful save, so SaveProfile skips writing
		/// when nothing changed.
		/// </summary>
		bool _modified;
		/// <summary>
		/// While true, SaveProfile returns at once, so setters run by ClearFields or PopulateFields
		/// do not save the values they are loading.
		/// </summary>
		bool _isLoadingData;
		/// <summary>
		/// Chosen by the caller; when false, RefreshUserModel never loads SummaryViewModel.
		/// </summary>
		bool _loadSummaryData;
		/// <summary>
		/// Set for the whole lifetime of the move modal; both SaveProfile and RefreshUserModel do
		/// nothing while it is set.
		/// </summary>
		bool _isMovingAthlete;
		string _userName;
		DateTime _birthDate;
		bool _showUnderAgeWarning;
		float? _weightInput;
		float? _heightInput;
		string _notes;

		readonly SessionManager _sessionManager;
		readonly AthleteProfileManager _athleteProfileManager;
		readonly OrganizationManager _organizationManager;

		/// <summary>
		/// A new source is created for each delete and its token is passed to
		/// DeleteAthleteUseCase.Perform.
		/// </summary>
		CancellationTokenSource _cancelToken;

		public AthleteProfilePageModel(bool loadSummaryData)
			: base(null)
		{
			_loadSummaryData = loadSummaryData;
			_sessionManager = DefaultServiceLocator.Get<SessionManager>();
			_athleteProfileManager = DefaultServiceLocator.Get<AthleteProfileManager>();
			_organizationManager = DefaultServiceLocator.Get<OrganizationManager>();
			// Starts true so that saves triggered before the first ClearFields or PopulateFields
			// call return early; those methods leave it false.
			_isLoadingData = true;
			Title = "Athlete Profile";
			// The command passes true so a manual save shows a success toast, while the autosaves
			// from SetModifiedAndSaveProfile pass false.
			SaveProfileCommand = new AsyncCommand(async () => { await SaveProfile(true); });
			ChangeProfileCommand = new AsyncCommand(ChangeProfileAsync);
			ChangeOrganizationCommand = new AsyncCommand(OnChangeOrganizationCommand);
			ActionsCommand = new AsyncCommand(ShowActionsMenuAsync);
			BeginEditProfileCommand = new AsyncCommand(BeginEditProfileCommandAsync);
			WeightUnits = new PickerViewModel();
			HeightUnits = new PickerViewModel();
			SexUnits = new PickerViewModel();
			SummaryViewModel = new AthleteSummaryViewModel();

			// The pickers are filled before their change handlers are attached in the same
			// methods, so adding items does not go through the handlers.
			SetupWeightPicker();
			SetupHeightPicker();
			SetupSexPicker();

			// These three handlers are detached in OnDispose; without that, the managers would
			// keep this view model alive.
			_sessionManager.SessionChanged += OnSessionChanged;
			_athleteProfileManager.CurrentChanged += OnAthleteChanged;
			_organizationManager.CurrentChanged += OnOrganizationChanged;
		}

		public IBaseCommand SaveProfileCommand { get; }
		public IBaseCommand ChangeProfileCommand { get; }
		public IBaseCommand ChangeOrganizationCommand { get; }
		public IBaseCommand ActionsCommand { get; }
		public IBaseCommand BeginEditProfileCommand { get; }

		public bool Modified
		{
			get { return _modified; }
			set { SetProperty(ref _modified, value); }
		}

		public string UserName
		{
			get { return _userName; }
			set
			{
				// Name and notes only mark the profile as modified and do not autosave; they are
				// written by the save command or by the next autosave from another field.
				if (SetProperty(ref _userName, value))
				{
					Modified = true;
				}
			}
		}

		/// <summary>
		/// Exposed for binding only; SaveProfile does not shorten the name.
		/// </summary>
		public int UserNameMaxLength { get { return 128; } }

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
		/// SaveProfile cuts notes to this same length before storing them.
		/// </summary>
		public int NotesMaxLength { get { return 1024; } }

		public PickerViewModel HeightUnits { get; }
		public PickerViewModel WeightUnits { get; }

		public PickerViewModel SexUnits { get; }

		public DateTime BirthDate
		{
			get { return _birthDate; }
			set
			{
				// Age is computed from BirthDate, so its change is raised here for the UI to
				// refresh it.
				if (SetProperty(ref _birthDate, value))
				{
					SetModifiedAndSaveProfile();
					RaisePropertyChanged(nameof(Age));
				}
			}
		}

		/// <summary>
		/// Computed on every read, so it has no backing field and only changes through BirthDate.
		/// </summary>
		public int Age { get { return DateTimeUtil.CalculateAge(BirthDate); } }

		public bool ShowUnderAgeWarning
		{
			get { return _showUnderAgeWarning; }
			set { SetProperty(ref _showUnderAgeWarning, value); }
		}

		public float? HeightInput
		{
			get { return _heightInput; }
			set
			{
				// Height and weight autosave on each change; out-of-range values are clamped by
				// SaveProfile, which sets this property again.
				if (SetProperty(ref _heightInput, value))
				{
					SetModifiedAndSaveProfile();
				}
			}
		}

		public float? WeightInput
		{
			get { return _weightInput; }
			set
			{
				if (SetProperty(ref _weightInput, value))
				{
					SetModifiedAndSaveProfile();
				}
			}
		}

		public bool IsSessionActive
		{
			get
			{
				// A session that exists but is Complete does not count as active; OnSessionChanged
				// and OnSessionStateChanged raise this property's change.
				return _sessionManager.CurrentSession != null
					   && _sessionManager.CurrentSession.State != SessionState.Complete;
			}
		}


		public string AthleteSummary
		{
			get
			{
				var athlete = _athleteProfileManager.Current;
				// A deleted athlete that is still current shows "-" rather than its old details.
				if (athlete == null || athlete.Deleted)
				{
					return "-";
				}

				return athlete.NameWeightAndUnits;
			}
		}

		public AthleteSummaryViewModel SummaryViewModel { get; }


		private void SetupWeightPicker()
		{
			WeightUnits.Add("kg", WeightUnit.Kilogram);
			WeightUnits.Add("lbs", WeightUnit.Pound);

			// Any unit change marks the profile modified and starts a background save, the same as
			// typing a new value.
			WeightUnits.SelectedItemChanged += (s, e) =>
			{
				SetModifiedAndSaveProfile();
			};
		}

		private void SetupHeightPicker()
		{
			HeightUnits.Add("cm", HeightUnit.Centimeter);
			HeightUnits.Add("inches", HeightUnit.Inch);

			HeightUnits.SelectedItemChanged += (s, e) =>
			{
				SetModifiedAndSaveProfile();
			};
		}

		private void SetupSexPicker()
		{
			SexUnits.Add("Male", Common.Data.AthleteSex.Male);
			SexUnits.Add("Female", Common.Data.AthleteSex.Female);

			SexUnits.SelectedItemChanged += (s, e) =>
			{
				SetModifiedAndSaveProfile();
			};
		}

		private void SetModifiedAndSaveProfile()
		{
			Modified = true;

			// Fire-and-forget: the save's early returns make this a no-op while loading or moving,
			// and its exceptions are not seen here.
			ThreadHelper.Forget(SaveProfile(false));
		}

		private async Task ShowActionsMenuAsync()
		{
			const string moveSelection = "Move or Copy Athlete";
			const string deleteSelection = "Delete Athlete";
			const string undoSelection = "Undo Delete";
			// Delete is passed as the destructive button; Cancel or any other result matches no
			// case and does nothing.
			string selection = await UIHelper.ShowActionSheetAsync(deleteSelection, "Cancel", new[] { moveSelection, undoSelection });

			switch (selection)
			{
				case moveSelection:
					await MoveAthlete();
					break;
				case deleteSelection:
					await DeleteAsync();
					break;
				case undoSelection:
					await UndoDeleteAsync();
					break;
			}
		}

		/// <summary>
		/// Brings back the athlete deleted last in the current organization, with the sessions that
		/// were deleted with it, and makes it current.
		/// </summary>
		private async Task UndoDeleteAsync()
		{
			// Restoring is refused while a recording is in progress.
			if (IsSessionActive)
			{
				await UIHelper.ShowProgressErrorAsync("Undo Delete", "Cannot restore athlete during recording.", null, "OK");
				return;
			}

			try
			{
				if (await _athleteProfileManager.UndoDeleteAsync(_organizationManager.Current))
				{
					// Each call restores deleted sessions of the athlete now current, and the loop
					// repeats until the call returns false.
					while (await _sessionManager.UndoDeleteAsync(_athleteProfileManager.Current))
					{
					}

					await UIHelper.ShowAlertAsync("Restored", "The most recent deleted athlete was restored", "OK");
				}
				else
				{
					await UIHelper.ShowAlertAsync("Not Found", "There is no recent deleted athlete to restore", "OK");
				}
			}
			catch (Exception e)
			{
				// Failures are logged and reported, so the command does not throw back to the UI.
				Log.Error("Unexpected error during undo delete " + e.Message, e);
				await UIHelper.ShowAlertAsync("Error", "Unexpected error during undo delete.", "OK");
			}
		}

		private async Task BeginEditProfileCommandAsync()
		{
			// The edit page is given this same view model, so its edits go through these setters
			// and autosave paths.
			await NavigationUtil.PushAsync(Navigation, new AthleteEditProfilePage(this), false);
		}

		private async Task MoveAthlete()
		{
			var sessionManager = DefaultServiceLocator.Get<SessionManager>();
			// This checks HasCurrentSession, not IsSessionActive as delete and undo do.
			if (sessionManager.HasCurrentSession)
			{
				await UIHelper.ShowAlertAsync("Active Session", "Cannot complete operation while there is an active session", "OK");
				return;
			}

			var athlete = _athleteProfileManager.Current;
			if (athlete == null)
			{
				return;
			}

			// require sync before athlete move/copy
			bool syncSuccess;
			try
			{
				// A thrown sync error is treated like a failed sync, so the move is refused in
				// both cases.
				syncSuccess = await sessionManager.PerformSyncAsync();
			}
			catch(Exception e)
			{
				Log.Warning("data sync failed: " + e.Message);
				syncSuccess = false;
			}

			if (!syncSuccess)
			{
				await UIHelper.ShowAlertAsync("Data Sync Required", "Cannot complete operation, data sync was not completed. Check your internet connection and please try again.", "OK");
				return;
			}

			// tracks whether we are moving the athlete
			// used to prevent some UI refreshes that may cause errors (not required just prevents display issues)
			_isMovingAthlete = true;

			try
			{
				var viewModel = new MoveAthletePageViewModel(athlete);
				await NavigationUtil.PushModalAsync(Navigation, new MoveAthletePage.MoveAthletePage(viewModel));
				// Awaiting Completed rather than only the push keeps _isMovingAthlete set until
				// the modal finishes its work.
				await viewModel.Completed;
			}
			finally
			{
				_isMovingAthlete = false;
				// Runs even if the modal fails, so the flag is cleared and the page is reloaded
				// from whatever the move left current.
				RefreshUserModel();
			}
		}

		private async Task DeleteAsync()
		{
			// Deleting is refused during a recording, and nothing happens when no athlete is
			// current.
			if (IsSessionActive)
			{
				await UIHelper.ShowProgressErrorAsync("Delete profile", "Cannot delete athlete during recording.", null, "OK");
				return;
			}

			var athlete = _athleteProfileManager.Current;
			if (athlete == null)
			{
				return;
			}

			try
			{
				const string deleteMessage = "Deleting an athlete profile will also delete all of its recordings. Are you sure"
												+ " you want to delete '{0}'?";

				string message = string.Format(deleteMessage, athlete.Name);
				const string deleteOption = "Delete";
				string result = await UIHelper.ShowAlertAsync("Delete Athlete", message, null, deleteOption, "Cancel", true);
				// Cancel or dismissal returns here; the finally block still raises AthleteSummary.
				if (result != deleteOption)
				{
					return;
				}

				using (BeginBusy("Delete Athlete..."))
				{
					// The token is created inside the busy scope.
					_cancelToken = new CancellationTokenSource();

					var operation = new DeleteAthleteUseCase(athlete);

					try
					{
						bool success = await operation.Perform(null, _cancelToken.Token);
						if (success)
						{
							var allAthletes = await _athleteProfileManager.GetAllAsync(_organizationManager.Current);
							// After a delete, the first remaining athlete of the organization
							// becomes current, or null if none are left.
							var athleteToSelect = allAthletes.FirstOrDefault();
							await _athleteProfileManager.UpdateCurrent(athleteToSelect);

							await UIHelper.ShowAlertAsync("Complete", "Athlete deletion complete.", "OK");
						}
						else
						{
							await UIHelper.ShowAlertAsync(operation.ErrorTitle,
								operation.ErrorDetail, "OK");
						}
					}
					catch (Exception e)
					{
						// Errors thrown by the use case are only logged, with no alert; the outer
						// catch alerts only for errors outside that inner try, such as a failing
						// confirmation dialog.
						Log.Error("Error during delete athlete.", e);
					}
				}
			}
			catch (Exception e)
			{
				Log.Error("delete athlete error", e);
				await UIHelper.ShowProgressErrorAsync("Delete Athlete", "Unexpected error occurred, please try again", null, "OK");
			}
			finally
			{
				RaisePropertyChanged(nameof(AthleteSummary));
			}
		}

		/// <summary>
		/// Posted to the main thread and not awaited, so callers such as event handlers return at
		/// once. With no organization, the fields are cleared and PopulateFields then returns
		/// early, since it needs both an organization and an athlete.
		/// </summary>
		public void RefreshUserModel()
		{
			ThreadHelper.Forget(
				ThreadHelper.RunOnMainThreadAsync(
					async () =>
					{
						// don't execute refreshes, we are in middle or move operation
						if(_isMovingAthlete) return;

						if (_organizationManager.Current == null)
						{
							ClearFields();
						}

						// When the page is visible and no athlete is current, the fields are
						// cleared and, after a short delay, the athlete list is opened so the user
						// can pick one.
						if (IsPageAppeared && !_athleteProfileManager.HasCurrent)
						{
							ClearFields();

							ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
							{
								// give some time for any UI transitions (dialog dismissing/page changing) to complete
								// before attempting to show a prompt for a new profile to re-open
								await Task.Delay(200);
								// Checked again after the delay, since a recording may have
								// started or an athlete may have been selected in the meantime.
								if (IsSessionActive == false
									&& _athleteProfileManager.HasCurrent == false)
								{
									ThreadHelper.Forget(ChangeProfileAsync());
								}
							}, false));
							return;
						}

						PopulateFields();

						if (IsPageAppeared && _loadSummaryData)
						{
							// Summary data loads on a background thread and is skipped while a
							// previous load is still busy.
							ThreadHelper.Forget(
								ThreadHelper.RunOnBackgroundThread(async () =>
								{

									if (SummaryViewModel.IsBusy)
									{
										return;
									}

									await SummaryViewModel.LoadAsync();
								}));
						}
					},
					true
				)
			);
		}

		/// <summary>
		/// Writes the fields to the current athlete, creating one in the current organization if
		/// none exists. Because the async method runs synchronously up to its first await, the
		/// loading flag checked here is the one in effect when a setter fired it.
		/// </summary>
		public async Task SaveProfile(bool showNotifications)
		{
			// don't execute saves, we are in middle or move operation
			if (_isLoadingData || _isMovingAthlete)
			{
				return;
			}

			if (_organizationManager.Current == null)
			{
				return;
			}

			var athlete = _athleteProfileManager.Current;
			if (athlete == null)
			{
				athlete = await _athleteProfileManager.CreateAsync(_organizationManager.Current);
				// A newly created athlete is forced to count as modified so that the fields are
				// written to it.
				Modified = true;
			}

			if (!Modified)
			{
				return;
			}

			try
			{
				athlete.Name = UserName;

				athlete.BirthDate = BirthDate;
				ShowUnderAgeWarning = Age > 0 && Age < MIN_AGE;

				athlete.Sex = SexUnits.GetSelectedItemValueOrDefault(Common.Data.AthleteSex.Male);

				float? heightInput = HeightInput;
				// Comparisons with a null input are false, so an empty field skips both branches
				// and leaves the stored height unchanged. A value of 175.9 is stored as 175, and a
				// value of 600 is set back to 500, which autosaves again without storing a height
				// on this pass.
				if (heightInput >= 1 && heightInput <= 500)
				{
					athlete.Height = (int)heightInput.Value;
				}
				else if (heightInput.HasValue)
				{
					HeightInput = heightInput > 500 ? 500 : 1;
				}
				athlete.HeightUnit = HeightUnits.GetSelectedItemValueOrDefault(HeightUnit.Centimeter);

				float? weightInput = WeightInput;
				if (weightInput >= 1 && weightInput <= 500)
				{
					// Unlike height, weight keeps its fraction; 0.4 is clamped to 1 through the
					// setter.
					athlete.Weight = weightInput ?? default (float);
				}
				else if (weightInput.HasValue)
				{
					WeightInput = weightInput > 500 ? 500 : 1;
				}
				athlete.WeightUnit = WeightUnits.GetSelectedItemValueOrDefault(WeightUnit.Kilogram);

				string s = Notes;
				if (!string.IsNullOrEmpty(s))
				{
					// Cut to 1024 characters, the same as the editor limit NotesMaxLength.
					s = s.Length <= 1024 ? s : s.Substring(0, 1024);
				}
				athlete.Notes = s;

				await _athleteProfileManager.SaveAsync(athlete);
				if (showNotifications)
				{
					await UIHelper.ShowProgressSuccessAsync("Profile saved", "Your profile has been saved", TimeSpan.FromSeconds(2));
				}

				// Cleared only after SaveAsync succeeds, so a stale or failing save leaves the
				// profile marked modified.
				Modified = false;
			}
			catch (EntityStaleException)
			{
				const string profileChangedMessage = "The athlete profile was changed by another user, to avoid overwriting data the athlete profile will be refreshed and you will need to make your changes again.";
				// Not awaited, so the finally block reloads the athlete while the alert is
				// showing.
				ThreadHelper.Forget(UIHelper.ShowAlertAsync("Stale Data", profileChangedMessage, "OK"));
			}
			finally
			{
				// reload, we either have unsaved changes or were attempting to cancel changes
				try
				{
					// Runs after success, after a stale conflict and before any other exception is
					// passed on; a failed reload is only logged.
					await _athleteProfileManager.ReloadCurrentAsync();
				}
				catch(Exception e)
				{
					Log.Error("reloading athlete failed: " + e.Message, e);
				}
			}
		}

		public async Task ChangeProfileAsync()
		{
			// Don't allow multiple pushes of ChangeProfilPage due to the async nature of PushAsync. If user quickly
			// clicks on the "Change" button the Navigation.NavigationStack will not have BandPage at the top.
			// Ignore additional requests to push by not allowing the push unless this page is visible!
			if (!this.IsPageAppeared)
			{
				return;
			}

			// don't allow changes during move operations
			if (_isMovingAthlete)
			{
				return;
			}

			if (IsSessionActive)
			{
				await UIHelper.ShowProgressErrorAsync("Change profile", "Cannot change athlete during a recording.",
					null, "OK");
			}
			else
			{
				var nav = Application.Current.MainPage as NavigationPage;
				// Navigation is refused while the top page or the main page restricts navigation.
				if (nav != null && nav.Navigation.NavigationStack.LastOrDefault() is IRestrictsPageNavigation)
				{
					return;
				}

				if (Application.Current.MainPage is IRestrictsPageNavigation)
				{
					return;
				}

				var lastPage = Navigation.NavigationStack.LastOrDefault();
				// Already on the list, or on the organization list, which leads back here; pushing
				// again would stack duplicate pages.
				if (lastPage is AthleteProfileListPage)
				{
					// already viewing page
					return;
				}

				if (lastPage is OrganizationProfilePage.OrganizationProfileListPage)
				{
					// orgnization profile list page is visible, this page is hidden and we are about to become visible
					// no need to push again
					return;
				}

				await NavigationUtil.PushAsync(Navigation, new AthleteProfileListPage(), true);
			}
		}

		private async Task OnChangeOrganizationCommand()
		{
			// Don't allow multiple pushes of ChangeProfilPage due to the async nature of PushAsync. If user quickly
			// clicks on the "Change" button the Navigation.NavigationStack will not have BandPage at the top.
			// Ignore additional requests to push by not allowing the push unless this page is visible!
			if (!this.IsPageAppeared)
			{
				return;
			}

			// don't allow changes during move operations
			if (_isMovingAthlete)
			{
				return;
			}

			if (IsSessionActive)
			{
				await UIHelper.ShowProgressErrorAsync("Change organization", "Cannot change organization during a recording.",
					null, "OK");
			}
			else
			{
				var nav = Application.Current.MainPage as NavigationPage;
				if (nav != null && nav.Navigation.NavigationStack.LastOrDefault() is IRestrictsPageNavigation)
				{
					return;
				}

				if (Application.Current.MainPage is IRestrictsPageNavigation)
				{
					return;
				}

				var lastPage = Navigation.NavigationStack.LastOrDefault();
				// Only the organization list counts as already shown here, unlike in
				// ChangeProfileAsync.
				if (lastPage is OrganizationProfilePage.OrganizationProfileListPage)
				{
					// organizationprofile page is already visisble no need to navigate again
					return;
				}

				await NavigationUtil.PushAsync(Navigation, new OrganizationProfilePage.OrganizationProfileListPage(), true);
			}
		}

		private void ClearFields()
		{
			// Setting the fields below runs their setters; the flag makes the resulting autosaves
			// return early, and it is reset to false afterwards even if it was true before.
			_isLoadingData = true;

			try
			{
				UserName = null;
				HeightInput = null;
				WeightInput = null;
				// A birth date of now gives an age of 0, which matches the warning turned off on
				// the next line.
				BirthDate = DateTime.Now;
				ShowUnderAgeWarning = false;
				Notes = null;
			}
			finally
			{
				RaisePropertyChanged(nameof(AthleteSummary));
				_isLoadingData = false;
			}
		}

		private void PopulateFields()
		{
			var organization = _organizationManager.Current;
			var athlete = _athleteProfileManager.Current;
			// Without both an organization and an athlete, only the summary text is refreshed.
			if (organization == null || athlete == null)
			{
				RaisePropertyChanged(nameof(AthleteSummary));
				return;
			}

			ThreadHelper.RunOnMainThread(() =>
				{
					_isLoadingData = true;
					try
					{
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

						// A stored height of 0 is treated as unset and shown as an empty field.
						if (athlete.Height != default(int))
						{
							HeightInput = athlete.Height;
						}
						else
						{
							HeightInput = null;
						}
						HeightUnits.SetSelectedItemByValue(athlete.HeightUnit);

						// A weight equal to 0, compared with MathUtil.FloatEquals, is treated as
						// unset.
						if (MathUtil.FloatEquals(athlete.Weight, default (float)))
						{
							WeightInput = null;
						}
						else
						{
							WeightInput = athlete.Weight;
						}
						WeightUnits.SetSelectedItemByValue(athlete.WeightUnit);

						// DateTime.MinValue marks a birth date that was never set; it is shown as
						// now, with no warning.
						if (athlete.BirthDate != DateTime.MinValue)
						{
							BirthDate = athlete.BirthDate;
							ShowUnderAgeWarning = Age > 0 && Age < MIN_AGE;
						}
						else
						{
							BirthDate = DateTime.Now;
							ShowUnderAgeWarning = false;
						}

						SexUnits.SetSelectedItemByValue(athlete.Sex);
					}
					finally
					{
						_isLoadingData = false;
						RaisePropertyChanged(nameof(AthleteSummary));
					}
				}
				);
		}

		void OnSessionChanged(object sender, SessionChangedEventArgs e)
		{
			if (e.OldSession != null)
			{
				e.OldSession.StateChanged -= OnSessionStateChanged;
			}
			if (e.NewSession != null)
			{
				// Removing before adding keeps the handler from being attached twice if the same
				// session is raised as new again.
				e.NewSession.StateChanged -= OnSessionStateChanged;
				e.NewSession.StateChanged += OnSessionStateChanged;
			}
			RaisePropertyChanged(nameof(IsSessionActive));
		}

		void OnSessionStateChanged(object sender, SessionStateChangedEventArgs e)
		{
			RaisePropertyChanged(nameof(IsSessionActive));
		}


		private void OnAthleteChanged(object sender, EventArgs args)
		{
			RefreshUserModel();
		}

		private void OnOrganizationChanged(object sender, EventArgs args)
		{
			RefreshUserModel();
		}

		public override void PageAppearing()
		{
			base.PageAppearing();

			RefreshUserModel();
		}

		public override void PageDisappearing()
		{
			base.PageDisappearing();
		}


		protected override void OnDispose(bool disposing)
		{
			var session = _sessionManager.CurrentSession;
			if (session != null)
			{
				// Handlers on earlier sessions were removed in OnSessionChanged, so only the
				// current session still needs detaching.
				session.StateChanged -= OnSessionStateChanged;
			}
			_sessionManager.SessionChanged -= OnSessionChanged;
			_athleteProfileManager.CurrentChanged -= OnAthleteChanged;
			_organizationManager.CurrentChanged -= OnOrganizationChanged;

			base.OnDispose(disposing);
		}
	}
}
