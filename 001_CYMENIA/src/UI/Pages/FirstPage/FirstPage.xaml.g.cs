using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.FirstPage
{
	public partial class FirstPage : global::Xamarin.Forms.ContentPage
	{
		public FirstPage ()
		{
			this.InitializeComponent ();

			if (Device.RuntimePlatform == "Android")
			{
				MainGrid.Margin = new Thickness(18);
			}
		}
	}
}
