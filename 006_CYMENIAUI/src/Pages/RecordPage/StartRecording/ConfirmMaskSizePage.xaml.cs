/*
 * Code-behind for a XAML page based on BaseStartRecordingView, with its markup compiled at build
 * time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmMaskSizePage : BaseStartRecordingView
    {
        public ConfirmMaskSizePage()
        {
            // Builds the controls declared in the XAML; named elements stay null until this runs.
            InitializeComponent();
        }
    }
}
