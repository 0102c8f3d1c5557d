using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.OS;
using CYMENIA.Cloud;
using CYMENIA.Cloud.Internal;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Local.SQLite;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.DataAccess.Sync.Internal;
using CYMENIA.IO.Bluetooth;
using CYMENIA.IO.Bluetooth.Simulated;
using CYMENIA.IO.Devices;
using CYMENIA.Services;
using CYMENIA.Threading;
using CYMENIA.Util;
using Xunit;

namespace CYMENIA.Tests.Core
{
    /// <summary>Tests that start the app core share DefaultServiceLocator, so they run alone.</summary>
    [CollectionDefinition("Core", DisableParallelization = true)]
    public class CoreCollection
    {
    }

    /// <summary>
    /// The app core as MainActivity and VO2Application join it, for a user who is not signed in,
    /// over app storage in a folder of its own: a UI thread pumped as the host does (Forms.Init,
    /// ThreadHelper), the services in DefaultServiceLocator, the configuration loaded, then the
    /// current organization and athlete chosen as VO2Application.OnStart does. Starting again over
    /// the same folder after DisposeAsync is an app restart.
    /// </summary>
    internal sealed class CoreServices : IAsyncDisposable
    {
        private static readonly List<string> s_leftovers = new List<string>();
        private readonly Thread _main;
        private readonly Logger _previousLogger = Log.Logger;
        private volatile bool _stopping;
        private bool _disposed;

        static CoreServices()
        {
            AppDomain.CurrentDomain.ProcessExit += (sender, e) => {
                lock (s_leftovers)
                    s_leftovers.ForEach(DeleteFolder);
            };
        }

        private static void DeleteFolder(string path)
        {
            try
            {
                if (Directory.Exists(path))
                    Directory.Delete(path, true);
            }
            catch (IOException)
            {
            }
        }

        private CoreServices(string root)
        {
            Root = root;
            HostEnvironment.AppDir = root;
            Log.Logger = new Logger(() => System.Environment.CurrentManagedThreadId, new ErrorLog(Errors));
            Looper.UnhandledException += OnUnhandledException;
            using var ready = new ManualResetEventSlim();
            _main = new Thread(() => {
                Looper.PrepareMainLooper();
                Xamarin.Forms.Forms.Init(new Android.App.Application(), null);
                ThreadHelper.Initialize();
                ready.Set();
                while (!_stopping)
                    Looper.MainLooper.RunOnce(TimeSpan.FromMilliseconds(20));
            }) { Name = "main", IsBackground = true };
            _main.Start();
            ready.Wait();
        }

        /// <summary>Errors the app logged and exceptions thrown on the UI thread during this run.</summary>
        public List<string> Errors { get; } = new List<string>();

        private void OnUnhandledException(Exception ex)
        {
            lock (Errors)
                Errors.Add("UI thread: " + ex);
        }

        /// <summary>App storage ($CYMENIA_APP_DIR); a new temp folder unless given.</summary>
        public string Root { get; }

        public OrganizationManager Organizations => DefaultServiceLocator.Get<OrganizationManager>();
        public AthleteProfileManager Athletes => DefaultServiceLocator.Get<AthleteProfileManager>();
        public SessionManager Sessions => DefaultServiceLocator.Get<SessionManager>();
        public DeviceCentral Devices => DefaultServiceLocator.Get<DeviceCentral>();

        public static async Task<CoreServices> StartAsync(string root = null)
        {
            var core = new CoreServices(root ?? Path.Combine(Path.GetTempPath(), "cymenia-core-" + Guid.NewGuid().ToString("N")));
            try
            {
                await core.RegisterAndStartAsync();
                return core;
            }
            catch
            {
                await core.DisposeAsync();
                throw;
            }
        }

