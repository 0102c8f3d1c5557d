/*
 * Code-behind for a carousel page view that only loads its XAML-defined layout on construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Carousel;

namespace CYMENIA.UI.Pages.RecordPage.Devices
{
    public partial class DevicesCarouselView : CarouselLayoutView
    {
        public DevicesCarouselView()
        {
            InitializeComponent();
        }
    }
}
