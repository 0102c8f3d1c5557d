namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    /// <summary>
    /// Start-recording wizard step view; its BindingContext is the step's AmbientGasCalibrateVmProPageModel.
    /// </summary>
    public partial class AmbientGasCalibrateVmProPage : BaseStartRecordingView
    {
        public AmbientGasCalibrateVmProPage()
        {
            InitializeComponent();
        }
    }
}
