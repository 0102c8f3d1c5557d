/*
 * Code-behind for a carousel view whose content and layout are defined entirely in its XAML
 * markup.
 */
using System.Reactive.Disposables;
using System.Reactive.Linq;
using CYMENIA.UI.Controls.Carousel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices
{
    public partial class DevicesCarouselView : CarouselLayoutView
    {
        public DevicesCarouselView()
            => this.InitializeComponent();
    }
}
