/*
 * Code-behind for a view whose XAML is compiled at build time and loaded on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Protocols
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProtocolCarouselView
    {
        public ProtocolCarouselView()
        {
            // Builds the XAML-declared elements; named elements stay unset until this runs.
            this.InitializeComponent();
        }
    }
}
