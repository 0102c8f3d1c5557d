namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    /// <summary>
    /// Start-recording wizard step view; its BindingContext is the step's AutomaticAmbientGasCalibrationVmProPageModel.
    /// </summary>
    public partial class AutomaticAmbientGasCalibrationVmProPage : BaseStartRecordingView
    {
        public AutomaticAmbientGasCalibrationVmProPage()
        {
            InitializeComponent();
        }
    }
}
