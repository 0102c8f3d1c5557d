namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    /// <summary>
    /// Start-recording wizard step view; its BindingContext is the step's GasTankCalibrationPageModel.
    /// </summary>
    public partial class GasTankCalibrationPage : BaseStartRecordingView
    {
        public GasTankCalibrationPage()
        {
            InitializeComponent();
        }
    }
}
