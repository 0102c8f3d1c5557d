using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    /// <summary>
    /// The page that shows which user piece the user should confirm prior to recording.
    /// </summary>
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ConfirmUserPiecePage : BaseStartRecordingView
    {
        #region Constructors

        /// <summary>
        /// Class constructor.
        /// </summary>
        public ConfirmUserPiecePage()
        {
            // Builds the compiled XAML, whose triggers swap the picture, range text and checkmark
            // whenever VenturiSizeLocal changes.
            InitializeComponent();
        }

        #endregion
    }
}
