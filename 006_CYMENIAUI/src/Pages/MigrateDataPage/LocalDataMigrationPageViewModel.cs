/*
 * Drives the page that asks which organization local data belongs to before a local migration
 * runs. It reads athlete and session counts from the migration item held by the parent
 * MigrateDataViewModel and loads organizations for selection. On confirm, it makes the chosen
 * organization current and hands off to the parent's migration page. On cancel, it sets the
 * migration's one-time flag and skips ahead. Each action returns early while another is busy.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Windows.Input;
using CYMENIA.Util;
using CYMENIA.Threading;
using CYMENIA.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data.DataAccess.Local;
using CYMENIA.UI.Controls;

namespace CYMENIA.UI.Pages.MigrateDataPage
{
    public class LocalDataMigrationPageViewModel : ViewModels.ViewModel
    {
        MigrateDataViewModel _migrateViewModel;
        OrganizationViewModel _organizationSelected;

        public LocalDataMigrationPageViewModel(MigrateDataViewModel migrateViewModel)
        {
            _migrateViewModel = migrateViewModel;

            // The cast throws if the parent's current item is not a LocalDataMigration; the
            // parent's local-migration mode makes that migration its first and only job.
            this.AthleteTotal = this.GetDataMigration().AthleteTotal;
            this.SessionTotal = this.GetDataMigration().SessionTotal;

            this.PerformCommand = new AsyncCommand(this.OnPerformAsync);
            this.CancelCommand = new AsyncCommand(this.OnCancelAsync);
        }

        public ICommand PerformCommand { get; }
        public ICommand CancelCommand { get; }

        public int AthleteTotal { get; }
        public int SessionTotal { get; }

        LocalDataMigration GetDataMigration()
        {
            return (LocalDataMigration)_migrateViewModel.CurrentItem;
        }

        public OrganizationViewModel SelectedOrganization
        {
            get { return _organizationSelected; }
            set { this.SetProperty(ref _organizationSelected, value); }
        }

        /// <summary>
        /// Returns an empty list when the view model is busy or loading fails; the error is logged,
        /// not rethrown.
        /// </summary>
        public async Task<IList<OrganizationViewModel>> LoadOrganizationsAsync()
        {
            var list = new List<OrganizationViewModel>();
            if (this.IsBusy)
                return list;

            using (this.BeginBusy(""))
            {
                try
                {
                    await this.BusyDelay();

                    var models = await DefaultServiceLocator.Get<OrganizationManager>()
                        .GetAllAsync();
                    list.AddRange(models.Select(x => new OrganizationViewModel(x)));
                }
                catch (Exception exc)
                {
                    Log.Error("Error during load organization list.", exc);
                }
            }

            return list;
        }

        async Task OnPerformAsync()
        {
            if (this.SelectedOrganization == null || this.SelectedOrganization.Organization == null)
                return;

            if (this.IsBusy)
                return;

            using (this.BeginBusy(""))
            {
                // Awaited before the hand-off, so the new current organization is set before the
                // migration page is shown.
                await DefaultServiceLocator.Get<OrganizationManager>()
                    .UpdateCurrent(this.SelectedOrganization.Organization);

                //Start migration.
                _migrateViewModel.PerformInNewPage();
            }

            await NoOp.Task();
        }

        async Task OnCancelAsync()
        {
            if (this.IsBusy)
                return;

            using (this.BeginBusy(""))
            {
                // Sets the one-time flag before ShowNextPage, which disposes every job, this
                // migration included.
                await this.GetDataMigration().SetOneTimeFlagAsync(true);

                //Stop migration.
                _migrateViewModel.ShowNextPage();
            }
        }
    }
}
