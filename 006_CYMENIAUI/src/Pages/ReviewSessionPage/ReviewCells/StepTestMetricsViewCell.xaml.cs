/*
 * List cell that loads its compiled XAML layout, then gives its training-zone layout an item
 * template.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepTestMetricsViewCell : ViewCell
    {
        public StepTestMetricsViewCell()
        {
            // Must run first, since it assigns TrainingZoneItems from the XAML, and the next step
            // uses it.
            InitializeComponent();
            // One row per training zone, built by CreateStepTestMetricsTemplate.
            BindableLayout.SetItemTemplate(TrainingZoneItems, CreateStepTestMetricsTemplate());
        }
    }
}
