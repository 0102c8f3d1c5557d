/*
 * A databoard tile view whose content comes entirely from its compiled XAML markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Controls.Databoard
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class DataboardTrainerSyncView : DataboardTileView
	{
		public DataboardTrainerSyncView()
		{
			// Builds the elements declared in the XAML, which are available only after this call.
			InitializeComponent();
		}
	}
}
