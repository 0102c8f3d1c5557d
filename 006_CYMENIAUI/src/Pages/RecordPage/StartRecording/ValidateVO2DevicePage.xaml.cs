namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    /// <summary>
    /// Start-recording wizard step view; its BindingContext is the step's ValidateVO2DevicePageModel.
    /// </summary>
    public partial class ValidateVO2DevicePage : BaseStartRecordingView
    {
        public ValidateVO2DevicePage()
        {
            InitializeComponent();
        }
    }
}
