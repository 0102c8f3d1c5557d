using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.ReviewSessionPage.ReviewCells
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class StepTestMetricsViewCell : ViewCell
    {
        /// <summary>
        /// Cell has no logic of its own; cards bind to whatever BindingContext the list item
        /// provides.
        /// </summary>
        public StepTestMetricsViewCell()
        {
            // Must run before anything touches the XAML-declared elements.
            InitializeComponent();
        }
    }
}
