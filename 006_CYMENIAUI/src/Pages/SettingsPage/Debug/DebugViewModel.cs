/*
 * Backs a debug settings screen, binding commands and toggles to maintenance actions on the app's
 * local databases, auth tokens and configuration. The toggles write straight into the shared
 * configuration and start a save without awaiting it. The export commands close a database
 * connection, zip the database file in memory and hand the zip to the share sheet. Import and
 * clear close the connection, replace or delete the file for the current environment and user,
 * reset the connection and choose an organization again. Import, clear and migrate also refuse to
 * run while a session is active. A second view model lists a display name and colour for each
 * measurement type.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using CYMENIA.Cloud;
using CYMENIA.Common.Plot;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Local.SQLite;
using CYMENIA.Data.Email;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.MigrateDataPage;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.SettingsPage.Debug
{
    public class DebugViewModel : PageViewModel<Object>
    {
        /// <summary>
        /// Passes null as the page model; each command wraps one private handler below.
        /// </summary>
        public DebugViewModel() :
            base(null)
        {
            ExportMemfaultCommand = new AsyncCommand(async x => await OnExportMemfaultDatabaseAsync()); 
            ExportDatabaseCommand = new AsyncCommand(async x => await OnExportDatabaseAsync());
            ImportDatabaseCommand = new AsyncCommand(async x => await OnImportplaceholderDatabaseAsync()); 
            ClearDatabaseCommand = new AsyncCommand(async x => await OnClearDatabaseAsync()); 
            MigrateJsonToDatabaseCommand = new AsyncCommand(async x => await OnMigrateJsonToDatabaseAsync()); 
            // Both token commands share one handler, and its flags choose the token: (true, false)
            // clears only the access token, (false, true) only the refresh token.
            ClearAccessTokenCommand = new AsyncCommand(async x => await OnClearAccessTokenAsync(true, false)); 
            ClearRefreshTokenCommand = new AsyncCommand(async x => await OnClearAccessTokenAsync(false, true)); 
            ForceCrashCommand = new BaseCommand(() => OnForceCrash()); 
            MeasurementColorsCommand = new BaseCommand(() => OnMeasurementColorsCommand());
        }

        public IBaseCommand ExportMemfaultCommand { get; set; }
        public IBaseCommand ExportDatabaseCommand { get; set; }
        public IBaseCommand ImportDatabaseCommand { get; set; }
        public IBaseCommand ClearDatabaseCommand { get; set; }
        public IBaseCommand MigrateJsonToDatabaseCommand { get; set; }
        public IBaseCommand ClearAccessTokenCommand { get; set; }
        public IBaseCommand ClearRefreshTokenCommand { get; set; }
        public IBaseCommand ForceCrashCommand { get; set; }
        public IBaseCommand MeasurementColorsCommand { get; set; }

        /// <summary>
        /// Each toggle reads and writes the shared configuration directly; the save is started but
        /// not awaited, so the setter returns before saving finishes.
        /// </summary>
        public Boolean SimulateBluetoothEnabled
        {
            get => ConfigurationManager.Current.SimulateBluetoothEnabled;
            set
            {
                ConfigurationManager.Current.SimulateBluetoothEnabled = value;
                ThreadHelper.Forget(ConfigurationManager.SaveAsync());
            }
        }

        public Boolean SimulateDevicesEnabled
        {
            get => ConfigurationManager.Current.SimulateDevicesEnabled;
            set
            {
                ConfigurationManager.Current.SimulateDevicesEnabled = value;
                ThreadHelper.Forget(ConfigurationManager.SaveAsync());
            }
        }

        public Boolean SendMemfaultData
        {
            get => ConfigurationManager.Current.SendMemfaultData;
            set
            {
                ConfigurationManager.Current.SendMemfaultData = value;
                ThreadHelper.Forget(ConfigurationManager.SaveAsync());
            }
        }

        /// <summary>
        /// Name of the embedded database resource that import copies over the current database
        /// file.
        /// </summary>
        private const String PLACEHOLDER_DB_NAME = "debug-placeholder.db";

        private async Task OnExportMemfaultDatabaseAsync()
        {
            // Returns at once if another busy operation is running, so two exports cannot overlap.
            if (IsBusy)
            {
                return;
            }

            // The using statement takes the whole try/catch as its body, so the busy scope ends
            // only after any error alert has been queued.
            using (BeginBusy())
            try
            {
                var emailSender = DefaultServiceLocator.Get<ISessionEmailHelper>();
                var database = DefaultServiceLocator.Get<MemfaultDBProvider>();

                // The connection is closed before the file is opened for reading.
                await database.Connection.CloseAsync();

                var filename = database.GetDatabaseFileName();
                var path = await database.GetDatabaseFolderPathAsync();

                // Holds the zip in memory; leaveOpen true keeps the stream usable after the
                // archive is disposed, and that disposal is what writes the zip's central
                // directory.
                var stream = new MemoryStream();
                
                // The usings dispose in reverse order: file, then entry stream, then archive, so
                // the entry is complete before the archive is finalised.
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (var entryStream = archive.CreateEntry(filename).Open())
                using (var fs = File.Open(Path.Combine(path, filename), FileMode.Open, FileAccess.Read))
                {
                    fs.CopyTo(entryStream);
                }

                // Rewinds so the temporary file is written from the start of the zip rather than
                // from its end.
                stream.Position = 0;

                // The shared file takes the database file name plus .zip, so a file named a.db is
                // shared as a.db.zip.
                await UIHelper.ShowShareFile(emailSender.CreateTemporaryFile(filename + ".zip", stream, false));
            }
            catch (Exception ex)
            {
                // Only the exception message is shown, and the alert is not awaited, so the
                // handler finishes without waiting for it to be dismissed.
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", ex.Message));
            }
        }

        /// <summary>
        /// Same steps as the first export, but for the main database provider.
        /// </summary>
        private async Task OnExportDatabaseAsync()
        {
            if (IsBusy)
            {
                return;
            }

            using (BeginBusy())
            try
            {
                var emailSender = DefaultServiceLocator.Get<ISessionEmailHelper>();
                var database = DefaultServiceLocator.Get<DBProvider>();

                await database.Connection.CloseAsync();

                // Passing null for both arguments here differs from the current environment and
                // current user used by import and clear, so this may name a different file.
                var filename = database.GetDatabaseFileName(null, null);
                var path = await database.GetDatabaseFolderPathAsync();

                var stream = new MemoryStream();
                
                using (var archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (var entryStream = archive.CreateEntry(filename).Open())
                using (var fs = File.Open(Path.Combine(path, filename), FileMode.Open, FileAccess.Read))
                {
                    fs.CopyTo(entryStream);
                }

                stream.Position = 0;

                await UIHelper.ShowShareFile(emailSender.CreateTemporaryFile(filename + ".zip", stream, false));
            }
            catch (Exception ex)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", ex.Message));
            }
        }

        private async Task OnImportplaceholderDatabaseAsync()
        {
            if (IsBusy)
            {
                return;
            }

            // Refuses to replace the database during an active session; in that case the busy
            // scope is never entered.
            if (DefaultServiceLocator.Get<SessionManager>().HasCurrentSession)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "End your session first"));
                return;
            }

            using (BeginBusy())
            try
            {
                var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
                var database = DefaultServiceLocator.Get<DBProvider>();
                var orgManager = DefaultServiceLocator.Get<OrganizationManager>();
                // The current organization is cleared both before the connection closes and again
                // after the reset, and then the first organization in the new file is selected or
                // one is created.
                await orgManager.UpdateCurrent(null);

                await database.Connection.CloseAsync();

                // The file is named for the current environment and the current user; the placeholder
                // overwrites exactly that file.
                var filename = database.GetDatabaseFileName(DeploymentEnvironmentProvider.Current, cloudManager.CurrentUser);
                var path = await database.GetDatabaseFolderPathAsync();

                using (var placeholder = ResourceHelper.LoadResourceStream(ResourceHelper.ResourceType.Database, PLACEHOLDER_DB_NAME))
                using (var fileStream = File.Open(Path.Combine(path, filename), FileMode.Create, FileAccess.ReadWrite))
                {
                    await placeholder.CopyToAsync(fileStream);
                }

                // The reset comes after the copy so that the connection then works against the new
                // file.
                await database.ResetConnectionAsync();

                await orgManager.UpdateCurrent(null);
                await orgManager.SelectFirstOrCreate(false);

                // If no organization could be chosen and no user is logged in, an offline default
                // organization is set up.
                if (orgManager.Current == null && !cloudManager.IsLoggedIn)
                {
                    await orgManager.SetupDefaultOfflineOrganizationAsync();
                }
            }
            catch (Exception ex)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", ex.Message));
            }
        }

        private async Task OnClearDatabaseAsync()
        {
            if (IsBusy)
            {
                return;
            }

            if (DefaultServiceLocator.Get<SessionManager>().HasCurrentSession)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "End your session first"));
                return;
            }

            using (BeginBusy())
            try
            {
                var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
                var database = DefaultServiceLocator.Get<DBProvider>();

                await database.Connection.CloseAsync();

                var filename = database.GetDatabaseFileName(DeploymentEnvironmentProvider.Current, cloudManager.CurrentUser);
                var path = await database.GetDatabaseFolderPathAsync();
                
                // File.Delete does not throw when the file is already missing, so clearing twice
                // in a row does not raise an error here.
                File.Delete(Path.Combine(path, filename));

                await database.ResetConnectionAsync();

                // Unlike import, only the current organization is cleared; nothing is selected
                // before the offline fallback check.
                var orgManager = DefaultServiceLocator.Get<OrganizationManager>();
                await orgManager.UpdateCurrent(null);

                if (orgManager.Current == null && !cloudManager.IsLoggedIn)
                {
                    await orgManager.SetupDefaultOfflineOrganizationAsync();
                }
            }
            catch (Exception ex)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", ex.Message));
            }
        }

        private async Task OnMigrateJsonToDatabaseAsync()
        {
            if (IsBusy)
            {
                return;
            }

            if (DefaultServiceLocator.Get<SessionManager>().HasCurrentSession)
            {
                ThreadHelper.Forget(UIHelper.ShowAlertAsync("Error", "End your session first"));
                return;
            }

            // Here the busy scope covers only building the migration page and setting it as the
            // root; the handler does not wait for the migration itself.
            using (BeginBusy())
            {
                var model = new MigrateDataViewModel(MigrateDataMode.ForceLegacyJsonMigration, MigrateDataCompletionAction.UpdateRootPage, checkRequired: false);
                var page = new MigrateDataPage.MigrateDataPage(model);

                NavigationUtil.ShowAsRootPage(page);
            }

            // This is the method's only await, so the handler still completes as an async Task for
            // AsyncCommand.
            await NoOp.Task();
        }

        /// <summary>
        /// Has no busy or session check; the cloud manager clears whichever tokens the flags
        /// select.
        /// </summary>
        private async Task OnClearAccessTokenAsync(Boolean accessToken, Boolean refreshToken)
        {
            var cloudManager = DefaultServiceLocator.Get<ICloudManager>();
            await cloudManager.DebugClearAccessTokenAsync(accessToken, refreshToken);
        }

        private void OnForceCrash()
        {
            // Nothing catches this here, so it propagates to whatever invokes the command.
            throw new InvalidOperationException("force crash");
        }

        private void OnMeasurementColorsCommand()
        {
            // Pushes the colours page modally on this page's navigation without awaiting the push.
            ThreadHelper.Forget(NavigationUtil.PushModalAsync(Navigation, new MeasurementColorsPage()));
        }
    }

    public class MeasurementColorsPageViewModel : BaseTypes.BaseObservableObject
    {
        public MeasurementColorsPageViewModel()
        {
            Items = new System.Collections.Generic.List<ItemViewModel>();
            
            // Builds one item per enum value, in the order Enum.GetValues returns them, which is
            // sorted by underlying value.
            foreach (var measurement in Enum.GetValues(typeof(Common.Data.MeasurementType)))
            {
                // Every colour is looked up for the Default channel, so the list shows only that
                // channel's colours.
                var rgbaColor = Common.Data.TypeExtensions.MeasurementTypeColors.Color(Common.Data.MeasurementIdentifier.Create(Common.Data.MeasurementChannel.Default, (Common.Data.MeasurementType)measurement));
                
                // The components are cast to Int32, so FromRgba's integer overload reads them on a
                // 0 to 255 scale; for example, 255, 0, 0, 255 gives opaque red, and any fractional
                // part is truncated.
                var itemViewModel = new ItemViewModel
                {
                    Name = Common.Data.TypeExtensions.MeasurementTypeNames.DisplayName((Common.Data.MeasurementType) measurement),
                    Color = Xamarin.Forms.Color.FromRgba((Int32)rgbaColor.Red, (Int32)rgbaColor.Green, (Int32)rgbaColor.Blue, (Int32)rgbaColor.Alpha)
                };
                
                Items.Add(itemViewModel);
            }
        }
        
        /// <summary>
        /// Filled once in the constructor; a plain List raises no change notifications, so later
        /// edits would not reach a bound view.
        /// </summary>
        public System.Collections.Generic.List<ItemViewModel> Items { get; }

        /// <summary>
        /// Plain data holder for one row, with no change notification.
        /// </summary>
        public class ItemViewModel
        {
            public String Name { get; set; }
            
            public Xamarin.Forms.Color Color { get; set; }
        }
    }
}
