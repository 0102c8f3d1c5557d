/*
 * A row cell for one read-only label and value pair, supplied through BindingContext.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoPropertyViewCell : ViewCell
    {
        public MoreInfoPropertyViewCell()
        {
            InitializeComponent();
        }
    }
}
