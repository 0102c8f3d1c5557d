/*
 * A list cell that only loads its compiled XAML layout in its constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.OrganizationProfilePage
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class OrganizationViewCell : ViewCell
	{
		public OrganizationViewCell ()
		{
			InitializeComponent ();
		}
	}
}
