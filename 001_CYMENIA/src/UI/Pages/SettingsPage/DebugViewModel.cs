/*
 * Backs a debug settings page whose commands export, replace or delete the local database file,
 * switch the app to a data migration page, clear stored cloud tokens, force a crash and open a
 * colors page. The database commands share one pattern: they return at once while IsBusy is set,
 * they close the connection before touching the file, and they clear IsBusy in finally. The
 * commands that replace or delete data, or switch to migration, also refuse to run during an
 * active session. Errors become alerts that are not awaited. The two simulation toggles write
 * straight into the current configuration and start a background save.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using CYMENIA.Cloud;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Local;
using CYMENIA.Data.DataAccess.Local.SQLite;
using CYMENIA.Data.Email;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.SettingsPage
{
    public class DebugViewModel : PageViewModel<Object>
    {
        #region public interface

        public DebugViewModel()
            : base(null)
        {
            // Every async command ignores its parameter x and only calls its handler.
            ExportDatabaseCommand = new AsyncCommand((x) => OnExportDatabaseAsync());
            ImportDatabaseCommand = new AsyncCommand((x) => OnImportplaceholderDatabaseAsync());
            ClearDatabaseCommand = new AsyncCommand((x) => OnClearDatabaseAsync());
            MigrateJsonToDatabaseCommand = new AsyncCommand((x) => OnMigrateJsonToDatabaseAsync());
            // The two token commands share one handler and differ only in the flags, which pick
            // the access token or the refresh token.
            ClearAccessTokenCommand = new AsyncCommand((x) => OnClearAccessTokenAsync(true, false));
            ClearRefreshTokenCommand = new AsyncCommand((x) => OnClearAccessTokenAsync(false, true));
            ForceCrashCommand = new BaseCommand(OnForceCrash);
            MeasurementColorsCommand = new BaseCommand(OnMeasurementColorsCommand);
        }
        public IBaseCommand ExportDatabaseCommand { get; set; }
        public IBaseCommand ImportDatabaseCommand { get; set; }
        public IBaseCommand ClearDatabaseCommand { get; set; }
        public IBaseCommand MigrateJsonToDatabaseCommand { get; set; }
        public IBaseCommand ClearAccessTokenCommand { get; set; }
        public IBaseCommand ClearRefreshTokenCommand { get; set; }
        public IBaseCommand ForceCrashCommand { get; set; }
        public IBaseCommand MeasurementColorsCommand { get; set; }

        public Boolean SimulateBluetoothEnabled
        {
            get
            {
                return ConfigurationManager.Current.SimulateBluetoothEnabled;
            }
            set
            {
                ConfigurationManager.Current.SimulateBluetoothEnabled = value;
                // The save is handed to ThreadHelper.Forget, so the setter returns without waiting
                // for the configuration to be written.
                ThreadHelper.Forget(ConfigurationManager.SaveAsync());
            }
        }

        public Boolean SimulateDevicesEnabled
        {
            get
            {
                return ConfigurationManager.Current.SimulateDevicesEnabled;
            }
            set
            {
                ConfigurationManager.Current.SimulateDevicesEnabled = value;
                ThreadHelper.Forget(ConfigurationManager.SaveAsync());
            }
        }

        #endregion

        #region private

        private async Task OnExportDatabaseAsync()
        {
            // Re-entry guard: a second tap while an export is still running returns at once
            // instead of starting another copy.
            if (IsBusy)
                return;
            IsBusy = true;

            try
            {
                ISessionEmailHelper emailSender = DefaultServiceLocator.Get<ISessionEmailHelper>();
                DBProvider database = DefaultServiceLocator.Get<DBProvider>();

                // The connection is closed first so the database file is not being written while
                // it is copied into the archive.
                await database.Connection.CloseAsync();
                // The same file name serves to open the file on disk, to name the single zip entry
                // and, with ".zip" added, to name the temporary file.
                String filename = database.GetDatabaseFileName(null);
                String folderPath = await database.GetDatabaseFolderPathAsync();

                // we send the backup zipped
                MemoryStream archiveStream = new MemoryStream();
                // leaveOpen is true, so disposing the archive writes the zip's central directory
                // but leaves archiveStream open for the rewind and copy below.
                using (System.IO.Compression.ZipArchive archive = new System.IO.Compression.ZipArchive(archiveStream, System.IO.Compression.ZipArchiveMode.Create, true))
                {
                    using (Stream targetStream = archive.CreateEntry(filename).Open())
                    using (Stream sourceStream = System.IO.File.Open(System.IO.Path.Combine(folderPath, filename), System.IO.FileMode.Open, System.IO.FileAccess.Read))
                    {
                        sourceStream.CopyTo(targetStream);
                    }
                }
                // Rewind so the temporary file receives the whole archive from its first byte, not
                // from the end of the written data.
                archiveStream.Position = 0;
                String tempFileName = emailSender.CreateTemporaryFile(filename + ".zip", archiveStream);

                // The system share sheet gets the temporary zip file, and the user chooses where
                // to send it.
                await Share.RequestAsync(new ShareFileRequest { File = new ShareFile(tempFileName) });
            }
            catch (Exception ex)
            {
                // The alert is not awaited, so finally clears IsBusy straight away.
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", ex.Message));
            }
            finally
            {
                IsBusy = false;
            }
        }
        private async Task OnImportplaceholderDatabaseAsync()
        {
            if (IsBusy)
                return;
            // Replacing the database while a session is active is refused, and the user is told to
            // end the session first.
            if (DefaultServiceLocator.Get<SessionManager>().HasCurrentSession)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "End your session first"));
                return;
            }
            IsBusy = true;

            try
            {
                DBProvider database = DefaultServiceLocator.Get<DBProvider>();
                await database.Connection.CloseAsync();
                String filename = database.GetDatabaseFileName(null);
                String folderPath = await database.GetDatabaseFolderPathAsync();
                // FileMode.Create truncates an existing database file, so the embedded placeholder
                // database replaces its contents entirely.
                using (Stream placeholder = ResourceHelper.LoadResourceStream(ResourceHelper.ResourceType.Database, "debug-placeholder.db"))
                using (System.IO.FileStream fileStream = System.IO.File.Open(System.IO.Path.Combine(folderPath, filename), System.IO.FileMode.Create, System.IO.FileAccess.ReadWrite))
                {
                    await placeholder.CopyToAsync(fileStream);
                }
                // The connection is reset after the file swap so later queries use the new file.
                // The current organization is then cleared so a default offline one can be set up
                // on the new data.
                await database.ResetConnectionAsync();
                DefaultServiceLocator.Get<OrganizationManager>().UpdateCurrent(null);

                // initial data is irrelevant, can skip updating it. Just setup default organization
                await DefaultServiceLocator.Get<OrganizationManager>().SetupDefaultOfflineOrganizationAsync();
            }
            catch (Exception ex)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", ex.Message));
            }
            finally
            {
                IsBusy = false;
            }
        }
        private async Task OnClearDatabaseAsync()
        {
            if (IsBusy)
                return;
            if (DefaultServiceLocator.Get<SessionManager>().HasCurrentSession)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "End your session first"));
                return;
            }
            IsBusy = true;

            try
            {
                DBProvider database = DefaultServiceLocator.Get<DBProvider>();
                await database.Connection.CloseAsync();
                String filename = database.GetDatabaseFileName(null);
                // The file is deleted while the connection is closed. ResetConnectionAsync then
                // reconnects, and the default offline organization is set up again, as in the
                // import command.
                System.IO.File.Delete(System.IO.Path.Combine(await database.GetDatabaseFolderPathAsync(), filename));
                await database.ResetConnectionAsync();
                DefaultServiceLocator.Get<OrganizationManager>().UpdateCurrent(null);

                // setup default offline organization
                await DefaultServiceLocator.Get<OrganizationManager>().SetupDefaultOfflineOrganizationAsync();
            }
            catch (Exception ex)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", ex.Message));
            }
            finally
            {
                IsBusy = false;
            }
        }
        private async Task OnMigrateJsonToDatabaseAsync()
        {
            if (IsBusy)
                return;
            if (DefaultServiceLocator.Get<SessionManager>().HasCurrentSession)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "End your session first"));
                return;
            }
            IsBusy = true;

            try
            {
                // Destroy current hierarchy
                Application app = Application.Current;
                JsonDataMigration migration = new JsonDataMigration();
                CYMENIA.UI.Pages.MigrateDataPage.MigrateDataPage page = new CYMENIA.UI.Pages.MigrateDataPage.MigrateDataPage();
                app.MainPage = new NavigationPage(page);
                // This one-way binding copies the migration page's Title to the root page, so the
                // title follows any change the page makes.
                app.MainPage.SetBinding(Page.TitleProperty, new Binding("Title", BindingMode.OneWay, source: page));
            }
            catch (Exception ex)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", ex.Message));
            }
            finally
            {
                IsBusy = false;
            }

            await Task.FromResult(true);
        }
        private async Task OnClearAccessTokenAsync(Boolean accessToken, Boolean refreshToken)
        {
            // The flags pass straight to the cloud manager: the access-token command sends (true,
            // false) and the refresh-token command sends (false, true).
            await DefaultServiceLocator.Get<ICloudManager>().DebugClearAccessTokenAsync(accessToken, refreshToken);
        }
        private void OnForceCrash()
        {
            // Throws an InvalidOperationException every time the command runs, and this handler
            // does not catch it.
            throw new InvalidOperationException("force crash");
        }
        private void OnMeasurementColorsCommand()
        {
            // The push task is not awaited, so the handler returns before the modal page is shown.
            Navigation.PushModalAsync(new CYMENIA.UI.Pages.SettingsPage.MeasurementColorsPage());
        }


        #endregion
    }
}
