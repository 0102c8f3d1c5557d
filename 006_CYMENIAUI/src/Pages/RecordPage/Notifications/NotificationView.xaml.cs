/*
 * Code-behind for a notification view whose layout comes entirely from its XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public partial class NotificationView : ContentView
    {
        public NotificationView()
        {
            this.InitializeComponent();
        }
    }
}
