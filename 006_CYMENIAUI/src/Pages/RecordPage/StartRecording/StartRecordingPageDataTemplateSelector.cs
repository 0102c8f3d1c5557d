/*
 * Pairs each start-recording wizard step's view model type with a DataTemplate built from its page
 * type. All eleven pairs are registered once in the constructor through
 * BaseDataTemplateSelector.Register. The protocol selection and settings pairs use types from the
 * ProtocolPage namespace rather than this one.
 */
using CYMENIA.UI.Controls.Wizard.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    public class StartRecordingPageDataTemplateSelector : BaseDataTemplateSelector
    {
        public StartRecordingPageDataTemplateSelector()
        {
            // Each view model type appears once here; a step whose view model type has no line
            // gets no template from these registrations.
            Register(typeof(ConfirmAthletePageModel), new DataTemplate(typeof(ConfirmAthletePage)));
            Register(typeof(ConfirmMaskSizePageModel), new DataTemplate(typeof(ConfirmMaskSizePage)));
            Register(typeof(ConfirmUserPiecePageModel), new DataTemplate(typeof(ConfirmUserPiecePage)));
            Register(typeof(FlowCalibrateVmProPageModel), new DataTemplate(typeof(FlowCalibrateVmProPage)));
            Register(typeof(AmbientGasCalibrateVmProPageModel), new DataTemplate(typeof(AmbientGasCalibrateVmProPage)));
            Register(typeof(ValidateVO2DevicePageModel), new DataTemplate(typeof(ValidateVO2DevicePage)));
            Register(typeof(Pages.ProtocolPage.ProtocolSelectionPageModel), new DataTemplate(typeof(Pages.ProtocolPage.ProtocolSelectionPage)));
            Register(typeof(Pages.ProtocolPage.ProtocolSettingsPageModel), new DataTemplate(typeof(Pages.ProtocolPage.ProtocolSettingsPage)));
            Register(typeof(SessionDetailsPageModel), new DataTemplate(typeof(SessionDetailsPage)));
            Register(typeof(AutomaticAmbientGasCalibrationVmProPageModel), new DataTemplate(typeof(AutomaticAmbientGasCalibrationVmProPage)));
            Register(typeof(GasTankCalibrationPageModel), new DataTemplate(typeof(GasTankCalibrationPage)));
        }
    }
}
