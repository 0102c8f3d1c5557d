/*
 * Runs a list of data jobs behind a busy screen and then moves the app to its next root page. The
 * constructor picks the jobs from the mode, and InitializeAsync initializes each one in turn.
 * Perform runs the jobs in order and skips any that report themselves not required, unless the
 * check is turned off. Jobs report progress through OnProgress, which becomes the busy text. When
 * the jobs finish, or a local migration is cancelled, ShowNextPage disposes them and shows the
 * start page or the default root page.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using CYMENIA.Util;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Local;
using CYMENIA.Services.Memfault;

namespace CYMENIA.UI.Pages.MigrateDataPage
{
    public class MigrateDataViewModel : ViewModels.ViewModel, IDataMigrationProgress
    {
        MigrateDataCompletionAction _completeAction;
        List<DataMigration> _workItems;
        DataMigration _currentItem;
        /// <summary>
        /// When false, Perform runs every job without asking IsRequiredAsync.
        /// </summary>
        bool _checkRequired = true;

        public MigrateDataViewModel(
            MigrateDataMode mode = MigrateDataMode.None,
            MigrateDataCompletionAction completeAction = MigrateDataCompletionAction.UpdateRootPage,
            bool checkRequired = true)
        {
            _checkRequired = checkRequired;
            _completeAction = completeAction;

            _workItems = new List<DataMigration>();
            switch (mode)
            {
                case MigrateDataMode.LocalDataMigration:
                    _workItems.Add(new LocalDataMigration());
                    break;
                case MigrateDataMode.ForceLegacyJsonMigration:
                    _workItems.Add(new JsonDataMigration());
                    break;
                case MigrateDataMode.ProcessMemfaultChunks:
                    _workItems.Add(new MemfaultSendChunksJob());
                    break;
                // No mode, or any unlisted one, runs the full set in this order: legacy JSON
                // migration, database cleanup, in-progress session cleanup, then sending Memfault
                // chunks.
                case MigrateDataMode.None:
                default:
                    _workItems.Add(new JsonDataMigration());
                    _workItems.Add(new DatabaseCleanup());
                    _workItems.Add(new InProgressSessionCleanupJob());
                    _workItems.Add(new MemfaultSendChunksJob());
                    break;
            }

            // The first job is current before Perform starts, which lets the local-migration page
            // read its totals from CurrentItem.
            _currentItem = _workItems.FirstOrDefault();
        }

        public async Task InitializeAsync()
        {
            foreach (var item in _workItems)
            {
                await item.InitializeAsync();
            }
        }

        public DataMigration CurrentItem { get { return _currentItem; } }

        /// <summary>
        /// True as soon as any job reports it is required; later jobs are not asked.
        /// </summary>
        public async Task<bool> IsRequiredAsync()
        {
            foreach (var workItem in _workItems)
            {
                if (await workItem.IsRequiredAsync())
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Builds the busy text from up to three lines: the current job's name, the detail and a
        /// count. For example, detail "Athletes" with current 3 and total 10 gives the job name,
        /// "Athletes" and "3 of 10". The default -1 values leave the count out.
        /// </summary>
        public void OnProgress(string detail, int current = -1, int total = -1)
        {
            var message = "";
            if (_currentItem != null)
                message = _currentItem.Name + "\n";

            if (!string.IsNullOrEmpty(detail))
                message += detail + "\n";

            if (current > 0 && total > 0)
                message += $"{current} of {total}";

            this.BusyDetails = message;
        }

        public async Task Perform()
        {
            if (this.IsBusy)
                return;

            using (this.BeginBusy(""))
            {
                await this.BusyDelay();
                try
                {
                    foreach (var migrationJob in _workItems)
                    {
                        // A job that throws is logged and the loop moves on, so one failure does
                        // not stop the later jobs.
                        try
                        {
                            using (this.BeginBusy("Updating..."))
                            {
                                // Set inside the nested busy scope so progress messages from this
                                // job carry its name.
                                _currentItem = migrationJob;
                                await this.BusyDelay();

                                // With the check turned off every job runs; otherwise each job
                                // decides through IsRequiredAsync.
                                var performMigration = !_checkRequired;
                                if (!performMigration)
                                    performMigration = await migrationJob.IsRequiredAsync();

                                if (performMigration)
                                    await migrationJob.Perform(this);

                                _currentItem = null;
                            }
                        }
                        catch (Exception e)
                        {
                            Log.Error("error durtion migration. " + e.Message, e);
                        }
                    }
                }
                finally
                {
                    // Runs even if the loop throws, so leaving this page follows once Perform gets
                    // past the busy check.
                    await this.BusyDelay();
                    //The migration complete.
                    this.ShowNextPage();
                }
            }
        }

        public void PerformInNewPage()
        {
            // Reuses this view model, with its jobs and settings, on a new root page.
            NavigationUtil.ShowAsRootPage(new MigrateDataPage(this));
        }

        /// <summary>
        /// Disposes and clears all jobs first, so they cannot run again. Then, on the main thread,
        /// it optionally shows a completion alert and makes the start page root when startup pages
        /// are configured, else the default root page.
        /// </summary>
        public void ShowNextPage()
        {
            foreach (var workItem in _workItems)
            {
                workItem.Dispose();
            }
            _workItems.Clear();

            ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                if (_completeAction == MigrateDataCompletionAction.ShowComfirmationAndUpdateRootPage)
                {
                    await UIHelper.ShowAlertAsync(
                        "",
                        "Process Completed",
                        "OK", null, null, false);
                }

                //Continue on main event.
                var config = ConfigurationManager.Current;
                if (config != null && config.ShowStartupPages)
                {
                    NavigationUtil.ShowAsRootPage(new StartPage.StartPage());
                }
                else
                {
                    NavigationUtil.ShowDefaultRootPage();
                }
            }, true));
        }
    }
}
