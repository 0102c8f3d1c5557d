using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmUserPiecePage : Controls.BasePage
    {
        public ConfirmUserPiecePage() : base("VM Pro User Piece")
        {
            // The XAML shows VO2VenturiSize.Small as the Medium piece and Medium as Large.
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
