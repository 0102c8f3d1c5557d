/*
 * Code-behind for a list cell that shows a picker, laid out in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.ViewCells
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ValuePickerViewCell : ViewCell
	{
		public ValuePickerViewCell ()
		{
			InitializeComponent ();
		}
	}
}
