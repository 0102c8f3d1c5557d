/*
 * Xamarin.Forms page built from compiled XAML, passing a fixed string to the BasePage constructor.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmUserPiecePage : Controls.BasePage
    {
        public ConfirmUserPiecePage() : base("VM Pro User Piece")
        {
            // Loads the XAML-defined layout, so named elements exist only after this call.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            // Only defers to BasePage.
            base.OnAppearing();
        }
    }
}
