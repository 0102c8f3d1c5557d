using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    /// <summary>
    /// Row with a switch that enables or disables one service of the device (its BindingContext is a
    /// MoreInfoServiceViewCellModel).
    /// </summary>
    public partial class MoreInfoServiceViewCell : ViewCell
    {
        public MoreInfoServiceViewCell()
        {
            InitializeComponent();
        }
    }
}
