/*
 * Code-behind that only loads the XAML layout of the notification view.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Notifications
{
    public partial class NotificationView : ContentView
    {
        public NotificationView()
        {
            InitializeComponent();
        }
    }
}
