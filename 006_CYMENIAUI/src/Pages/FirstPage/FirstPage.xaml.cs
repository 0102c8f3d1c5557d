/*
 * Loads the page's XAML layout, then on Android adds an 18-unit margin around the main grid.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.FirstPage
{
    public partial class FirstPage : ContentPage
    {
        public FirstPage()
        {
            // Creates MainGrid, so this must run before its margin is set below.
            InitializeComponent();
            if (Device.RuntimePlatform == Device.Android)
            {
                MainGrid.Margin = new Thickness(18);
            }
        }
    }
}
