/*
 * Starts the Android app. It sets up crash reporting, initializes Xamarin.Forms and its plugins,
 * registers the app's services as factories in DefaultServiceLocator, and then loads
 * VO2Application. The activity also receives the Auth0 login callback, which OnNewIntent passes to
 * ActivityMediator. GetLocationCompatAsync runs the runtime permission flow:
 * HandlePermissionRequestAsync sends each request and waits on a shared TaskCompletionSource, and
 * OnRequestPermissionsResult completes it, so requests run one after another. IsLocationEnabled
 * separately reports whether the device's location services are switched on.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Net.Security;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Auth0.OidcClient;
using Google.Android.Material.Snackbar;
using MR.Gestures.Android;
using Plugin.CurrentActivity;
using Plugin.Permissions;
using CYMENIA.Analytics;
using CYMENIA.Cloud;
using CYMENIA.Cloud.Internal;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Common.Data.Protocols.Default;
using CYMENIA.Common.Plot;
using CYMENIA.Common.Plot.Scale;
using CYMENIA.Common.Reporting;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Local.SQLite;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.DataAccess.Sync.Internal;
using CYMENIA.Data.Email;
using CYMENIA.Data.Protocols;
using CYMENIA.IO.Bluetooth;
using CYMENIA.Android.IO.Bluetooth;
using CYMENIA.IO.Bluetooth.Simulated;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.Geo;
using CYMENIA.OxyPlot;
using CYMENIA.PDF;
using CYMENIA.Android.Data;
using CYMENIA.Android.Services;
using CYMENIA.Android.Services.Geo;
using CYMENIA.Android.UI;
using CYMENIA.Threading;
using CYMENIA.UI.Threading;
using CYMENIA.Util;
using CYMENIA.Services;
using CYMENIA.Services.Firmware;
using OxyPlot.Xamarin.Forms.Platform.Android;
using Xamarin;
using Sentry;
using Xamarin.Essentials;
using Xamarin.Forms;
using CYMENIA.UI;
using CYMENIA.UI.Analytics;
using CYMENIA.UI.Themes;
using FormsAppCompatActivity = Xamarin.Forms.Platform.Android.FormsAppCompatActivity;
using Thread = System.Threading.Thread;
using Manifest = Android.Manifest;
using Permission = Android.Content.PM.Permission;

namespace CYMENIA.Android
{
	[Activity (
		Label                       = "PeldeTix",
		Theme                       = "@style/MainTheme",
		MainLauncher                = true,
		LaunchMode                  = global::Android.Content.PM.LaunchMode.SingleTask,
		ConfigurationChanges        = global::Android.Content.PM.ConfigChanges.Orientation |
		                              global::Android.Content.PM.ConfigChanges.ScreenSize)]

	[IntentFilter(
		new [] {Intent.ActionView},
		DataPathPrefix = "/android/" + Constants.PackageName + "/callback",
		DataHost       = Constants.Auth0.Domain,
		DataScheme     = Constants.PackageName,
		Categories     = new[] {Intent.CategoryDefault, Intent.CategoryBrowsable})]
	public class MainActivity : FormsAppCompatActivity, ActivityCompat.IOnRequestPermissionsResultCallback
	{
		// Request codes tell this activity's own permission requests apart in
		// OnRequestPermissionsResult; any other code is passed on to the base class.
		private const int REQUEST_LOCATION_ID = 1039;
		private const int REQUEST_SCAN_ID     = 1041;
		private const int REQUEST_CONNECT_ID  = 1042;
		// Coarse location comes first because the permission checks look only at index 0 of this
		// array.
		private readonly string[] PermissionsLocation = {
			  Manifest.Permission.AccessCoarseLocation,
			  Manifest.Permission.AccessFineLocation
		};

		// This text appears both in the accept/cancel prompt and in the rationale dialog.
		private string permissionMessage = "This app collects location data to enable connecting to bluetooth devices,\n" +
			  "and optionally gps location tracking during your training sessions,\n" +
			  "even when the app is closed or not in use.\n\nYou may need to enable access to location data for this app in your the Android device settings.";

		// Shared by HandlePermissionRequestAsync, which creates and awaits it, and
		// OnRequestPermissionsResult, which completes it; only one request is outstanding at a
		// time.
		private TaskCompletionSource<bool> _tcsPermission;
		// The order matters: crash reporting comes first, then Forms and the plugins, then the
		// duplicate-launch check, then service registration, and LoadApplication comes last, after
		// every service it may resolve is registered.
		protected override void OnCreate (Bundle savedInstanceState)
		{
			// Sentry starts before anything else, so exceptions thrown later in startup are
			// reported.
			InitCrashReporting();
			base.OnCreate (savedInstanceState);
			// These layout resources must be set before LoadApplication builds the Forms
			// navigation UI.
			FormsAppCompatActivity.TabLayoutResource = Resource.Layout.tabs;
			FormsAppCompatActivity.ToolbarResource = Resource.Layout.toolbar;

			Forms.Init(this, savedInstanceState);
			FormsMaps.Init(this, savedInstanceState);
			PlotViewRenderer.Init();
			FFImageLoading.Forms.Platform.CachedImageRenderer.Init(true);
			CrossCurrentActivity.Current.Init(this, savedInstanceState);
			Xamarin.Essentials.Platform.Init(this, savedInstanceState);
			Settings.LicenseKey = "YOUR-MR-GESTURES-LICENSE-KEY";

			// A server certificate is accepted only when the SSL policy reports no errors.
			ServicePointManager.ServerCertificateValidationCallback += (o, certificate, chain, errors) => {
				return errors == SslPolicyErrors.None;
			};

			// If the launcher starts the app while a task already holds this activity, the new
			// instance closes at once and returns before any registration or UI loading.
			if (!IsTaskRoot)
			{
				Intent returnIntent  = Intent;
				string receivedAction = returnIntent.Action;

				if (returnIntent.HasCategory(Intent.CategoryLauncher) &&
				    receivedAction != null &&
				    receivedAction.Equals(Intent.ActionMain))
				{
					Finish();
					return;
				}
			}
			CrossCurrentActivity.Current.Activity = this;
			UIHelper.Initialize(new UIExtensionsDelegate(this));
			MessageHelper.Initialize (new MessageHelperDelegate());
			// IBluetoothCentral acts as a marker: if it is already registered, the activity has
			// been created before in this process, so the earlier registrations are kept rather
			// than added again.
			if (!DefaultServiceLocator.IsRegistered<IBluetoothCentral>())
			{
				DefaultServiceLocator.Register<IEventManagerFactory> (() => { return new DefaultEventManagerFactory (); });
				DefaultServiceLocator.Register<IDeviceTimerFactory> (() => { return new DefaultDeviceTimerFactory (); });
				DefaultServiceLocator.Register<IFileSystemService> (() => { return new AndroidFileSystemService (); });
				DefaultServiceLocator.Register<ISessionEmailHelper> (() => { return new SessionEmailHelper(); });
				// Analytics calls are given to a multiplexer built from a Sentry and a Firebase
				// analytics instance.
				DefaultServiceLocator.Register<CYMENIA.Analytics.IAnalytics> (() => { return new MultiplexAnalytics (new SentryAnalytics (),
				                                                                                       new Analytics.AndroidFirebaseAnalytics ()); });
				DefaultServiceLocator.Register<ITextHelper> (() => { return new TextHelper (); });
				DefaultServiceLocator.Register<IAppImageService> (() => { return new AndroidAppImageService (); });
				DefaultServiceLocator.Register<INumberParserService> (() => { return new DefaultNumberParserService(); });
				DefaultServiceLocator.Register<IPdfFactory> (() => { 
					return new AndroidPdfFactory(typeof(Constants).Assembly,"CYMENIA.Resources.Images."); });
				DefaultServiceLocator.Register<IReportTranslationsProviderFactory> (() => { 
					return new DefaultReportTranslationsFactory(typeof(Constants).Assembly,"CYMENIA.Resources.Translations."); });
				DefaultServiceLocator.Register<IReportImageFactory> (() => { 
					return new ReplacementReportImageFactory(); });
				DefaultServiceLocator.Register<IMeasurementPlotFactory> (() => { 
					return new CYMENIA.OxyPlot.DefaultPlotFactory(new DefaultMeasurementPlotScale()); });

				// The cloud manager is built with this activity instance, which the Auth0 login
				// flow runs from.
				DefaultServiceLocator.Register<ICloudManager> (() => { return new AndroidAuthZeroVO2CloudManager (this, new DefaultVO2CloudConfiguration ()); });
				// Every registration is a lambda, so dependencies are resolved only when Get is
				// called. Registration order does not matter, provided each dependency is
				// registered before the first Get.
				DefaultServiceLocator.Register<DBProvider>(() => { 
					ICloudManager cloudManager = DefaultServiceLocator.Get<ICloudManager> ();
					return new DBProvider (cloudManager); });
				DefaultServiceLocator.Register<IDataSyncManager>(() => {
					ICloudManager cloudManager = DefaultServiceLocator.Get<ICloudManager> (); 
					return new DataSyncManager(cloudManager, new DefaultSyncManagerConfiguration()); });
				DefaultServiceLocator.Register<OrganizationManager>(() => {
					IDataSyncManager syncManager = DefaultServiceLocator.Get<IDataSyncManager> ();
					IOrganizationDataAccessProvider dataAccess = DefaultServiceLocator.Get<IOrganizationDataAccessProvider> ();
					IEntityAccessProvider entityAccess = DefaultServiceLocator.Get<IEntityAccessProvider> ();
					return new OrganizationManager (dataAccess, entityAccess, syncManager); });
				DefaultServiceLocator.Register<AthleteProfileManager>(() => {
					OrganizationManager organizationManager = DefaultServiceLocator.Get<OrganizationManager> ();
					IDataSyncManager syncManager = DefaultServiceLocator.Get<IDataSyncManager> ();
					IAthleteDataAccessProvider dataAccess = DefaultServiceLocator.Get<IAthleteDataAccessProvider> ();
					IEntityAccessProvider entityAccess = DefaultServiceLocator.Get<IEntityAccessProvider> ();
					IEventManagerFactory evFactory = DefaultServiceLocator.Get<IEventManagerFactory> ();
					return new AthleteProfileManager (organizationManager, dataAccess, entityAccess, syncManager, evFactory); });
				// Resolving SessionManager resolves a chain of dependencies:
				// AthleteProfileManager, then OrganizationManager, then IDataSyncManager, then
				// ICloudManager.
				DefaultServiceLocator.Register<SessionManager>(() => {
					AthleteProfileManager athleteProfileManager = DefaultServiceLocator.Get<AthleteProfileManager> ();
					IDataSyncManager syncManager = DefaultServiceLocator.Get<IDataSyncManager> ();
					ISessionDataAccessProvider dataAccess = DefaultServiceLocator.Get<ISessionDataAccessProvider> ();
					IEntityAccessProvider entityAccess = DefaultServiceLocator.Get<IEntityAccessProvider> ();
					return new SessionManager (athleteProfileManager, dataAccess, entityAccess, syncManager); }); 
				DefaultServiceLocator.Register<SessionLiveDataManager>(() => {
					var sessionManager = DefaultServiceLocator.Get<SessionManager> ();
					return new SessionLiveDataManager (sessionManager); });
				DefaultServiceLocator.Register<ProtocolTrainerSyncService> (() => { return new ProtocolTrainerSyncService (); });
				DefaultServiceLocator.Register<DeviceSettingsManager> (() => { return new DeviceSettingsManager (); });

				DefaultServiceLocator.Register<IBluetoothCentral>(() => { 
					// The debug page's "Simulate Bluetooth" setting swaps in the simulated central
					// without changing any consumer; it is read once the configuration is loaded.
					bool useSimulatedBT = ConfigurationManager.Current.SimulateBluetoothEnabled;
					if (useSimulatedBT) {
						return new SimulatedBluetoothCentral ();
					}
					return new BluetoothCentral();
					});

				DefaultServiceLocator.Register<DeviceCentral>(() => { 
					IBluetoothCentral bluetoothCentral = DefaultServiceLocator.Get<IBluetoothCentral>(); 
					DeviceSettingsManager deviceSettingsManager = DefaultServiceLocator.Get<DeviceSettingsManager>();
					var powerOption = false;
					return new DeviceCentral(bluetoothCentral, powerOption, deviceSettingsManager); });

				DefaultServiceLocator.Register<VO2FirmwareUpdateService>(() => { 
					return new VO2FirmwareUpdateService(); });
				DefaultServiceLocator.Register<IProtocolPlanFactory>(() => { 
					return new DefaultProtocolPlanFactory(); });

				DefaultServiceLocator.Register<IEnvironmentService>(() => {
					return new AndroidEnvironmentService(); });
				DefaultServiceLocator.Register<IGeoLocationService>(() => {
					return new AndroidGeolocatorImplementation(); });
			}
			// LightTheme is passed in here as the application's theme.
			var uiApp = new VO2Application(new LightTheme());

			LoadApplication (uiApp);
		}
		
		// Configures Sentry and sets the scope level to Warning.
		private void InitCrashReporting()
		{
			SentryXamarin.Init(options => {
				// A DSN is required.  You can find yours under the "Client keys" section upon successful creation of a project in Sentry:
				options.Dsn         = "https://examplePublicKey@o0.ingest.sentry.io/0";
				options.Debug       = true;
				// A sample rate of 1.0 records every performance transaction.
				options.TracesSampleRate = 1.0;
				options.AddXamarinFormsIntegration();
				// OperationCanceledException is filtered out, so cancelled tasks are not reported
				// as crashes.
				options.AddExceptionFilterForType<OperationCanceledException>();
			});
			SentrySdk.ConfigureScope(scope => {
				scope.Level = SentryLevel.Warning;
			});
		}
		// The Auth0 redirect arrives here because of SingleTask and the intent filter. Its URL
		// goes to ActivityMediator, which ends the pending login.
		protected override async void OnNewIntent(Intent intent)
		{
			base.OnNewIntent(intent);
			ActivityMediator.Instance.Send (intent.DataString);
			await NoOp.Task ();
		}

		/// <summary>
		/// Handle <see cref="Activity.Stop"/> event
		/// </summary>
		protected override void OnStop()
		{
			base.OnStop();
		}

		/// <summary>
		/// Handle <see cref="Activity.Pause"/> event
		/// </summary>
		protected override void OnPause()
		{
			base.OnPause();
		}

		/// <summary>
		/// Handle <see cref="Activity.Resume"/> event
		/// </summary>
		protected override void OnResume()
		{
			base.OnResume();
		}

		// Returns true only when the user picks "Accept"; choosing "Cancel" returns false.
		private async Task<bool> ShowLocationUsagePromptAsync()
		{
			var val = await UIHelper.ShowAlertAsync("Bluetooth Permission and Location Recording",
				  permissionMessage, "Accept", null, "Cancel", false);
			var x = val;

			return x == "Accept";
		}

		// Steps run in order and stop at the first refusal. First, the explanatory prompt appears,
		// but only if coarse location is not yet granted. Then location is requested, and on SDK
		// versions above R (API 31 and later) BLUETOOTH_SCAN and then BLUETOOTH_CONNECT. Returns
		// true only when every step succeeds.
		public async Task<bool> GetLocationCompatAsync()
		{
			bool val;

			if (ContextCompat.CheckSelfPermission(this, PermissionsLocation[0]) != Permission.Granted)
			{
				val = await ShowLocationUsagePromptAsync();
				if (!val)
					return false;
			}

			// location permission
			val = await HandlePermissionRequestAsync(REQUEST_LOCATION_ID, PermissionsLocation);

			if(!val)
				return false;

			//bluetooth on android 12+ asks for bluetooth permissions
			if ((int)Build.VERSION.SdkInt > (int)global::Android.OS.BuildVersionCodes.R)
			{
				// android BLUETOOTH_SCAN
				val = await HandlePermissionRequestAsync(REQUEST_SCAN_ID, new[] { Manifest.Permission.BluetoothScan });
				if(!val)
					return false;
				// android BLUETOOTH_CONNECT
				val = await HandlePermissionRequestAsync(REQUEST_CONNECT_ID, new[] { Manifest.Permission.BluetoothConnect });
				if (!val)
					return false;
			}
			return val;
		}

		// Requests the given permissions and returns the user's answer, judged only by the first
		// entry of the array. If that permission is already granted, it returns true at once with
		// no dialog.
		private async Task<bool> HandlePermissionRequestAsync(int requestId, string[] permission)
		{
			// An empty array means there is nothing to check, so the result is false.
			if (permission.Length < 1)
				return false;

			// has the permission already been granted?
			if (ContextCompat.CheckSelfPermission(this, permission[0]) == Permission.Granted)
				return true;

			// If an earlier request is still pending, this waits for it, so a new
			// TaskCompletionSource never replaces one that someone is still awaiting.
			if (_tcsPermission != null && 
				(!_tcsPermission.Task.IsCompleted && !_tcsPermission.Task.IsFaulted && !_tcsPermission.Task.IsCanceled))
				await _tcsPermission.Task;

			// Init tcs
			_tcsPermission = new TaskCompletionSource<bool>();
			// is rationale to users required?
			if (ActivityCompat.ShouldShowRequestPermissionRationale(this, permission[0]))
				await UIHelper.ShowAlertAsync("Location Access", permissionMessage, "OK");

			// request the permission
			RequestPermissions(permission, requestId);
			// This completes only when OnRequestPermissionsResult receives one of the three
			// request codes above.
			return await _tcsPermission.Task;
		}

		/// <summary>
		/// Android only.
		/// </summary>
		/// <returns><c>true</c>, if location is enabled, <c>false</c> otherwise.</returns>
		public bool IsLocationEnabled()
		{
			// Returns whether location services are on, not whether the app has location
			// permission.
			var locationMode  = 0;
			var isLocationOn = false;
		

			try
			{
				// API 28 (P) and later can ask LocationManager directly; older versions read the
				// LocationMode secure setting.
				if ((int)Build.VERSION.SdkInt >= (int)global::Android.OS.BuildVersionCodes.P)
				{
					var locationManager = (global::Android.Locations.LocationManager)GetSystemService(LocationService);
					isLocationOn = locationManager.IsLocationEnabled;
				}
				else
				{
					locationMode = global::Android.Provider.Settings.Secure.GetInt(ContentResolver, global::Android.Provider.Settings.Secure.LocationMode);
					// A LocationMode of 0 means location is off; any other mode counts as on.
					isLocationOn = locationMode != 0;
				}
			}
			catch (Exception error)
			{
				// Any failure is logged, and the method then returns false.
				Log.Error("IsLocationEnabled", error);
			}

			return isLocationOn;
		}

		// Delivers each permission result to the Permissions plugin and to Xamarin.Essentials,
		// then settles this activity's own pending request.
		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
		{
			try
			{
				// The plugins get every result first, so their own requests still complete even
				// when the code belongs to this activity.
				PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

				Xamarin.Essentials.Platform.OnRequestPermissionsResult(requestCode, permissions, grantResults);

				bool succeeded = false;
				global::Android.Views.View layout = FindViewById(global::Android.Resource.Id.Content);
				if (requestCode == REQUEST_LOCATION_ID || requestCode == REQUEST_SCAN_ID ||
				    requestCode == REQUEST_CONNECT_ID)
				{
					try
					{
						// Success depends on grantResults[0] alone; an empty or null array counts
						// as denied. The snackbar needs the content view, so it is skipped if that
						// view is missing.
						if(grantResults!=null && grantResults.Length > 0 && grantResults[0] == Permission.Granted)
						{
							//task succeeded to enable permission
							succeeded = true;

						} else if (layout != null){
							var snackBar = Snackbar.Make(layout, "Location permission is denied. Devices will not be available without this permission.", Snackbar.LengthLong);
							snackBar.Show();
						}
					}
					finally
					{
						// Setting the result in finally means an awaiting
						// HandlePermissionRequestAsync is always released, even if showing the
						// snackbar throws. TrySetResult does nothing if the task is already
						// completed.
						_tcsPermission?.TrySetResult(succeeded);
					}
				}

				else
				{
					// Request codes not owned by this activity go to the base class.
					base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
				}
			} catch (Exception x) {
				// Errors are logged and not rethrown, so a failure here does not crash the
				// activity.
				Common.Diagnostics.Log.Error("Error during permission result. " + x.Message, x);
			}
		}
	}
}
