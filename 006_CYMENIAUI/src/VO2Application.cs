/*
 * Boots the app: the constructor initializes shared libraries, applies a default theme, registers
 * data-access providers in the service locator and shows a first page. OnStart then loads
 * configuration, finishes service and sync registration, restores the current organization and
 * athlete, and picks the real root page. Theme changes go through a bindable property whose change
 * callback unapplies the old theme and applies the new one. OnSleep saves configuration and the
 * current athlete on a background thread. An account-change message can push a terms or privacy
 * agreement page modally over the current navigation.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CYMENIA.Cloud;
using CYMENIA.Cloud.Message;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Core.Message;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Local.SQLite;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.DataAccess.Sync.Providers.Remote;
using CYMENIA.Data.Model;
using CYMENIA.IO.Devices.DeviceServices.Geo;
using CYMENIA.Services;
using CYMENIA.Services.Memfault;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Orientation;
using CYMENIA.UI.Pages;
using CYMENIA.UI.Pages.AgreementPage;
using CYMENIA.UI.Pages.MigrateDataPage;
using CYMENIA.UI.Themes;
using CYMENIA.Util;

namespace CYMENIA.UI
{
	/// <summary>
	/// The VO2 application
	/// </summary>
	public partial class VO2Application : Xamarin.Forms.Application
    {
        /// <summary>
        /// Returns the instance stored by the constructor; it is null until a VO2Application has
        /// been constructed, and a later construction replaces it.
        /// </summary>
        public static VO2Application Current
        {
            get
			{
				return _application;
			}
        }

		public Theme Theme
		{
			// Reads and writes go through ThemeProperty, so every assignment runs its change
			// callback, which unapplies the old theme and applies the new one.
			get { return (Theme)GetValue(ThemeProperty); }
			set { SetValue(ThemeProperty, value); }
		}

		#region Public Methods

		public VO2Application(Theme defaultTheme)
        {
			// These two initializers run before anything else in the constructor, ahead of theme,
			// provider registration and the message subscription.
			CommonLib.Initialize();
			ThreadHelper.Initialize();

			// On this first assignment the old value is the property's null default, so the
			// callback only applies defaultTheme.
			Theme = defaultTheme;

			// Stored before MainPage is assigned, so Current is already set while the first page
			// is being built.
			_application = this;

			// Each provider is registered through a factory lambda, and the IsRegistered guards
			// leave any registration made earlier in place.
			RegisterDataProviders();

			if (!DefaultServiceLocator.IsRegistered<CYMENIA.UI.Orientation.LayoutOrientationManager>())
			{
				DefaultServiceLocator.Register<CYMENIA.UI.Orientation.LayoutOrientationManager>(() => new CYMENIA.UI.Orientation.LayoutOrientationManager());
			}

			// The message handler returns void, so the async OnAccountChanged task is handed to
			// ThreadHelper.Forget instead of being awaited.
			MessageHelper.Subscribe<CloudUserAccountChangedEvent>(this, (sender, message) => {
				ThreadHelper.Forget(OnAccountChanged(message));
			});

			// The root page of your application
			InitializeComponent();
			// Assigning MainPage passes through the OnPropertyChanging and OnPropertyChanged
			// overrides, which move the LayoutChanged handler onto this page.
			MainPage = new Pages.FirstPage.FirstPage();
        }        

		/// <summary>
		/// The providers build on each other: organization takes the entity provider, athlete takes
		/// organization and entity, session takes all three. Each is fetched by interface and cast
		/// with as, so an instance of some other class registered under that interface is passed on
		/// as null.
		/// </summary>
		private void RegisterDataProviders()
		{
			if (!DefaultServiceLocator.IsRegistered<IEntityAccessProvider>())
			{
				DefaultServiceLocator.Register<IEntityAccessProvider>(() => new DBEntityAccessProvider(DefaultServiceLocator.Get<DBProvider>()));
			}

			if (!DefaultServiceLocator.IsRegistered<IOrganizationDataAccessProvider>())
			{
				DefaultServiceLocator.Register<IOrganizationDataAccessProvider>(
					() => new DBOrganizationDataAccessProvider(
						DefaultServiceLocator.Get<DBProvider>(),
						DefaultServiceLocator.Get<IDataSyncManager>(),
						DefaultServiceLocator.Get<IEntityAccessProvider>() as DBEntityAccessProvider
					));
			}

			if (!DefaultServiceLocator.IsRegistered<IAthleteDataAccessProvider>())
			{
				DefaultServiceLocator.Register<IAthleteDataAccessProvider>(
					() => new DBAthleteDataAccessProvider(
						DefaultServiceLocator.Get<DBProvider>(),
						DefaultServiceLocator.Get<IDataSyncManager>(),
						DefaultServiceLocator.Get<IOrganizationDataAccessProvider>() as DBOrganizationDataAccessProvider,
						DefaultServiceLocator.Get<IEntityAccessProvider>() as DBEntityAccessProvider
					));
			}

			if (!DefaultServiceLocator.IsRegistered<ISessionDataAccessProvider>())
			{
				DefaultServiceLocator.Register<ISessionDataAccessProvider>(
					() => new DBSessionDataAccessProvider(
						DefaultServiceLocator.Get<DBProvider>(),
						DefaultServiceLocator.Get<IDataSyncManager>(),
						DefaultServiceLocator.Get<IOrganizationDataAccessProvider>() as DBOrganizationDataAccessProvider,
						DefaultServiceLocator.Get<IAthleteDataAccessProvider>() as DBAthleteDataAccessProvider,
						DefaultServiceLocator.Get<IEntityAccessProvider>() as DBEntityAccessProvider
					));
			}
		}

		/// <summary>
		/// Adds the migration provider if absent; the await on NoOp.Task is the only asynchronous
		/// step.
		/// </summary>
		private async Task RegisterDataMigration()
		{
			if (!DefaultServiceLocator.IsRegistered<IMigrationDataAccessProvider>())
			{
				DefaultServiceLocator.Register<IMigrationDataAccessProvider>(
					() => new DBMigrationDataAccessProvider(DefaultServiceLocator.Get<DBProvider>())
				);
			}

			await NoOp.Task();
		}

		/// <summary>
		/// Pairs each local provider with a remote counterpart in the sync manager.
		/// IsRegisterComplete makes later calls return at once. If the session provider is not a
		/// DBSessionDataAccessProvider, no pairs are registered, but InitializeAsync still runs and
		/// the flag is still set.
		/// </summary>
		private async Task RegisterDataSync()
		{
			ICloudManager cloudManager = DefaultServiceLocator.Get<ICloudManager>();
			IDataSyncManager syncManager = DefaultServiceLocator.Get<IDataSyncManager>();

			if (syncManager.IsRegisterComplete)
			{
				return;
			}

			DBSessionDataAccessProvider dbSession = DefaultServiceLocator.Get<ISessionDataAccessProvider>() as DBSessionDataAccessProvider;
			if (dbSession != null)
			{
				IOrganizationDataAccessProvider orgProvider = DefaultServiceLocator.Get<IOrganizationDataAccessProvider>();
				IAthleteDataAccessProvider athleteProvider = DefaultServiceLocator.Get<IAthleteDataAccessProvider>();
				IEntityAccessProvider entityProvider = DefaultServiceLocator.Get<IEntityAccessProvider>();

				RemoteEntityAccessProvider remoteEntity = new RemoteEntityAccessProvider(
					cloudManager, orgProvider, athleteProvider);
				syncManager.Register(entityProvider, remoteEntity);

				RemoteOrganizationEntityProvider remoteOrg = new RemoteOrganizationEntityProvider(
					cloudManager, orgProvider, athleteProvider, dbSession.MetaProvider, dbSession.DataProvider, syncManager);
				syncManager.Register(orgProvider, remoteOrg);

				RemoteAthleteEntityProvider remoteAthlete = new RemoteAthleteEntityProvider(
					cloudManager, orgProvider, athleteProvider, dbSession.MetaProvider, dbSession.DataProvider, syncManager);
				syncManager.Register(athleteProvider, remoteAthlete);

				RemoteSessionMetaEntityProvider remoteMeta = new RemoteSessionMetaEntityProvider(
					cloudManager, orgProvider, athleteProvider, dbSession.MetaProvider, dbSession.DataProvider, syncManager);
				syncManager.Register(dbSession.MetaProvider, remoteMeta);

				RemoteSessionDataEntityProvider remoteData = new RemoteSessionDataEntityProvider(
					cloudManager, orgProvider, athleteProvider, dbSession.MetaProvider, dbSession.DataProvider, syncManager);
				syncManager.Register(dbSession.DataProvider, remoteData);
			}

			await syncManager.InitializeAsync();
			// Set only after InitializeAsync returns; if that throws, the flag stays false and a
			// later call registers again.
			syncManager.IsRegisterComplete = true;
		}

		/// <summary>
		/// Contains no await, so it completes synchronously.
		/// </summary>
		private async Task RegisterMemfault()
		{
			if (!DefaultServiceLocator.IsRegistered<MemfaultService>())
			{
				DefaultServiceLocator.Register<MemfaultService>(() => new MemfaultService());
			}

			if (!DefaultServiceLocator.IsRegistered<MemfaultDBProvider>())
			{
				DefaultServiceLocator.Register<MemfaultDBProvider>(() => new MemfaultDBProvider());
			}
		}

        /// <summary>
        /// Being async void, the rethrow in the outer catch surfaces on the synchronization
        /// context, not to a caller.
        /// </summary>
        protected override async void OnStart ()
        {
			bool enableAnalytics = true;

            // Analytics is switched on before configuration loads and switched off afterwards only
            // if the configuration disables it.
            DefaultServiceLocator.Get<CYMENIA.Analytics.IAnalytics>().SetEnabled(enableAnalytics);

			try
			{
				await ConfigurationManager.LoadAsync();
				Configuration config = ConfigurationManager.Current;
                if (config.DisableAnalytics)
                {
                    DefaultServiceLocator.Get<CYMENIA.Analytics.IAnalytics>().SetEnabled(false);
                }

				await RegisterMemfault();

				// Memfault is registered before this call, so its registrations are in place when
				// the locator initializes.
				await DefaultServiceLocator.InitializeAsync();

				// Resolving the geo service and reading DesiredAccuracy is the whole step; the
				// value is discarded.
				IntializeGeoLocation();

				await RegisterDataMigration();
				await RegisterDataSync();

				SetTheme(await DefaultServiceLocator.Get<IEnvironmentService>().GetOperatingSystemThemeAsync());

				ICloudManager cloudManager = DefaultServiceLocator.Get<ICloudManager>();

				OrganizationManager orgManager = DefaultServiceLocator.Get<OrganizationManager>();
				AthleteProfileManager athleteManager = DefaultServiceLocator.Get<AthleteProfileManager>();               

                string orgIdentification = config.CurrentOrganizationIdentification;
                string userIdentification = config.CurrentUserIdentification;

                Organization currentOrg = null;

                // Three cases: a saved organization id leads to LoadAsync; no id while logged out
                // sets up the default offline organization; no id while logged in leaves
                // currentOrg null. A load failure is only logged as a warning, leaving currentOrg
                // null.
                try
                {

                    if (!String.IsNullOrEmpty(orgIdentification))
                    {
                        currentOrg = await orgManager.LoadAsync(orgIdentification);
                    }
                    else
                    {
                        if (!cloudManager.IsLoggedIn)
                        {
							await orgManager.SetupDefaultOfflineOrganizationAsync();
                            currentOrg = orgManager.Current;
                        }
                    }
                }
                catch(Exception ex)
                {
                    CYMENIA.Common.Diagnostics.Log.Warning("unable to load org at startup: " + ex.Message);
                }


                // With no organization the saved user id is dropped and the current athlete
                // cleared, so no athlete is loaded for a missing organization.
                if (currentOrg == null)
                {
                    userIdentification = null;
					await athleteManager.UpdateCurrent(null);
				}

				await orgManager.UpdateCurrent(currentOrg);

				Athlete currentAthlete = null;
				if (currentOrg != null && !string.IsNullOrEmpty(userIdentification))
				{
					currentAthlete = await athleteManager.LoadAsync(currentOrg, userIdentification);
				}

				await athleteManager.UpdateCurrent(currentAthlete);

				// The page choice runs on the main thread: the migration page if migration is
				// required, otherwise the start page when ShowStartupPages is set, otherwise the
				// default root page.
				await ThreadHelper.RunOnMainThreadAsync(async () => {
					MigrateDataViewModel migrateData = new MigrateDataViewModel(MigrateDataMode.None, MigrateDataCompletionAction.UpdateRootPage, true);
					await migrateData.InitializeAsync();

					if (await migrateData.IsRequiredAsync())
					{
						NavigationUtil.ShowAsRootPage(new MigrateDataPage(migrateData));
					}
					else if (config.ShowStartupPages)
					{
						NavigationUtil.ShowAsRootPage(new Pages.StartPage.StartPage());
					}
					else
					{
						NavigationUtil.ShowDefaultRootPage();
					}
				}, true);
			}
			catch (Exception ex)
			{
				Log.Error(ex.ToString(), ex);
				throw;
			}
        }

        protected override void OnSleep()
        {
			// The saves run fire-and-forget on a background thread. Each has its own try, so a
			// failed configuration save does not skip the athlete save.
			ThreadHelper.RunOnBackgroundThread(async () =>
			{
				try
				{
					Configuration config = ConfigurationManager.Current;
					if (config != null)
					{
						await ConfigurationManager.SaveAsync();
					}
				}
				catch (Exception e)
				{
					Log.Error("Saving Config: " + e.ToString(), e);
				}

				try
				{
					AthleteProfileManager athleteManager = DefaultServiceLocator.Get<AthleteProfileManager>();
					Athlete user = athleteManager?.Current;
					if (user != null)
					{
						await athleteManager.SaveAsync(user);
					}
				}
				catch (Exception e)
				{
					Log.Error("Saving User: " + e.ToString(), e);
				}
			});
        }

        protected override async void OnResume ()
        {
			// The operating-system theme is read again on resume, so a light or dark switch made
			// while the app was away takes effect.
			SetTheme(await DefaultServiceLocator.Get<IEnvironmentService>().GetOperatingSystemThemeAsync());
        }

		public static void OnDidEnterBackground()
		{
			// The flag is set before the message goes out, so receivers reading BackgroundMode see
			// the new state.
			UIHelper.BackgroundMode = true;
			MessageHelper.Send<BackgroundModeMessage>(new BackgroundModeMessage());
		}

		public static void OnWillEnterForeground()
		{
			UIHelper.BackgroundMode = false;
			MessageHelper.Send<BackgroundModeMessage>(new BackgroundModeMessage());
		}

        #endregion

		#region Private Methods

		/// <summary>
		/// Sets the theme.
		/// </summary>
		/// <param name="theme">Theme.</param>
		private void SetTheme(ThemeType theme)
		{
			// themeChanged only checks the current theme's class. With a DarkTheme in place and
			// Dark requested it is false and no ThemeChangedEvent is sent, yet a new theme
			// instance is still assigned through ThemeProperty.
			bool themeChanged = false;

			if (theme == ThemeType.Dark)
			{
				themeChanged = Theme == null || !(Theme is DarkTheme);

				// Tablets get the tablet variant of each theme.
				Theme = Device.Idiom == TargetIdiom.Tablet ? new TabletDarkTheme() : new DarkTheme();
			}
			else
			{
				themeChanged = Theme == null || !(Theme is LightTheme);

				Theme = Device.Idiom == TargetIdiom.Tablet ? new TabletLightTheme() : new LightTheme();
			}

			if (themeChanged)
			{
				MessageHelper.Send<ThemeChangedEvent>(new ThemeChangedEvent());
			}
		}

		protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Changing fires before MainPage is replaced and Changed fires after it, so the old
			// page is unhooked and the new one hooked, leaving the handler on the current page
			// only.
			base.OnPropertyChanged(propertyName);

			if (propertyName == nameof(MainPage))
			{
				if (MainPage != null)
				{
					MainPage.LayoutChanged += MainPage_LayoutChanged;
				}
			}
		}

		protected override void OnPropertyChanging([CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanging(propertyName);

			if (propertyName == nameof(MainPage))
			{
				if (MainPage != null)
				{
					MainPage.LayoutChanged -= MainPage_LayoutChanged;
				}
			}
		}

		private void MainPage_LayoutChanged(object sender, EventArgs e)
		{
			// When no orientation manager resolves, the layout change is ignored.
			LayoutOrientationManager orientationManager = DefaultServiceLocator.Get<LayoutOrientationManager>();
			if (orientationManager == null)
			{
				return;
			}

			orientationManager.UpdateOrientationFromPageSize(MainPage.Width, MainPage.Height);
		}

		private void IntializeGeoLocation()
		{
			_ = DefaultServiceLocator.Get<IGeoLocationService>().DesiredAccuracy;
		}

		#region Event Handlers        

		/// <summary>
		/// Pushes at most one agreement page, with terms of use checked before privacy. If
		/// AllPoliciesAccepted is false but both individual flags are true, viewModel stays null
		/// and nothing is shown. Nothing is pushed while MainPage is null.
		/// </summary>
		private async Task OnAccountChanged(CloudUserAccountChangedEvent args)
		{
			ICloudManager manager = DefaultServiceLocator.Get<ICloudManager>();
			if (manager == null || !manager.HasCurrentUser)
			{
				return;
			}

			if (!manager.CurrentUser.AllPoliciesAccepted && MainPage != null)
			{
				AgreementPageViewModel viewModel = null;

				if (!manager.CurrentUser.TermsPolicyAccepted)
				{
					viewModel = new AgreementPageViewModel(AgreementType.TermsOfUse);
				}
				else if (!manager.CurrentUser.PrivacyPolicyAccepted)
				{
					viewModel = new AgreementPageViewModel(AgreementType.Privacy);
				}

				if (viewModel != null)
				{
					AgreementPage page = new AgreementPage();
					page.BindingContext = viewModel;
					await NavigationUtil.PushModalAsync(GetNavigation(), page);
				}
			}
		}

		public static INavigation GetNavigation()
		{
			// For a TabbedPage the selected tab's navigation is used, so a modal page opens from
			// the visible tab.
			if (Application.Current.MainPage is TabbedPage tabbedPage)
			{
				return tabbedPage.CurrentPage.Navigation;
			}

			return Application.Current.MainPage.Navigation;
		}

        #endregion

		#endregion

		#region Variables
		private static VO2Application _application;

		#endregion

        #region Bindable Properties        

		/// <summary>
		/// The change callback calls Unapply on the outgoing theme and Apply on the incoming one,
		/// skipping whichever is null.
		/// </summary>
		public static BindableProperty ThemeProperty = BindablePropertyHelper.Create<VO2Application, Theme>(nameof(Theme),
			null, BindingMode.OneWay, (bindable, oldValue, newValue) =>
			{
				if (oldValue != null)
				{
					oldValue.Unapply();
				}

				if (newValue != null)
				{
					newValue.Apply();
				}
			}, null, null, null, null);

        #endregion
    }
}
