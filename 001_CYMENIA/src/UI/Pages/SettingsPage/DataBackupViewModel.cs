/*
 * Builds the settings page's data exports and restore. The constructor flag picks one of two
 * modes: exporting session reports as table files per athlete, or backing up and restoring the
 * whole app's data. Both exports fill an in-memory zip through ZipFileBackupManager (Begin,
 * entries, then End in a finally block), copy it to the cache directory and open the platform
 * share sheet. The shared IsBusy flag turns each operation into a no-op while another is running.
 * Export and restore also refuse to start while an unfinished session is being recorded.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Reporting;
using CYMENIA.Common.Reporting.Model;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Local.JSON;
using CYMENIA.Data.DataAccess.Local.SQLite;
using CYMENIA.Data.Model;
using CYMENIA.PDF;
using CYMENIA.Threading;
using CYMENIA.Util;
using Xamarin.Essentials;

namespace CYMENIA.UI.Pages.SettingsPage
{
    public class DataBackupViewModel : BaseObservableObject
    {
        /// <summary>
        /// Each operation sets this flag on entry and clears it in its finally block, so a second
        /// tap during a long export returns at once.
        /// </summary>
        private bool _isBusy;
        public ICommand ExportCommand { get; }
        public ICommand RestoreCommand { get; }
        /// <summary>
        /// Fixed at construction: in table mode only ExportCommand is set and RestoreCommand stays
        /// null.
        /// </summary>
        public bool ExportTablesMode { get; }
        /// <summary>
        /// These strings must match the cases in ConvertOptionToTableFormat, since anything else
        /// falls back to CSV.
        /// </summary>
        public List<string> TableFormats { get; } = new List<string>()
        {
            "CSV",
            "Excel XLSX"

        };
        private string _tableFormatSelected = "CSV";

        /// <summary>
        /// These strings must match the cases in ConvertOptionToAverageInterval, since an unlisted
        /// value such as "45s" becomes 30 seconds.
        /// </summary>
        public List<string> AverageDataIntervals { get; } = new List<string>()
        {
            "1s",
            "5s",
            "10s",
            "15s",
            "30s",
            "60s",
            "120s",
            "180s"

        };
        /// <summary>
        /// Stays null until the user picks an interval, and null converts to 30 seconds.
        /// </summary>
        private string _averageDataIntervalSelected;

        private AthleteViewModel _athleteSelected;
        private bool _includeAnalysisReport = true;

        /// <summary>
        /// The flag picks which export runs; restore is only wired up for the full-app backup mode.
        /// </summary>
        public DataBackupViewModel(bool exportTablesMode)
        {
            ExportTablesMode = exportTablesMode;
            if (ExportTablesMode)
            {
                ExportCommand = new AsyncCommand(x => OnExportTableDataAsync());
            }
            else
            {
                ExportCommand = new AsyncCommand(x => ExportAllAppAsync());
                RestoreCommand = new AsyncCommand(x => RestoreAllAppAsync());
            }
        }

        public bool IsBusy
        {
            get
            {
                return _isBusy;
            }

            set
            {
                this.SetProperty(ref _isBusy, value);
                // IsNotBusy is computed from IsBusy, so bindings on it only refresh through this
                // extra notification.
                this.RaisePropertyChanged(nameof(this.IsNotBusy));
            }
        }

        public string TableFormatSelected
        {
            get
            {
                return _tableFormatSelected;
            }

            set
            {
                this.SetProperty(ref _tableFormatSelected, value);
            }
        }

        public string AverageDataIntervalSelected
        {
            get
            {
                return _averageDataIntervalSelected;
            }

            set
            {
                this.SetProperty(ref _averageDataIntervalSelected, value);
            }
        }

        public AthleteViewModel AthleteSelected
        {
            get
            {
                return _athleteSelected;
            }

            set
            {
                this.SetProperty(ref _athleteSelected, value);
            }
        }

        public bool IncludeAnalysisReport
        {
            get
            {
                return _includeAnalysisReport;
            }

            set
            {
                this.SetProperty(ref _includeAnalysisReport, value);
            }
        }

        public bool IsNotBusy => !IsBusy;

        /// <summary>
        /// The result always starts with an entry wrapping a null athlete, which stands for all
        /// athletes. If loading fails, the error is logged and the entries added so far are
        /// returned.
        /// </summary>
        public async Task<IList<AthleteViewModel>> LoadAthletesAsync()
        {
            var list = new List<AthleteViewModel>();
            list.Add(new AthleteViewModel(null)); //entire list

            // While another operation runs, only the all-athletes entry is returned and nothing is
            // loaded.
            if (IsBusy)
            {
                return list;
            }
            IsBusy = true;

            try
            {
                var orgManager = DefaultServiceLocator.Get<OrganizationManager>();

                var athleteList = await DefaultServiceLocator.Get<AthleteProfileManager>().GetAllAsync(orgManager.Current);

                foreach (var a in athleteList)
                {
                    list.Add(new AthleteViewModel(a));
                }

            }
            catch (Exception ex)
            {
                Log.Error("Error during load athlete list.", ex);
            }
            finally
            {
                IsBusy = false;
            }

            return list;
        }

        private ReportItemFormat ConvertOptionToTableFormat(string option)
        {
            switch (option)
            {
                case "Excel XLSX":
                    return ReportItemFormat.XLSX;
                // The default label shares this branch with "CSV", so a null or unknown option
                // gives CSV.
                default:
                case "CSV":
                    return ReportItemFormat.CSV;
            }
        }

        /// <summary>
        /// Maps a label to seconds, for example "15s" to 15. A null, empty or unlisted label gives
        /// 30, which replaces the default of 1 in ExportTableDataAsync whenever the UI starts the
        /// export.
        /// </summary>
        private int ConvertOptionToAverageInterval(string option)
        {
            int dataProcessingIntervalSeconds = 30;
            if (string.IsNullOrEmpty(option))
            {
                return dataProcessingIntervalSeconds;
            }

            switch (option)
            {
                case "180s":
                    return 180;

                case "120s":
                    return 120;

                case "60s":
                    return 60;

                case "30s":
                    return 30;

                case "15s":
                    return 15;

                case "10s":
                    return 10;

                case "5s":
                    return 5;

                case "1s":
                    return 1;

                default:
                    return dataProcessingIntervalSeconds;
            }
        }

        /// <summary>
        /// Returns false, after an alert, only when a current session exists and is not complete.
        /// With no session at all it returns true.
        /// </summary>
        private async Task<bool> CheckActiveSessionAsync()
        {
            var sessionManager = DefaultServiceLocator.Get<SessionManager>();

            if (sessionManager.HasCurrentSession && !sessionManager.CurrentSession.IsComplete)
            {
                await UIHelper.ShowAlertAsync("Session Recording Active", "Finish the current session, then try again.");
                return false;
            }

            return true;
        }

        private async Task ExportAllAppAsync()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                if (!await CheckActiveSessionAsync())
                {
                    return;
                }//active session

                // The database, user files and session files each write their own entries into the
                // same archive, in this order.
                var providers = new List<IBackupProvider>();

                providers.Add(DefaultServiceLocator.Get<DBProvider>());
                providers.Add(new FileUserDataAccessProvider());
                providers.Add(new FileSessionDataAccessProvider(SessionSaveType.Normal));

                var data = new MemoryStream();

                var backUpManager = new ZipFileBackupManager();

                // Begin must come before any provider writes. End runs in finally so the archive
                // is closed even if a provider throws; that exception then reaches the outer catch
                // and nothing is shared.
                backUpManager.Begin(data);

                try
                {
                    foreach (var provider in providers)
                    {
                        await provider.PerformBackupAsync(backUpManager);
                    }
                }
                finally
                {
                    backUpManager.End();
                }

                await ShareStreamAsFile("vo2-backup.zip", data);
            }
            catch (Exception Ex)
            {
                Log.Error("Error during data backup", Ex);
                // The alert is not awaited, so IsBusy is cleared without waiting for the user to
                // dismiss it.
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Unexpected Error!", Ex.Message));
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Puts the files of a backup made by ExportAllAppAsync back: entries at the zip's root are
        /// the database folder's files, the others lie under the app data folder as named.
        /// </summary>
        private async Task RestoreAllAppAsync()
        {
            if (IsBusy)
            {
                return;
            }
            IsBusy = true;

            try
            {
                if (!await CheckActiveSessionAsync())
                {
                    return;
                }//active session

                // Cancel gives an empty string.
                var zipPath = await UIHelper.ShowInputBoxAsync("Restore Data", "Path of the backup file (vo2-backup.zip):", "Restore", "Cancel");
                // A path that is only whitespace also aborts before anything is closed.
                if (string.IsNullOrWhiteSpace(zipPath))
                {
                    return;
                }

                var database = DefaultServiceLocator.Get<DBProvider>();
                var orgManager = DefaultServiceLocator.Get<OrganizationManager>();
                var athleteManager = DefaultServiceLocator.Get<AthleteProfileManager>();

                // Nothing may point at rows of the replaced database.
                await orgManager.UpdateCurrent(null);
                // Both connections are closed before their files can be overwritten by the
                // extraction below.
                await database.Connection.CloseAsync();
                await DefaultServiceLocator.Get<MemfaultDBProvider>().Connection.CloseAsync();

                var appRoot = DefaultServiceLocator.Get<IFileSystemService>().ApplicationDataFolder;
                var databaseFolder = await database.GetDatabaseFolderPathAsync();

                using (var zip = ZipFile.OpenRead(zipPath.Trim()))
                {
                    // Overwrite is on, so existing files are replaced; entries with folder parts
                    // recreate those folders under the app data folder.
                    zip.ExtractToDirectory(appRoot, true);
                    // An entry whose full name equals its name has no folder part, meaning it sits
                    // at the zip's root.
                    foreach (var entry in zip.Entries.Where(x => x.FullName == x.Name))
                    {
                        File.Move(Path.Combine(appRoot, entry.Name), Path.Combine(databaseFolder, entry.Name), true);
                    }
                }

                // The connection is reopened before the organization is selected, and the
                // organization before the athlete, because the athlete lookup uses the current
                // organization.
                await database.ResetConnectionAsync();
                await orgManager.SelectFirstOrCreate();
                await athleteManager.SelectFirstOrCreate(orgManager.Current);

                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Data Restored", "The backup was restored."));
            }
            catch (Exception Ex)
            {
                Log.Error("Error during data restore", Ex);
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Unexpected Error!", Ex.Message));
            }
            finally
            {
                IsBusy = false;
            }
        }

        private async Task OnExportTableDataAsync()
        {
            IEnumerable<Athlete> list = null;

            // When no athlete is chosen, or the chosen entry wraps null, list stays null and every
            // athlete is exported.
            if (AthleteSelected != null && AthleteSelected.Athlete != null)
            {
                list = new Athlete[] { AthleteSelected.Athlete };
            }

            int sessionCount = await ExportTableDataAsync(list, ConvertOptionToTableFormat(TableFormatSelected),
                                   ConvertOptionToAverageInterval(AverageDataIntervalSelected), IncludeAnalysisReport);

            // A count of zero gives no message. That covers being busy, an active recording, a
            // failure, and athletes without sessions.
            if (sessionCount > 0)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Data Export", $"{sessionCount} Sessions exported."));
            }
        }

        /// <summary>
        /// Writes entries as "athlete folder/report folder/item file". Returns how many sessions
        /// had every item written, or 0 when busy or when a recording is active.
        /// </summary>
        private async Task<int> ExportTableDataAsync(IEnumerable<Athlete> athleteList, ReportItemFormat tableFormat = ReportItemFormat.CSV, int averagingIntervalSeconds = 1,
            bool includeAnalysisReport = false)
        {
            var orgManager = DefaultServiceLocator.Get<OrganizationManager>();
            var athleteManager = DefaultServiceLocator.Get<AthleteProfileManager>();
            var sessionManager = DefaultServiceLocator.Get<SessionManager>();

            int totalSessionCount = 0;

            if (IsBusy)
            {
                return totalSessionCount;
            }
            IsBusy = true;

            try
            {
                if (!await CheckActiveSessionAsync())
                {
                    return totalSessionCount;
                }//active session

                // A null list means all athletes of the current organization.
                if (athleteList == null)
                {
                    athleteList = await athleteManager.GetAllAsync(orgManager.Current);
                }

                // itemCount runs across the whole export and is not reset per session, so fallback
                // item names stay distinct. athleteCount and sessionCount number the folders.
                int itemCount = 1;
                int athleteCount = 1;

                var data = new MemoryStream();

                var backUpManager = new ZipFileBackupManager();

                string appDetails = $"Aerolytics Studio Version: {AppInfo.VersionString} ";

                backUpManager.Begin(data);

                try
                {
                    //need consistent ordering for easier file viewing.
                    athleteList = athleteList.OrderBy(x => x.Name ?? "").ToList();

                    foreach (var athlete in athleteList)
                    {
                        string athleteName = FileUtil.MakeValidFileName(athlete.Name, "athlete-" + athlete.Identification);
                        // The number prefix keeps folders apart even when names repeat: two
                        // athletes named "Ann" give "1. Ann" and "2. Ann".
                        athleteName = $"{athleteCount++}. {athleteName}";

                        var sessionRecordList = await sessionManager.LoadAllMetaAsync(athlete);
                        // Sessions are sorted by start time, so session numbers follow the order
                        // in which they were recorded.
                        sessionRecordList = sessionRecordList.OrderBy(x => x.StartTime).ToList();

                        int sessionCount = 1;
                        foreach (var sessionRecord in sessionRecordList)
                        {
                            // A failing session is logged and skipped and is not counted. Entries
                            // it wrote before failing stay in the archive.
                            try
                            {
                                var session = await sessionManager.LoadAsync(athlete, sessionRecord);

                                if (session == null)
                                {
                                    // A session that does not load is skipped before sessionCount
                                    // is used, so numbering leaves no gap.
                                    continue;
                                }

                                var reportModeSession = new ReportingSessionModel(session.OrganizationForSession, athlete, session.Meta, session.Data);

                                var reportFactory = new DefaultReportFactory(DefaultServiceLocator.Get<IPdfFactory>(),
                                                                             DefaultServiceLocator.Get<IMeasurementPlotFactory>(),
                                                                             DefaultServiceLocator.Get<IReportImageFactory>(),
                                                                             DefaultServiceLocator.Get<IReportTranslationsProviderFactory>());

                                // One report is built per session, with the chosen table format,
                                // averaging interval and analysis option.
                                var report = reportFactory.Create(reportModeSession, appDetails, null, tableFormat, ConfigurationManager.Current.ReportLanguage, averagingIntervalSeconds,
                                                                 includeAnalysisReport, true, true);

                                string reportName = FileUtil.MakeValidFileName(report.Name, "session-" + session.Identification);
                                reportName = $"{sessionCount++}. {reportName}";

                                foreach (var reportItem in report.Items)
                                {
                                    string itemFileName = GenerateReportItemFileName(itemCount++, reportItem);

                                    string entryPath = athleteName + "/" + reportName + "/" + itemFileName;

                                    // Each item stream is disposed right after serialization,
                                    // before the next entry is started.
                                    using (var itemStream = await backUpManager.BeginItemAsync(entryPath))
                                    {
                                        reportItem.Serialize(itemStream);
                                    }
                                }

                                // Counted only after all of this session's items are written.
                                totalSessionCount++;
                            }
                            catch (Exception Ex)
                            {
                                Log.Error("failed to load session during export", Ex);
                            }
                        }//foreach session
                    }//foreach athlete
                }
                finally
                {
                    // End runs even if the loop throws, so the archive is closed before the error
                    // reaches the outer catch.
                    backUpManager.End();
                }

                await ShareStreamAsFile("vo2-export-data.zip", data);
            }
            catch (Exception Ex)
            {
                Log.Error("Error during data backup", Ex);
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Unexpected Error!", Ex.Message));
            }
            finally
            {
                IsBusy = false;
            }

            return totalSessionCount;
        }

        /// <summary>
        /// The extension is the format's enum name in lower case, for example XLSX becomes "xlsx".
        /// A null item name is replaced by the count and a dash, such as "7-", before the extension
        /// is added.
        /// </summary>
        private static string GenerateReportItemFileName(int count, IReportItem item)
        {
            var extension = item.Format.ToString().ToLowerInvariant();

            return FileUtil.MakeValidFileName(item.Name ?? $"{count}-", "") +
                   "." +
                   extension;
        }

        private async Task ShareStreamAsFile(string fileName, Stream data)
        {
            //reset the mem-stream before writing to file. it's been processed with ZipArchive so needs reset.
            data.Position = 0;

            // Always the same file name in the cache directory, so File.Create replaces the
            // previous export there.
            string path = Path.Combine(FileSystem.CacheDirectory, fileName);

            using (var fs = File.Create(path))
            {
                data.CopyTo(fs);
            }

            // The share request is only made after the file stream is closed, so the shared file
            // is complete.
            await Share.RequestAsync(new ShareFileRequest()
            {
                File = new ShareFile(path)
            });
        }

    }
}
