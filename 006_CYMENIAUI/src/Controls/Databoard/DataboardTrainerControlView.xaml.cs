/*
 * Code-behind for a Xamarin.Forms tile view that builds its XAML-declared layout on construction.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Controls.Databoard
{
    public partial class DataboardTrainerControlView : DataboardTileView
    {
        public DataboardTrainerControlView()
        {
            // Without this call, none of the XAML-declared controls are created.
            this.InitializeComponent();
        }
    }
}
