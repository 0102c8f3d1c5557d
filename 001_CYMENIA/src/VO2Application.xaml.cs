/*
 * Bootstraps the Xamarin.Forms application and drives its lifecycle. The constructor registers
 * lazy service factories, subscribes to account-change messages and shows a FirstPage. OnStart
 * then loads configuration, initializes services, wires the sync manager, restores the current
 * organization and athlete, and swaps in the real main page. Sleep persists configuration and the
 * current athlete, start and resume follow the operating system theme, and MainPage layout changes
 * are fed to LayoutOrientationManager. Each registration is guarded by IsRegistered, so a factory
 * registered earlier for the same type is kept instead of being replaced.
 */
using CommonView;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Plugin.Geolocator;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using CYMENIA.Cloud;
using CYMENIA.Cloud.Message;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Local;
using CYMENIA.Data.DataAccess.Local.SQLite;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Data.DataAccess.Sync.Providers.Remote;
using CYMENIA.Data.Model;
using CYMENIA.IO.Devices;
using CYMENIA.Services;
using CYMENIA.UI;
using CYMENIA.UI.Message;
using CYMENIA.UI.Orientation;
using CYMENIA.UI.Pages.AgreementPage;
using CYMENIA.UI.Pages.FirstPage;
using CYMENIA.UI.Pages.MigrateDataPage;
using CYMENIA.UI.Pages.RootPage;
using CYMENIA.UI.Pages.StartPage;
using CYMENIA.UI.Themes;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA
{
    public partial class VO2Application : Application
    {
        /// <summary>
        /// Assigned in the constructor, so Current is null until the first instance is built and
        /// afterwards returns the most recently constructed one.
        /// </summary>
        private static VO2Application _application;
        public static VO2Application Current => _application;

        /// <summary>
        /// Set to true by OnDidEnterBackground and false by OnWillEnterForeground, starting as
        /// false, so the app counts as foreground until the first background notification.
        /// </summary>
        public static bool BackgroundMode = false;

        /// <summary>
        /// Gets the default implementation of the DeviceCentral object.
        /// </summary>
        public DeviceCentral DeviceCentral => DefaultServiceLocator.Get<DeviceCentral>();

        /// <summary>
        /// Gets the default implementation of the SessionManager object.
        /// </summary>
        public SessionManager SessionManager => DefaultServiceLocator.Get<SessionManager>();

        /// <summary>
        /// Gets the default implementation of the AthleteProfileManager object.
        /// </summary>
        private AthleteProfileManager AthleteProfileManager => DefaultServiceLocator.Get<AthleteProfileManager>();

        /// <summary>
        /// Gets or sets the active theme of the application.
        /// </summary>
        public CYMENIA.UI.Themes.Theme Theme
        {
            // Returns null until a theme has been assigned, matching the property's null default.
            get => (Theme)GetValue( ThemeProperty );
            set => SetValue( ThemeProperty, value );
        }

        /// <summary>
        /// ThemeProperty defines the bindable property for the Theme property on the VO2Application object.
        /// </summary>
        public static BindableProperty ThemeProperty = BindablePropertyHelper.Create<VO2Application, CYMENIA.UI.Themes.Theme>(
            nameof( Theme ),
            defaultValue: null,
            defaultBindingMode: BindingMode.TwoWay,
            propertyChanged: ( VO2Application bindable, CYMENIA.UI.Themes.Theme oldValue, CYMENIA.UI.Themes.Theme newValue ) =>
            {
                // The outgoing theme is unapplied before the new one is applied; on the first
                // assignment oldValue is null and only Apply runs.
                oldValue?.Unapply();
                newValue?.Apply();
            } );

        public VO2Application( CYMENIA.UI.Themes.Theme defaultTheme )
        {
            CommonLib.Initialize();

            // Assigning Theme here runs the property-changed callback, so the default theme is
            // applied before any XAML is loaded.
            Theme = defaultTheme;

            // Published before the subscriptions and page creation below, so code reached from
            // them can already use Current.
            _application = this;

            // ensure ThreadHelper is initialized before launching any threads.
            Threading.ThreadHelper.Initialize();

            // Only factories are registered here; no provider or database object is created until
            // something first asks for it.
            this.RegisterDataProviders();

            // Register LayoutOrientationManager if it doesn't already exist.
            if(false == DefaultServiceLocator.IsRegistered<LayoutOrientationManager>())
            {
                DefaultServiceLocator.Register<LayoutOrientationManager>( () =>
                {
                    return new LayoutOrientationManager();
                } );
            }

            // The handler hands the task to ThreadHelper.Forget instead of awaiting it, so message
            // delivery does not wait for any agreement page to be pushed.
            MessageHelper.Subscribe<CloudUserAccountChangedEvent>( this, ( object sender, CloudUserAccountChangedEvent message ) =>
            {
                Threading.ThreadHelper.Forget( this.OnAccountChanged( message ) );
            } );


            this.InitializeComponent();

            // FirstPage is shown only until OnStart picks the real main page.
            this.MainPage = new FirstPage();
        }

        private void RegisterDataProviders()
        {
            if( false == DefaultServiceLocator.IsRegistered<IOrganizationDataAccessProvider>() )
            {
                DefaultServiceLocator.Register<IOrganizationDataAccessProvider>(() => 
                {
                    // The dependencies are resolved inside the factory, so DBProvider and
                    // IDataSyncManager are looked up when the provider is first requested, not
                    // when it is registered.
                    var dbProvider = DefaultServiceLocator.Get<DBProvider>();
                    var dataSyncManager = DefaultServiceLocator.Get<IDataSyncManager>();
                    return new DBOrganizationDataAccessProvider( dbProvider, dataSyncManager );
                } );
            }

            if( false == DefaultServiceLocator.IsRegistered<IAthleteDataAccessProvider>() )
            {
                DefaultServiceLocator.Register<IAthleteDataAccessProvider>(() => 
                {
                    var dbProvider = DefaultServiceLocator.Get<DBProvider>();
                    var dataSyncManager = DefaultServiceLocator.Get<IDataSyncManager>();
                    return new DBAthleteDataAccessProvider( dbProvider, dataSyncManager );
                } );
                
            }

            if( false == DefaultServiceLocator.IsRegistered<ISessionDataAccessProvider>() )
            {
                DefaultServiceLocator.Register<ISessionDataAccessProvider>( () =>
                {
                    var dbProvider = DefaultServiceLocator.Get<DBProvider>();
                    var dataSyncManager = DefaultServiceLocator.Get<IDataSyncManager>();
                    return new DBSessionDataAccessProvider( dbProvider, dataSyncManager );
                } );
            }
        }

        /// <summary>
        /// Does its work synchronously; the awaited Task.FromResult is already completed, so the
        /// method finishes without yielding.
        /// </summary>
        private async Task RegisterDataMigration()
        {
            if( false == DefaultServiceLocator.IsRegistered<IMigrationDataAccessProvider>() )
            {
                DefaultServiceLocator.Register<IMigrationDataAccessProvider>( () =>
                {
                    var dbProvider = DefaultServiceLocator.Get<DBProvider>();

                    return new DBMigrationDataAccessProvider( dbProvider );
                } );
            }

            await Task.FromResult( true );
        }

        /// <summary>
        /// Pairs each of four entity types with a local and a remote provider in the sync manager,
        /// then initializes it; IsRegisterComplete makes later calls return at once.
        /// </summary>
        private async Task RegisterDataSync()
        {
            ICloudManager cloudManager = DefaultServiceLocator.Get<ICloudManager>();
            IDataSyncManager syncManager = DefaultServiceLocator.Get<IDataSyncManager>();
            if( syncManager.IsRegisterComplete )
            {
                return;
            }

            // The as cast gives null when the registered session provider is not a
            // DBSessionDataAccessProvider; then no entity pairs are registered, but
            // InitializeAsync still runs and the flag is still set.
            DBSessionDataAccessProvider dbProvider = DefaultServiceLocator.Get<ISessionDataAccessProvider>() as DBSessionDataAccessProvider;
            if( dbProvider != null )
            {
                var organizationDataProvider = DefaultServiceLocator.Get<IOrganizationDataAccessProvider>();
                var athleteDataProvider = DefaultServiceLocator.Get<IAthleteDataAccessProvider>();

                // All four remote providers get the same collaborators, so each can reach
                // organizations, athletes, session meta and session data.
                var remoteOrganizationProvider = new RemoteOrganizationEntityProvider( cloudManager, organizationDataProvider, athleteDataProvider, dbProvider.MetaProvider, dbProvider.DataProvider, syncManager );
                syncManager.Register<Organization>( organizationDataProvider, remoteOrganizationProvider );

                var remoteAthleteProvider = new RemoteAthleteEntityProvider( cloudManager, organizationDataProvider, athleteDataProvider, dbProvider.MetaProvider, dbProvider.DataProvider, syncManager );
                syncManager.Register<Athlete>( athleteDataProvider, remoteAthleteProvider );

                var remoteMetaProvider = new RemoteSessionMetaEntityProvider( cloudManager, organizationDataProvider, athleteDataProvider, dbProvider.MetaProvider, dbProvider.DataProvider, syncManager );
                // Sessions use the DB provider's own meta and data providers as the local side,
                // while organizations and athletes use the registered interfaces.
                syncManager.Register<SessionMeta>( dbProvider.MetaProvider, remoteMetaProvider );

                var remoteDataProvider = new RemoteSessionDataEntityProvider( cloudManager, organizationDataProvider, athleteDataProvider, dbProvider.MetaProvider, dbProvider.DataProvider, syncManager );
                syncManager.Register<SessionData>( dbProvider.DataProvider, remoteDataProvider );
            }

            await syncManager.InitializeAsync();
            // Set only after InitializeAsync returns, so an exception from initialization leaves
            // the flag false.
            syncManager.IsRegisterComplete = true;
        }

        /// <summary>
        /// As an async void override, the exception rethrown in the catch block below is not
        /// returned to any caller as a Task.
        /// </summary>
        protected override async void OnStart()
        {
            AppCenter.Start( @"android={android-app-secret};ios={ios-app-secret};", typeof( Analytics ), typeof( Crashes ) );

            await AppCenter.SetEnabledAsync( true );

            // Subscribed before any awaits, so ShowAlert messages sent during the rest of startup
            // already have a handler.
            this.SetupStandardMessages();

            try
            {
                Crashes.NotifyUserConfirmation( UserConfirmation.AlwaysSend );
                await Crashes.SetEnabledAsync( true );

                // Configuration must be loaded before service initialization, and config is
                // captured here for the user setup and page choice further down.
                await ConfigurationManager.LoadAsync();
                Data.Configuration config = ConfigurationManager.Current;

                // initialize services with local configuration
                await DefaultServiceLocator.InitializeAsync();

                // Reading DesiredAccuracy only forces CrossGeolocator.Current to be created; the
                // value itself is discarded.
                this.IntializeGeoLocation();
                await this.RegisterDataMigration();
                await this.RegisterDataSync();

                this.SetTheme( await DefaultServiceLocator.Get<IEnvironmentService>().GetOperatingSystemThemeAsync() );

                // setup user........
                ICloudManager cloudManager = DefaultServiceLocator.Get<ICloudManager>();
                OrganizationManager orgManager = DefaultServiceLocator.Get<OrganizationManager>();
                AthleteProfileManager athleteManager = DefaultServiceLocator.Get<AthleteProfileManager>();

                string   orgIdentification  = config.CurrentOrganizationIdentification;
                string   userIdentification = config.CurrentUserIdentification;
                

                // Three cases: a stored organization id loads that organization; no id while
                // logged out sets up the default offline organization; no id while logged in
                // leaves organization null.
                Organization organization = null;
                if( false == string.IsNullOrEmpty( orgIdentification ) )
                {
                    organization = await orgManager.LoadAsync( orgIdentification );
                }
                else if( cloudManager.IsLoggedIn == false )
                {
                    await orgManager.SetupDefaultOfflineOrganizationAsync();
                    organization = orgManager.Current;
                }
                // Without an organization the stored user id is dropped, so no athlete is loaded
                // below.
                if( organization == null )
                {
                    userIdentification = null;
                    athleteManager.UpdateCurrent( null );
                }
                orgManager.UpdateCurrent( organization );

                Athlete user = null;
                if( organization != null && false == string.IsNullOrEmpty( userIdentification ) )
                {
                    user = await athleteManager.LoadAsync( organization, userIdentification );
                }

                // Runs even when user is null; with no organization the current athlete is cleared
                // twice, once above and once here.
                athleteManager.UpdateCurrent( user );

                // The page is chosen on the main thread. A pending JSON migration wins, then
                // startup pages when ShowStartupPages is true, otherwise RootPage.
                CYMENIA.Threading.ThreadHelper.RunOnMainThread( async () =>
                {
                    var migration = new JsonDataMigration();
                    if( migration.IsMigrationRequired )
                    {
                        var migratePage = new MigrateDataPage();
                        this.MainPage = new NavigationPage( migratePage );
                        // Binds the navigation page's Title one way to the inner page's Title, so
                        // the wrapper shows whatever title that page sets.
                        this.MainPage.SetBinding( Page.TitleProperty, new Binding( "Title", BindingMode.OneWay, source: migratePage ) );
                    }
                    else if( config.ShowStartupPages == true )
                    {
                        var startPage = new StartPage();
                        this.MainPage = new NavigationPage( startPage );
                        this.MainPage.SetBinding( Page.TitleProperty, new Binding( "Title", BindingMode.OneWay, source: startPage ) );
                    }
                    else
                    {
                        // setup MainPage....
                        this.MainPage = new RootPage();

                        // Restores using the current athlete, which may be null when no user was
                        // loaded.
                        Session session = await this.SessionManager.RestoreInProgressSessionAsync( this.AthleteProfileManager.Current );
                        // Only a session that is not Complete becomes the current session and
                        // triggers the alert.
                        if( session != null && session.State != SessionState.Complete )
                        {
                            this.SessionManager.CurrentSession = session;

                            await UIHelper.ShowAlertAsync( "Restored Session", "A previous session was restored. Connect your devices and continue the session or start a new one.", "OK", null, null, false );
                        }
                    }
                } );
            }

            catch( Exception ex )
            {
                CYMENIA.Common.Diagnostics.Log.Error( ex.ToString(), ex );
                // Logged first so the failure is recorded, then rethrown unchanged.
                throw;
            }
        }

        protected override void OnSleep()
        {
            // The saves run on a background thread, so OnSleep returns before they finish.
            CYMENIA.Threading.ThreadHelper.RunOnBackgroundThread( async () =>
            {
                try
                {
                    // Skips saving when configuration was never loaded, for example when OnStart
                    // failed before LoadAsync.
                    if( CYMENIA.Data.ConfigurationManager.Current != null )
                    {
                        await CYMENIA.Data.ConfigurationManager.SaveAsync();
                    }
                }
                catch( System.Exception ex )
                {
                    CYMENIA.Common.Diagnostics.Log.Error( "Saving Config: " + ex.ToString(), ex );
                }

                // A separate try block, so the athlete is still saved when saving configuration
                // fails.
                try
                {
                    AthleteProfileManager athleteManager = this.AthleteProfileManager;
                    Athlete user = athleteManager?.Current;
                    if( user != null )
                    {
                        await athleteManager.SaveAsync( user );
                    }
                }
                catch( System.Exception ex )
                {
                    CYMENIA.Common.Diagnostics.Log.Error( "Saving User: " + ex.ToString(), ex );
                }
            } ); 
        }

        protected override async void OnResume()
        {
            // Rereads the operating system theme on every resume; SetTheme sends ThemeChangedEvent
            // only when the theme type differs.
            this.SetTheme( await DefaultServiceLocator.Get<IEnvironmentService>().GetOperatingSystemThemeAsync() );
        }

        public static void OnDidEnterBackground()
        {
            BackgroundMode = true;
            // The message carries no state of its own; the new mode is stored in BackgroundMode
            // before it is sent.
            MessageHelper.Send<BackgroundModeMessage>( new BackgroundModeMessage(), null );
        }

        public static void OnWillEnterForeground()
        {
            BackgroundMode = false;
            MessageHelper.Send<BackgroundModeMessage>( new BackgroundModeMessage(), null );
        }

        private void SetupStandardMessages()
        {
            // Handles "ShowAlert" messages sent with an Application as sender, filling in
            // placeholder text for an empty title or message and "Cancel" for an empty cancel
            // label.
            Xamarin.Forms.MessagingCenter.Subscribe<Application, DisplayAlertMessage>( this, "ShowAlert", async (Application sender, DisplayAlertMessage message) => 
            { 
                string title = string.IsNullOrEmpty( message.Title ) ? "Missing DisplayAlertMessage.Title" : message.Title;
                string messageText = string.IsNullOrEmpty( message.Message ) ? "Missing DisplayAlertMessage.Message." : message.Message;
                string cancel = string.IsNullOrEmpty( message.Cancel ) ? "Cancel" : message.Cancel;
                // A non-empty Accept label selects a two-button alert; otherwise a single-button
                // alert with only the cancel label is shown.
                bool hasAccept = false == string.IsNullOrEmpty( message.Accept );

                // Stays true for single-button alerts, so the callback receives true after
                // dismissal; with two buttons DisplayAlert gives true for accept and false for
                // cancel.
                bool result = true;
                if( hasAccept )
                {
                    string accept = string.IsNullOrEmpty( message.Accept ) ? "Accept" : message.Accept;

                    // Shown on whatever MainPage is current when the message arrives.
                    result = await VO2Application.Current.MainPage.DisplayAlert( title, messageText, accept, cancel );
                }
                else
                {
                    await VO2Application.Current.MainPage.DisplayAlert( title, messageText, cancel );
                }

                // invoke callback if we have one...
                message.OnCompleted?.Invoke( result );
            } );
        }

        /// <summary>
        /// Dark with a LightTheme active sets changed to true and sends ThemeChangedEvent; Dark
        /// with a DarkTheme active sets changed to false, so no event is sent, yet Theme is still
        /// assigned a new DarkTheme instance.
        /// </summary>
        private void SetTheme( ThemeType theme )
        {
            bool changed = false;
            if( theme == ThemeType.Dark )
            {
                // prevent unnecessary resource loads and memory leaks
                changed = this.Theme == null || false == ( this.Theme is DarkTheme );
                this.Theme = new DarkTheme();
            }
            else
            {
                // prevent unnecessary resource loads and memory leaks
                changed = this.Theme == null || false == ( this.Theme is LightTheme );
                this.Theme = new LightTheme();
            }

            if( changed )
            {
                MessageHelper.Send<ThemeChangedEvent>( new ThemeChangedEvent() );
            }
        }

        protected override void OnPropertyChanged( [CallerMemberName] string propertyName = null )
        {
            base.OnPropertyChanged( propertyName );
            // Runs after MainPage has changed, so the handler is attached to the new page.
            if( propertyName == nameof( this.MainPage ) && this.MainPage != null )
            {
                this.MainPage.LayoutChanged += this.MainPage_LayoutChanged;
            }
        }

        protected override void OnPropertyChanging( [CallerMemberName] string propertyName = null )
        {
            base.OnPropertyChanging( propertyName );
            // Runs before MainPage changes, so the handler is detached from the outgoing page and
            // only one page reports layout changes at a time.
            if( propertyName == nameof( this.MainPage ) && this.MainPage != null )
            {
                this.MainPage.LayoutChanged -= this.MainPage_LayoutChanged;
            }
        }

        private void MainPage_LayoutChanged(object sender, EventArgs e)
        {
            LayoutOrientationManager manager = DefaultServiceLocator.Get<LayoutOrientationManager>();
            // Returns quietly if the locator gives no manager.
            if( manager == null )
            {
                return;
            }

            // Sends MainPage's current size so the manager can work out the orientation.
            manager.UpdateOrientationFromPageSize( this.MainPage.Width, this.MainPage.Height );
        }

        private void IntializeGeoLocation()
        {
            _ = CrossGeolocator.Current.DesiredAccuracy;
        }



        private async Task OnAccountChanged( CloudUserAccountChangedEvent args )
        {
            ICloudManager cloudManager = DefaultServiceLocator.Get<ICloudManager>();
            // Nothing happens when there is no cloud manager or no signed-in user.
            if( cloudManager == null || false == cloudManager.HasCurrentUser )
            {
                return;
            }


            // Agreement pages are pushed only once a MainPage exists to navigate from.
            if( false == cloudManager.CurrentUser.AllPoliciesAccepted && this.MainPage != null )
            {
                // fallback to terms of use first
                AgreementPageViewModel viewModel = null;
                // Terms of use are checked before privacy, so at most one agreement page is pushed
                // per account-change event.
                if( false == cloudManager.CurrentUser.TermsPolicyAccepted )
                {
                    viewModel = new AgreementPageViewModel( AgreementType.TermsOfUse );
                }
                else if( false == cloudManager.CurrentUser.PrivacyPolicyAccepted )
                {
                    viewModel = new AgreementPageViewModel( AgreementType.Privacy );
                }

                // No page is pushed when AllPoliciesAccepted is false but both individual flags
                // are true.
                if( viewModel != null )
                {
                    AgreementPage page = new AgreementPage();
                    page.BindingContext = viewModel;

                    await VO2Application.GetNavigation().PushModalAsync( page );
                }
            }
        }

        public static INavigation GetNavigation()
        {
            // Reads Application.Current rather than VO2Application.Current.
            Page page = Application.Current.MainPage;

            // handle tabbed page navigation case....
            TabbedPage tabbedPage = page as TabbedPage;
            if( tabbedPage != null )
            {
                // For a TabbedPage the selected tab's navigation is used, so pushed pages land in
                // that tab's stack.
                return tabbedPage.CurrentPage.Navigation;
            }

            return page.Navigation;
        }
    }
}