        private async Task RegisterAndStartAsync()
        {
            MessageHelper.Initialize(new Messages());
            DefaultServiceLocator.Register<IEventManagerFactory>(() => new EventManagerFactory());
            DefaultServiceLocator.Register<IDeviceTimerFactory>(() => new DeviceTimerFactory());
            DefaultServiceLocator.Register<IFileSystemService>(() => new FileSystemService());
            DefaultServiceLocator.Register<ICloudManager>(() => new DisabledCloudManager());
            DefaultServiceLocator.Register<DBProvider>(() => new DBProvider(DefaultServiceLocator.Get<ICloudManager>()));
            DefaultServiceLocator.Register<IDataSyncManager>(() => new DataSyncManager(DefaultServiceLocator.Get<ICloudManager>(), new DefaultSyncManagerConfiguration()));
            DefaultServiceLocator.Register<OrganizationManager>(() => new OrganizationManager(
                DefaultServiceLocator.Get<IOrganizationDataAccessProvider>(), DefaultServiceLocator.Get<IEntityAccessProvider>(), DefaultServiceLocator.Get<IDataSyncManager>()));
            DefaultServiceLocator.Register<AthleteProfileManager>(() => new AthleteProfileManager(DefaultServiceLocator.Get<OrganizationManager>(),
                DefaultServiceLocator.Get<IAthleteDataAccessProvider>(), DefaultServiceLocator.Get<IEntityAccessProvider>(),
                DefaultServiceLocator.Get<IDataSyncManager>(), DefaultServiceLocator.Get<IEventManagerFactory>()));
            DefaultServiceLocator.Register<SessionManager>(() => new SessionManager(DefaultServiceLocator.Get<AthleteProfileManager>(),
                DefaultServiceLocator.Get<ISessionDataAccessProvider>(), DefaultServiceLocator.Get<IEntityAccessProvider>(), DefaultServiceLocator.Get<IDataSyncManager>()));
            DefaultServiceLocator.Register<DeviceSettingsManager>(() => new DeviceSettingsManager());
            DefaultServiceLocator.Register<IBluetoothCentral>(() => new SimulatedBluetoothCentral());
            DefaultServiceLocator.Register<DeviceCentral>(() => new DeviceCentral(
                DefaultServiceLocator.Get<IBluetoothCentral>(), false, DefaultServiceLocator.Get<DeviceSettingsManager>()));
            // VO2Application.RegisterDataProviders
            DefaultServiceLocator.Register<IEntityAccessProvider>(() => new DBEntityAccessProvider(DefaultServiceLocator.Get<DBProvider>()));
            DefaultServiceLocator.Register<IOrganizationDataAccessProvider>(() => new DBOrganizationDataAccessProvider(DefaultServiceLocator.Get<DBProvider>(),
                DefaultServiceLocator.Get<IDataSyncManager>(), DefaultServiceLocator.Get<IEntityAccessProvider>() as DBEntityAccessProvider));
            DefaultServiceLocator.Register<IAthleteDataAccessProvider>(() => new DBAthleteDataAccessProvider(DefaultServiceLocator.Get<DBProvider>(),
                DefaultServiceLocator.Get<IDataSyncManager>(), DefaultServiceLocator.Get<IOrganizationDataAccessProvider>() as DBOrganizationDataAccessProvider,
                DefaultServiceLocator.Get<IEntityAccessProvider>() as DBEntityAccessProvider));
            DefaultServiceLocator.Register<ISessionDataAccessProvider>(() => new DBSessionDataAccessProvider(DefaultServiceLocator.Get<DBProvider>(),
                DefaultServiceLocator.Get<IDataSyncManager>(), DefaultServiceLocator.Get<IOrganizationDataAccessProvider>() as DBOrganizationDataAccessProvider,
                DefaultServiceLocator.Get<IAthleteDataAccessProvider>() as DBAthleteDataAccessProvider,
                DefaultServiceLocator.Get<IEntityAccessProvider>() as DBEntityAccessProvider));

            // VO2Application.OnStart
            await ConfigurationManager.LoadAsync();
            await DefaultServiceLocator.InitializeAsync();
            var config = ConfigurationManager.Current;
            var athleteId = config.CurrentUserIdentification;
            var org = await Organizations.LoadAsync(config.CurrentOrganizationIdentification);
            if (org == null)
            {
                await Organizations.SetupDefaultOfflineOrganizationAsync();
                return;
            }
            await Organizations.UpdateCurrent(org);
            await Athletes.UpdateCurrent(await Athletes.LoadAsync(org, athleteId));
        }

