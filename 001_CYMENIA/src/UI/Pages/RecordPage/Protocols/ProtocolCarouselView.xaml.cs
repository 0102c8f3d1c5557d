/*
 * Loads its compiled XAML into a carousel layout view and adds no behaviour of its own.
 */
using CYMENIA.UI.Controls.Databoard;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Protocols
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ProtocolCarouselView : Controls.Carousel.CarouselLayoutView
    {
        public ProtocolCarouselView()
        {
            this.InitializeComponent();
        }
    }
}
