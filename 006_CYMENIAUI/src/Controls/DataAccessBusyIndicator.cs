using System;
using CYMENIA.Data.DataAccess.Sync;
using CYMENIA.Threading;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Controls
{
    /// <summary>
    /// Overlay that shows a running activity indicator while the data sync manager is busy reading
    /// or writing data, and is hidden otherwise. It lets touches through to the page below.
    /// </summary>
    public class DataAccessBusyIndicator : ContentView
    {
        public static readonly BindableProperty IsBusyProperty =
            BindablePropertyHelper.Create<DataAccessBusyIndicator, bool>(nameof(IsBusy), false, BindingMode.OneWay,
                (control, oldValue, newValue) => control.IsVisible = newValue);

        public DataAccessBusyIndicator()
        {
            InputTransparent = true;
            IsVisible = false;

            var indicator = new ActivityIndicator
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                WidthRequest = 34,
                HeightRequest = 34,
                IsRunning = true,
            };
            Content = new StackLayout
            {
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Children = { indicator, new Label { Text = "Accessing data...", HorizontalTextAlignment = TextAlignment.Center } },
            };

            var syncManager = DefaultServiceLocator.Get<IDataSyncManager>();
            if (syncManager != null)
            {
                syncManager.IsBusyChanged += OnIsBusyChanged;
                IsBusy = syncManager.IsBusy;
            }
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        private void OnIsBusyChanged(object sender, EventArgs e)
        {
            // The sync manager reports from background threads; the view is changed on the main thread.
            ThreadHelper.RunOnMainThread(() => IsBusy = ((IDataSyncManager)sender).IsBusy);
        }
    }
}