        /// <summary>
        /// Turns the simulated devices on (as the debug settings do) and connects one the way the
        /// devices page does (a user connect); returns it once DeviceCentral lists it as connected.
        /// </summary>
        public async Task<IDevice> ConnectSimulatedAsync<T>() where T : IDevice
        {
            ConfigurationManager.Current.SimulateDevicesEnabled = true;
            var device = Devices.GetDevices().OfType<T>().Single();
            device.Connect(true);
            Assert.True(await WaitUntilAsync(() => Devices.GetConnectedDevices().Contains(device)), "device not connected");
            return device;
        }

        /// <summary>
        /// The session as the store holds it now, null while it is not stored: a fresh load through
        /// the session data access provider, bypassing the manager's current session.
        /// </summary>
        public async Task<Session> LoadStoredAsync(Athlete athlete, string sessionId)
        {
            var store = (DBSessionDataAccessProvider)DefaultServiceLocator.Get<ISessionDataAccessProvider>();
            var context = new SyncEntityContext(athlete.OrganizationIdentifier, athlete.Identification);
            // LoadAsync would store a blank session for an id it does not know.
            if (await store.MetaProvider.GetEntityAsync(context, sessionId) == null || await store.DataProvider.GetEntityAsync(context, sessionId) == null)
                return null;
            return await store.LoadAsync(Sessions, athlete, sessionId);
        }

        /// <summary>
        /// Loads the stored session until it meets the condition (the saves run in the background,
        /// meta before data); the last one loaded when 10 s pass first.
        /// </summary>
        public async Task<Session> WaitForStoredAsync(Athlete athlete, string sessionId, Func<Session, bool> condition)
        {
            Session stored = null;
            await WaitUntilAsync(async () => (stored = await LoadStoredAsync(athlete, sessionId)) != null && condition(stored));
            Assert.NotNull(stored);
            return stored;
        }

        public static Task<bool> WaitUntilAsync(Func<bool> condition) => WaitUntilAsync(() => Task.FromResult(condition()));

        /// <summary>True once the condition holds, false when 10 s pass first.</summary>
        public static async Task<bool> WaitUntilAsync(Func<Task<bool>> condition)
        {
            var end = DateTime.UtcNow + TimeSpan.FromSeconds(10);
            while (!await condition())
            {
                if (DateTime.UtcNow > end)
                    return false;
                await Task.Delay(50);
            }
            return true;
        }

        /// <summary>
        /// Ends the run as a killed app would: devices stop, the database closes and the UI thread
        /// ends; what is in the folder stays. The folder is removed unless keepFiles.
        /// </summary>
        public async ValueTask DisposeAsync() => await DisposeAsync(false);

        public async ValueTask DisposeAsync(bool keepFiles)
        {
            if (_disposed)
                return;
            _disposed = true;
            try
            {
                if (DefaultServiceLocator.IsRegistered<DeviceCentral>())
                {
                    foreach (var device in Devices.GetDevices())
                        await device.StopRecordingAsync();
                }
                var connection = DefaultServiceLocator.Get<DBProvider>()?.Connection;
                if (connection != null)
                    await connection.CloseAsync();
            }
            finally
            {
                _stopping = true;
                _main.Join();
                Looper.UnhandledException -= OnUnhandledException;
                Log.Logger = _previousLogger;
                // Later tests find the default app folder again. The loaded configuration stays
                // (ConfigurationManager cannot drop it), so its late saves go to this run's folder,
                // which is removed again when the process exits.
                if (ConfigurationManager.Current != null)
                    ConfigurationManager.Current.SimulateDevicesEnabled = false;
                DefaultServiceLocator.Register<IFileSystemService>(() => new FileSystemService { Folder = Path.Combine(Root, "files") });
                HostEnvironment.AppDir = null;
                if (!keepFiles)
                {
                    lock (s_leftovers)
                        s_leftovers.Add(Root);
                    DeleteFolder(Root);
                }
            }
        }

