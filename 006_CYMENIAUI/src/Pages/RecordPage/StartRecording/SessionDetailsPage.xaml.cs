namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    /// <summary>
    /// Start-recording wizard step view; its BindingContext is the step's SessionDetailsPageModel.
    /// </summary>
    public partial class SessionDetailsPage : BaseStartRecordingView
    {
        public SessionDetailsPage()
        {
            InitializeComponent();
        }
    }
}
