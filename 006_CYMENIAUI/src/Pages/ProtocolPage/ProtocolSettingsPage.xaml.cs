using CYMENIA.UI.Pages.RecordPage.StartRecording;

namespace CYMENIA.UI.Pages.ProtocolPage
{
    /// <summary>
    /// Start-recording wizard step that shows a ProtocolSettingsPageModel: the protocol's name,
    /// description and grouped settings (numbers and choices); Next comes from the wizard.
    /// </summary>
    public partial class ProtocolSettingsPage : BaseStartRecordingView
    {
        public ProtocolSettingsPage()
        {
            InitializeComponent();
        }
    }
}
