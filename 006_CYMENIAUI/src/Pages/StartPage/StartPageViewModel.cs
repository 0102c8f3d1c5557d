/*
 * Runs the start-up sequence of setup steps. The constructor builds a fixed list of six steps and,
 * without awaiting, advances to the first incomplete one. GotoNextStepAsync begins that step,
 * makes it current and highlights the first visible step from there on. When no step is
 * incomplete, or SkipCommand runs, EndStartPage turns off the startup pages, checks on a
 * background thread whether data migration is needed and then replaces the root page on the main
 * thread.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.MigrateDataPage;
using CYMENIA.UI.Pages.StartPage.Steps;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.StartPage
{
	public class StartPageViewModel : PageViewModel<object>
	{
		private StepViewModel _currentStep;
		private ObservableCollection<StepViewModel> _steps;

		public StartPageViewModel()
			: base(null)
		{
			SkipCommand = new BaseCommand(() =>
			{
				EndStartPage();
			});

			Steps = new ObservableCollection<StepViewModel>(new List<StepViewModel>()
			{
				new StepViewModel(this),
				new StepSetupCloudViewModel(this),
				new StepSetupUserProfileViewModel(this),
				new StepViewModel(this),
				new StepSetupDevicesViewModel(this),
				new StepStartWorkoutViewModel(this)
			});

			// A constructor cannot await, so the first step is started without waiting for it.
			ThreadHelper.Forget(GotoNextStepAsync());
		}

		public IBaseCommand SkipCommand { get; }

		public StepViewModel CurrentStep
		{
			get => _currentStep;
			// Only the previous step loses its highlight here; GotoNextStepAsync sets the new one.
			private set
			{
				if (_currentStep != null && _currentStep != value)
				{
					_currentStep.IsHighlighted = false;
				}

				SetProperty(ref _currentStep, value);
			}
		}

		public ObservableCollection<StepViewModel> Steps
		{
			get => _steps;
			private set => SetProperty(ref _steps, value);
		}

		/// <summary>
		/// Example: step 0 complete, step 1 incomplete but invisible, step 2 visible: step 1 is
		/// begun and made current, steps 0 and 1 lose their highlight, step 2 is highlighted and
		/// the loop stops. Only one step is begun per call.
		/// </summary>
		public async Task GotoNextStepAsync()
		{
			var _done = false;
			for (var i = 0; i < Steps.Count(); i++)
			{
				if (!_done && !Steps[i].IsComplete)
				{
					var nextStep = Steps[i];

					await nextStep.OnBeginStepAsync();
					CurrentStep = nextStep;

					_done = true;
				}

				if (Steps[i].IsVisible && _done)
				{
					Steps[i].IsHighlighted = true;
					break;
				}
				else
				{
					Steps[i].IsHighlighted = false;
				}
			}

			if (!_done)
			{
				EndStartPage();
			}
		}

		private void EndStartPage()
		{
			// The busy context is disposed inside the background task, so the page stays busy
			// until the migration check ends.
			var context = BeginBusy("");

			ThreadHelper.RunOnBackgroundThread(async () =>
			{
				using (context)
				{
					var migrateData =
						new MigrateDataViewModel(MigrateDataMode.None, MigrateDataCompletionAction.UpdateRootPage, true);

					var migrateRequired = false;

					try
					{
						var config = ConfigurationManager.Current;
						config.ShowStartupPages = false;
						await ConfigurationManager.SaveAsync();

						migrateRequired = await migrateData.IsRequiredAsync();
					}
					catch (System.Exception e)
					{
						Log.Error(e.ToString(), e);
					}
					finally
					{
						// Navigation runs even if saving the configuration fails; migrateRequired
						// then stays false and the default root page is shown.
						ThreadHelper.RunOnMainThread(() =>
						{
							if (migrateRequired)
							{
								NavigationUtil.ShowAsRootPage(new MigrateDataPage.MigrateDataPage(migrateData));
							}
							else
							{
								NavigationUtil.ShowDefaultRootPage();
							}
						});
					}
				}
			});
			
			// The steps are cleared at once, before the background work finishes.
			Steps.Clear();
			CurrentStep = null;
		}
	}
}
