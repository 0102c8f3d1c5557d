/*
 * A Xamarin.Forms list cell whose content is defined in its XAML, which is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreInfoPropertyViewCell : ViewCell
    {
        public MoreInfoPropertyViewCell()
        {
            // Builds the views declared in the XAML; without this call the cell shows nothing.
            InitializeComponent();
        }
    }
}
