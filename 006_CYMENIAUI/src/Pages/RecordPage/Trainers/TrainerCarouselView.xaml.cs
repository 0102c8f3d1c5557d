/*
 * Code-behind for a carousel view whose layout is defined and compiled from XAML; the constructor
 * only builds that layout.
 */
using CYMENIA.UI.Controls.Carousel;

namespace CYMENIA.UI.Pages.RecordPage.Trainers
{
    using Humanizer;
    using OxyPlot;


    using Xamarin.CommunityToolkit.ObjectModel;
    using Xamarin.Essentials;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    using CYMENIA.Common;
    using CYMENIA.UI.Controls.Databoard;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TrainerCarouselView : CarouselLayoutView
    {
        public TrainerCarouselView()
        {
            // Loads the XAML-declared elements, so none of them exist before this call.
            InitializeComponent();
        }
    }
}
