/*
 * Code-behind for a carousel page that builds its XAML layout and adds no behavior of its own.
 */
using CYMENIA.UI.Controls.Carousel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Databoard
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DataboardCarouselView : CarouselLayoutView
    {
        public DataboardCarouselView()
        {
            InitializeComponent();
        }
    }
}
