using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Local;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Message;
using CYMENIA.UI.Pages.AthleteProfilePage;
using CYMENIA.UI.Pages.ManageDevicesPage;
using CYMENIA.UI.Pages.RootPage;
using CYMENIA.UI.Pages.SettingsPage;
using CYMENIA.UI.Pages.StartPage.Steps;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;


namespace CYMENIA.UI.Pages.StartPage
{
    /// <summary>
    /// Provides access to UI Binding Logic/Accessors for the <see cref="StartPage"/> class.
    /// </summary>
    public class StartPageViewModel : PageViewModel<object>
    {
        #region Construction/Destruction

        /// <summary>
        /// Creates a new instance of the <see cref="StartPageViewModel"/> class.
        /// </summary>
        public StartPageViewModel()
        {
            SkipCommand = new BaseCommand(()=>
            {
                EndStartPage();
            });

            // The order matters: GotoNextStepAsync walks these in sequence and begins the first
            // incomplete step.
            Steps =
                new ObservableCollection<StepViewModel>(
                    new List<StepViewModel>() {
                        new StepViewModel(this),
                        new StepSetupUserProfileViewModel(this),
                        new StepViewModel(this),
                        new StepSetupDevicesViewModel(this),
                        new StepStartWorkoutViewModel(this)
                    }); // Obtain steps;
            // The first step is started from the constructor without being awaited, so bindings
            // can see CurrentStep still null.
            ThreadHelper.Forget(GotoNextStepAsync());
        }

        #endregion

        #region Fields

        private IBaseCommand _skipCommand;
        private StepViewModel _currentStep;
        private ObservableCollection<StepViewModel> _steps;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the skip command.
        /// </summary>
        public IBaseCommand SkipCommand
        {
            get { return _skipCommand; }
            set { SetProperty(ref _skipCommand, value); }
        }

        /// <summary>
        /// Gets or sets the current step.
        /// </summary>
        public StepViewModel CurrentStep
        {
            get { return _currentStep; }
            private set
            {
                // Only the outgoing step is unhighlighted here. GotoNextStepAsync highlights the
                // new one.
                if (_currentStep != null && _currentStep != value)
                {
                    _currentStep.IsHighlighted = false;
                }
                SetProperty(ref _currentStep, value);
            }
        }

        /// <summary>
        /// Gets a list of the steps collection.
        /// </summary>
        public ObservableCollection<StepViewModel> Steps
        {
            get => _steps;
            private set => SetProperty(ref _steps, value);
        }
        #endregion

        #region Methods

        /// <summary>
        /// Called when the page has been launched.
        /// </summary>
        public async Task GotoNextStepAsync()
        {
            // If every step is already complete, no step is begun and the start page ends.
            bool isFirst = false;

            int i = 0;
            while (i < Steps.Count())
            {
                // The first incomplete step is begun and made current. The highlight goes to the
                // first visible step from there on. For example, with step 0 complete, step 1
                // incomplete but hidden, and step 2 visible: step 1 becomes current, step 2 is
                // highlighted, and steps 0 and 1 are unhighlighted.
                if (!isFirst && !Steps[i].IsComplete)
                {
                    // First active step.
                    var next = Steps[i];
                    await next.OnBeginStepAsync();
                    CurrentStep = next;
                    isFirst = true;
                }

                // First visible active step.
                if (Steps[i].IsVisible && isFirst)
                {
                    Steps[i].IsHighlighted = true;
                    break;
                }

                Steps[i].IsHighlighted = false;
                
                i++;
            }

            // No steps, end start page :)
            if (!isFirst)
                EndStartPage();
        }

        /// <summary>
        /// Called to close the start page.
        /// </summary>
        private void EndStartPage()
        {
            // The configuration save is not awaited and its failures are only logged. The main
            // page is replaced below regardless.
            ThreadHelper.RunOnBackgroundThread(async () =>
            {
                try
                {
                    // Remember that we don't want to show start up screen anymore
                    ConfigurationManager config = ConfigurationManager.Current;
                    config.ShowStartupPages = false;

                    // Save to storage
                    await ConfigurationManager.SaveAsync();
                }
                catch (Exception e)
                {
                    Log.Error(e.ToString(), e);
                }
            });

            // Cleanup
            Steps.Clear();
            CurrentStep = null;

            // Check for data migration requirement
            JsonDataMigration migration = new JsonDataMigration();
            // When a data migration is required, the migration page inside a NavigationPage
            // replaces the root page as the main page.
            if (migration.IsMigrationRequired)
            {
                // Migrate data instead
                Xamarin.Forms.Application.Current.MainPage = new NavigationPage(new MigrateDataPage.MigrateDataPage());
            }
            else
            {
                // Set new primary page
                Xamarin.Forms.Application.Current.MainPage = new RootPage.RootPage();
            }
        }

        #endregion
    }
}
