/*
 * Hosts a plot tile whose content comes from its XAML; size allocation adds nothing beyond the
 * base behavior.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Controls.Databoard
{
    public partial class DataboardTilePlotView : DataboardTileView
    {
        public DataboardTilePlotView()
        {
            InitializeComponent();
        }

        protected override void OnSizeAllocated(double width, double height)
        {
            base.OnSizeAllocated(width, height);
        }
    }
}
