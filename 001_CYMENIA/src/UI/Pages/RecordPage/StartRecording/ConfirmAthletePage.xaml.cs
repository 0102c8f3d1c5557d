/*
 * Code-behind for an ahead-of-time compiled XAML page that passes a fixed string to the BasePage
 * constructor, then loads its markup.
 */
using Xamarin.Forms.Xaml;
using CYMENIA.UI.Controls;
namespace CYMENIA.UI.Pages.RecordPage.StartRecording {
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute (global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    public partial class ConfirmAthletePage : BasePage {
        public ConfirmAthletePage() : base("Confirm Athlete") {
            // Builds the XAML-declared controls; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
