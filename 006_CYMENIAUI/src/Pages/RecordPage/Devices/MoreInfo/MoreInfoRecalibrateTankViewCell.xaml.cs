/*
 * Shows a device row that, once the user confirms, reruns gas tank calibration as a single-step
 * wizard on a modal start-recording page. The press handler runs on the main thread, prompts, pops
 * navigation to the root and then opens the page over it.
 */
using Humanizer;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.Threading;
using CYMENIA.Util;
using CYMENIA.UI.ViewModels;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Controls.Wizard.ViewModels;


namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MoreInfoRecalibrateTankViewCell : ViewCell
    {
        readonly MoreInfoRecalibrateTankViewCellModel model;

        public MoreInfoRecalibrateTankViewCell(MoreInfoRecalibrateTankViewCellModel _model)
        {
            InitializeComponent();
            model = _model;
            BindingContext = model;
            TapButton.Pressed += TapButton_Pressed;
        }

        void TapButton_Pressed(object sender, EventArgs e)
        {

            ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                var result = await UIHelper.ShowAlertAsync("PeldeTix Analyzer", "Re-do gas tank calibration now?", "Yes", null, "Cancel", false);
                if (result.Equals("Yes"))
                {
                    // Unlike the flow and ambient rows, nothing is requested from the model or
                    // device before the wizard opens; this cell only drives navigation.
                    await NavigationUtil.PopToRootAsync(ViewModel.GetNavigation());

                    var gasTankCalibrateVmProPageModel = new StartRecording.GasTankCalibrationPageModel();

                    var items = new WizardItemViewModel[] { gasTankCalibrateVmProPageModel };

                    // With one wizard item, the gas tank step is the whole flow; the page is
                    // disposed after the awaited modal display returns.
                    using (var page = new StartRecording.StartRecordingPage(new StartRecording.StartRecordingPageModel(new WizardViewModel(items))))
                    {
                        await page.ShowModalAsync(ViewModel.GetNavigation());
                    }
                }
            }, true));
        }

        public Data.Session CurrentSession { get => DefaultServiceLocator.Get<Data.SessionManager>().CurrentSession; }
    }
}
