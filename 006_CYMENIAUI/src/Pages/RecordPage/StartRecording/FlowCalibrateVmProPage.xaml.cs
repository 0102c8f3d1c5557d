namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    /// <summary>
    /// Start-recording wizard step view; its BindingContext is the step's FlowCalibrateVmProPageModel.
    /// </summary>
    public partial class FlowCalibrateVmProPage : BaseStartRecordingView
    {
        public FlowCalibrateVmProPage()
        {
            InitializeComponent();
        }
    }
}
