/*
 * Backs the modal page that finishes a recorded session, letting the user rename, save or delete
 * it, or cancel. ReLoadSessionAsync syncs with the cloud, logging in and retrying once if needed,
 * and then makes the reloaded current session the Model. SaveAsync and DeleteAsync complete and
 * save that model; on EntityStaleException they alert and reload. UpdateButtonState re-evaluates
 * the commands on the main thread whenever the busy state changes. ClosePageAsync pops the modal
 * and can clear the current session, show a saved alert and switch to the sessions tab.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Cloud;
using CYMENIA.Common;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Exceptions;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Tabs.Record.ViewModels
{
	public class FinishSessionViewModel : PageViewModel<Session>
	{
		private readonly string _sessionIdentifier;
		private string _sessionName;

		public FinishSessionViewModel(string sessionIdentifier)
			: base(null)
		{
			_sessionIdentifier = sessionIdentifier;

			// Save needs a loaded session with data and no running operation; the other commands
			// only need the page not to be busy.
			SaveCommand = new AsyncCommand(SaveAsync, _ => !IsEmpty && !IsBusy);
			DeleteCommand = new AsyncCommand(DeleteAsync, x => !IsBusy);
			ClearNameCommand = new AsyncCommand(OnClearNameAsync, x => !IsBusy);
			CancelCommand = new AsyncCommand(OnCancelAsync, x => !IsBusy);
		}

		#region Common Commands and Properties

		public IBaseCommand SaveCommand { get; }
		public IBaseCommand DeleteCommand { get; }
		public IBaseCommand ClearNameCommand { get; }
		public IBaseCommand CancelCommand { get; }

		private bool IsEmpty => Model == null || Model.Data.IsEmpty;

		public string SessionName
		{
			get => _sessionName;
			set => SetProperty(ref _sessionName, value);
		}

		public int SessionNameMaxLength => 128;

		public string SessionNamePlaceholder
		{
			get
			{
				if (Model != null && IsDefaultSessionName)
				{
					return Model.Name;
				}

				return "Enter name";
			}
		}

		public bool IsDefaultSessionName => (Model?.Name ?? "").StartsWith("Recording #");

		protected override void OnModelChanged(Session newModel, Session oldModel)
		{
			base.OnModelChanged(newModel, oldModel);

			if (newModel != null)
			{
				// Example: Model.Name "Recording #3" leaves the entry empty and shows that name as
				// the placeholder; "Morning ride" fills the entry, and the placeholder becomes
				// "Enter name".
				SessionName = IsDefaultSessionName ? null : newModel.Name;
			}

			// Both properties are derived from Model, so bindings are told to read them again.
			RaisePropertyChanged(nameof(SessionNamePlaceholder));
			RaisePropertyChanged(nameof(IsDefaultSessionName));
		}
		
		private void UpdateButtonState()
		{
			ThreadHelper.RunOnMainThread(() =>
			{
				SaveCommand.ChangeCanExecute();
				DeleteCommand.ChangeCanExecute();
				CancelCommand.ChangeCanExecute();
			});
		}

		public async Task ReLoadSessionAsync()
		{
			if (IsBusy || IsDisposed)
			{
				return;
			}

			using (BeginBusy(""))
			{
				UpdateButtonState();

				try
				{
					try
					{
						var sessionManager = DefaultServiceLocator.Get<SessionManager>();
						var athleteProfileManager = DefaultServiceLocator.Get<AthleteProfileManager>();
						// With no current session or athlete there is nothing to finish, so the
						// page is closed without being awaited.
						if (!sessionManager.HasCurrentSession || !athleteProfileManager.HasCurrent)
						{
							ThreadHelper.Forget(ClosePageAsync());
							return;
						}

						try
						{
							await sessionManager.PerformSyncAsync();
						}
						catch (CloudLoginRequiredException)
						{
							await AttemptLoginAsync();
							await sessionManager.PerformSyncAsync();
						}

						await sessionManager.ReloadCurrentAsync();
						Model = sessionManager.CurrentSession;
					}
					catch (Exception ex)
					{
						var msg = "There was a problem attempting to sync data with Fabrikam Cloud." +
						          " Check your internet connection and please try again.";

						await UIHelper.ShowAlertAsync("Data Sync Failed", msg, "OK");

						ThreadHelper.Forget(ClosePageAsync());
					}
				}
				finally
				{
					UpdateButtonState();
				}
			}
		}

		private async Task AttemptLoginAsync()
		{
			await ThreadHelper.RunOnMainThreadAsync(async () =>
			{
				var mgr = DefaultServiceLocator.Get<ICloudManager>();
				await mgr.LoginAsync();
			});
		}

		private async Task OnClearNameAsync()
		{
			SessionName = null;
			await NoOp.Task();
		}

		private async Task OnCancelAsync()
		{
			if (IsBusy) return;

			await ClosePageAsync();
		}

		private async Task SaveAsync()
		{
			// The model is captured once so the whole save works on the same session even if Model
			// changes.
			var model = Model;
			if (model == null) return;

			if (IsBusy)
			{
				return;
			}

			// The busy context is created here but disposed inside the background task, so the
			// page stays busy for the whole save.
			var context = BeginBusy("");

			UpdateButtonState();

			await ThreadHelper.RunOnBackgroundThread(async () =>
			{
				var reload = false;
				using (context)
				{
					try
					{
						try
						{
							var manager = DefaultServiceLocator.Get<SessionManager>();
							var athlete = DefaultServiceLocator.Get<AthleteProfileManager>().Current;

							// The name falls back from the trimmed entry to the model's current
							// name, then to a default from the manager; an entry of "  " keeps
							// "Recording #3".
							var name = (SessionName ?? "").Trim();
							if (string.IsNullOrWhiteSpace(name))
							{
								name = model.Name;
							}
							if (string.IsNullOrWhiteSpace(name))
							{
								name = await manager.GetDefaultSessionNameAsync(athlete);
							}

							model.Name = name ?? string.Empty;

							await model.CompleteSessionAsync();

							var result = await model.SaveAsync();
							if (result)
							{
								await ClosePageAsync(true, true, true);
							}
							else
							{
								await UIHelper.ShowAlertAsync("Save Failed #1", "Unexpected error, Please try again. ", "OK");
							}
						}
						catch (EntityStaleException)
						{
							await UIHelper.ShowAlertAsync("Save Failed #2",
								"Unexpected error, session needs to be reloaded. Please try again.", "OK");
							
							reload = true;
						}
						catch (Exception ex)
						{
							await UIHelper.ShowAlertAsync("Save Failed #3", "Unexpected error, Please try again. " + ex.Message, "OK");
							// After the alert the exception is rethrown; the finally block still
							// refreshes the buttons.
							throw;
						}
					}
					finally
					{
						UpdateButtonState();
					}
				}

				// This runs after the busy scope is disposed, because ReLoadSessionAsync returns
				// at once while IsBusy is set.
				if (reload)
				{
					await ReLoadSessionAsync();
				}
			});
		}

		private async Task DeleteAsync()
		{
			var model = Model;
			if (model == null) return;

			// The user answers the confirmation before the busy check runs.
			if (!await ConfirmDelete()) return;

			if (IsBusy)
			{
				return;
			}

			var reload = false;
			using (BeginBusy(""))
			{
				UpdateButtonState();

				try
				{
					try
					{
						var manager = DefaultServiceLocator.Get<SessionManager>();

						// The session is completed and saved first, and deleted only if the save
						// returns true; a false result closes nothing and shows no alert.
						await model.CompleteSessionAsync();

						var result = await model.SaveAsync();
						if (result)
						{
							await model.DeleteAsync();
							await ClosePageAsync(true);
						}
					}
					catch (EntityStaleException)
					{
						await UIHelper.ShowAlertAsync("Delete Failed",
							"Unexpected error, session needs to be reloaded. Please try again.", "OK");
						reload = true;
					}
					catch (Exception e)
					{
						Log.Error("failed to delete session from finish page: " + e.Message, e);

						// The alert is not awaited, so the busy scope ends without waiting for the
						// dialog.
						ThreadHelper.Forget(UIHelper.ShowAlertAsync("Delete Failed",
							"Unexpected error, Please try again.", "OK"));
					}
				}
				finally
				{
					UpdateButtonState();
				}
			}

			if (reload)
			{
				await ReLoadSessionAsync();
			}
		}

		private async Task<bool> ConfirmDelete()
		{
			const string okText = "Delete";

			var result = await UIHelper
				.ShowAlertAsync("Delete Recording", $"Are you sure you want to delete '{Model?.Name}'?",
					null,
					okText,
					"Cancel",
					true
				);

			// Only choosing the Delete button confirms; any other result means no deletion.
			return result == okText;
		}

		private async Task<bool> ConfirmFinish()
		{
			var completeText = "Save and Finish";

			var result = await UIHelper
				.ShowAlertAsync("Finish Recording", $"Are you sure you want save and finish '{Model?.Name}'?",
					null,
					completeText,
					"Cancel",
					true
				);

			return result == completeText;
		}

		/// <summary>
		/// Close this page
		/// </summary>
		/// <param name="clearCurrentSession">if true clear current session otherwise just navigate away without clearing data</param>
		/// <param name="gotoSessionsPage">if true navigate to sessions page after closing</param>
		private async Task ClosePageAsync(bool clearCurrentSession = false, bool showSavedAlert = false,
			bool gotoSessionsPage = false)
		{
			await ThreadHelper.RunOnMainThreadAsync(async () =>
			{
				// Clearing drops the current session, if any, and sends ShowRecordTabEvent with 0.
				if (clearCurrentSession)
				{
					var mgr = DefaultServiceLocator.Get<SessionManager>();
					if (mgr.CurrentSession != null)
					{
						await mgr.UpdateCurrent(null);
					}

					MessageHelper.Send(new ShowRecordTabEvent(0));
				}

				if (showSavedAlert)
				{
					await UIHelper.ShowAlertAsync("Saved", "Session saved successfully", "OK");
				}

				// The modal is popped only after any saved alert has been dismissed.
				await NavigationUtil.PopModalAsync(Navigation);

				if (gotoSessionsPage)
				{
					await NavigationUtil.ShowSessionsTab();
				}
			}, false);
		}

		public override void PageDisappearing()
		{
			base.PageDisappearing();

			// After disposal, ReLoadSessionAsync returns without doing anything.
			Dispose();
		}

		public override void OnInvalidateIsBusy()
		{
			base.OnInvalidateIsBusy();
			
			UpdateButtonState();
		}

		#endregion
	}
}