        private sealed class ErrorLog : ILogAppender
        {
            private readonly List<string> _errors;

            public ErrorLog(List<string> errors) => _errors = errors;

            public string StringEntry(LogLevel logLevel, string message, int threadId) => logLevel + ": " + message;

            public void Log(LogLevel logLevel, string message, int threadId = -1, Exception exception = null)
            {
                if (logLevel == LogLevel.Error)
                    lock (_errors)
                        _errors.Add(message + (exception == null ? "" : " " + exception));
            }
        }

        /// <summary>AndroidFileSystemService: the app's files folder as PCLStorage gives it (or Folder).</summary>
        private sealed class FileSystemService : IFileSystemService
        {
            public string Folder { get; init; }

            public string ApplicationDataFolder => Folder ?? PCLStorage.FileSystem.Current.LocalStorage.Path;
        }

        /// <summary>The UI's DefaultDeviceTimerFactory: timers on the UI thread.</summary>
        private sealed class DeviceTimerFactory : IDeviceTimerFactory
        {
            public void StartTimer(TimeSpan interval, Func<bool> callback) => Xamarin.Forms.Device.StartTimer(interval, callback);
        }

        private sealed class EventManagerFactory : IEventManagerFactory
        {
            public IEventManager Create() => new EventManager();
        }

        private sealed class EventManager : IEventManager
        {
            private readonly Dictionary<string, Delegate> _handlers = new Dictionary<string, Delegate>();

            public void AddEventHandler(Delegate handler, string eventName = "")
            {
                lock (_handlers)
                    _handlers[eventName] = Delegate.Combine(_handlers.GetValueOrDefault(eventName), handler);
            }

            public void RemoveEventHandler(Delegate handler, string eventName = "")
            {
                lock (_handlers)
                    _handlers[eventName] = Delegate.Remove(_handlers.GetValueOrDefault(eventName), handler);
            }

            public void RaiseEvent(object sender, object eventArgs, string eventName)
            {
                Delegate handlers;
                lock (_handlers)
                    handlers = _handlers.GetValueOrDefault(eventName);
                handlers?.DynamicInvoke(sender, eventArgs ?? EventArgs.Empty);
            }

            public void RaiseEvent(string eventName) => RaiseEvent(null, null, eventName);
        }

        /// <summary>The host's message bus: each message goes to the subscribers of its type.</summary>
        private sealed class Messages : IMessageHelperDelegate
        {
            private readonly List<(object Subscriber, Type Type, Delegate Callback)> _subscriptions = new List<(object, Type, Delegate)>();

            public void Send<TMessage>(TMessage message, object sender)
            {
                List<Action<object, TMessage>> callbacks;
                lock (_subscriptions)
                    callbacks = _subscriptions.Where(x => x.Type == typeof(TMessage)).Select(x => (Action<object, TMessage>)x.Callback).ToList();
                foreach (var callback in callbacks)
                    callback(sender, message);
            }

            public void Subscribe<TMessage>(object subscriber, Action<object, TMessage> callback)
            {
                lock (_subscriptions)
                    _subscriptions.Add((subscriber, typeof(TMessage), callback));
            }

            public void Unsubscribe<TMessage>(object subscriber)
            {
                lock (_subscriptions)
                    _subscriptions.RemoveAll(x => x.Subscriber == subscriber && x.Type == typeof(TMessage));
            }
        }
    }
}
