/*
 * Code-behind for a list cell whose layout comes from compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class TextViewCell : ViewCell
	{
		public TextViewCell ()
		{
			InitializeComponent ();
		}
	}
}
