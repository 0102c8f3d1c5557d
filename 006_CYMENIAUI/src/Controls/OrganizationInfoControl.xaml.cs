/*
 * Shows the current organization's name and cloud and data-sync status as four bindable properties
 * for the control's XAML to bind. The constructor attaches a ManagerLink that subscribes to the
 * organization manager's current-changed event and to the data-sync manager's busy and mode
 * events. Each of those events calls Refresh, which reads the managers through
 * DefaultServiceLocator and rewrites all four properties at once.
 */
using CYMENIA.Cloud;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Threading;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Controls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OrganizationInfoControl : ContentView
    {
        /// <summary>
        /// The defaults given here ("" and false) only hold until the constructor's first Refresh
        /// overwrites them.
        /// </summary>
        public static readonly BindableProperty OrganizationNameProperty = BindablePropertyHelper.Create<OrganizationInfoControl, string>(nameof(OrganizationName), "", BindingMode.OneWay);

        public static readonly BindableProperty IsCloudProperty = BindablePropertyHelper.Create<OrganizationInfoControl, bool>(nameof(IsCloud), false, BindingMode.OneWay);

        public static readonly BindableProperty IsCloudBusyProperty = BindablePropertyHelper.Create<OrganizationInfoControl, bool>(nameof(IsCloudBusy), false, BindingMode.OneWay);

        public static readonly BindableProperty IsDataSyncDisabledProperty = BindablePropertyHelper.Create<OrganizationInfoControl, bool>(nameof(IsDataSyncDisabled), false, BindingMode.OneWay);

        public OrganizationInfoControl()
        {
            InitializeComponent();

            // The managers are singletons, so they reach this control only through a weak link: a
            // control whose page is gone is neither kept alive nor refreshed by them.
            ManagerLink.Attach(this);
            // Attach runs before the first Refresh, so a manager change raised after that initial
            // read still reaches the control.
            Refresh();
        }

        public string OrganizationName
        {
            get { return (string)GetValue(OrganizationNameProperty); }
            set { SetValue(OrganizationNameProperty, value); }
        }

        public bool IsCloud
        {
            get { return (bool)GetValue(IsCloudProperty); }
            set { SetValue(IsCloudProperty, value); }
        }

        public bool IsCloudBusy
        {
            get { return (bool)GetValue(IsCloudBusyProperty); }
            set { SetValue(IsCloudBusyProperty, value); }
        }

        public bool IsDataSyncDisabled
        {
            get { return (bool)GetValue(IsDataSyncDisabledProperty); }
            set { SetValue(IsDataSyncDisabledProperty, value); }
        }

        private void Refresh()
        {
            // All manager reads and property assignments happen inside this one delegate passed to
            // ThreadHelper.RunOnMainThread, so the four values are set together.
            ThreadHelper.RunOnMainThread(() =>
                {
                    Organization organization = DefaultServiceLocator.Get<OrganizationManager>().Current;

                    string organizationName = string.Empty;
                    if (organization != null)
                    {
                        organizationName = organization.Name;
                    }

                    // Both a null current organization and an empty name display as "-". For
                    // example, with no organization, organizationName stays empty and the label
                    // shows "-".
                    OrganizationName = string.IsNullOrEmpty(organizationName) ? "-" : organizationName;
                    IsCloud = DefaultServiceLocator.Get<ICloudManager>().HasCurrentUser;
                    IsCloudBusy = DefaultServiceLocator.Get<IDataSyncManager>().IsBusy;
                    // This is true only when the mode equals DataSyncMode.Disabled; any other mode
                    // leaves the flag false.
                    IsDataSyncDisabled = DefaultServiceLocator.Get<IDataSyncManager>().Mode == DataSyncMode.Disabled;
                });
        }

        /// <summary>
        /// Hands the managers' events on to the control while it lives, and unhooks itself once
        /// the control has been collected.
        /// </summary>
        private sealed class ManagerLink
        {
            private readonly System.WeakReference<OrganizationInfoControl> _control;

            private ManagerLink(OrganizationInfoControl control)
            {
                _control = new System.WeakReference<OrganizationInfoControl>(control);
            }

            public static void Attach(OrganizationInfoControl control)
            {
                // The control keeps no reference to the link. Only the three event subscriptions
                // hold it, so the link lives as long as the managers do.
                var link = new ManagerLink(control);
                DefaultServiceLocator.Get<OrganizationManager>().CurrentChanged += link.OnChanged;
                DefaultServiceLocator.Get<IDataSyncManager>().IsBusyChanged += link.OnChanged;
                DefaultServiceLocator.Get<IDataSyncManager>().ModeChanged += link.OnChanged;
            }

            private void OnChanged(object sender, System.EventArgs e)
            {
                // While the control is alive, the subscriptions stay in place and each event
                // triggers a full Refresh.
                if (_control.TryGetTarget(out OrganizationInfoControl control))
                {
                    control.Refresh();
                    return;
                }

                // The link unhooks only when one of its three events fires after the control has
                // been collected. Each removal names this instance's OnChanged, so no other
                // subscriber is touched.
                DefaultServiceLocator.Get<OrganizationManager>().CurrentChanged -= OnChanged;
                DefaultServiceLocator.Get<IDataSyncManager>().IsBusyChanged -= OnChanged;
                DefaultServiceLocator.Get<IDataSyncManager>().ModeChanged -= OnChanged;
            }
        }
    }
}
