/*
 * Code-behind for a row whose button asks for confirmation before forcing a flow-sensor
 * calibration. Pressing the button shows a Yes/Cancel alert on the main thread, and only a "Yes"
 * answer calls the model's RequestForceDiffpCalib.
 */
using System;

using Xamarin.Forms;

using CYMENIA.Data;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoForceDiffPCalibViewCell : ViewCell
    {
        MoreInfoForceDiffPCalibViewCellModel model;

        public MoreInfoForceDiffPCalibViewCell(MoreInfoForceDiffPCalibViewCellModel _model)
        {
            InitializeComponent();
            model = _model;
            BindingContext = model;

            TapButton.Pressed += TapButton_Pressed;
        }

        void TapButton_Pressed(object sender, EventArgs e)
        {
            // The alert task is started on the main thread and handed to ThreadHelper.Forget, so
            // the press handler returns without awaiting it.
            ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                var response = await UIHelper.ShowAlertAsync(
                    "VM Pro - Force Flow Calibration", 
                    $"Are you sure you want to forcibly calibrate the flow sensor? If it is not passing " + 
                    $"the zero-point calibration, it means the device is measuring signal volatility. " + 
                    $"Using this feature could result in increased measurement error.", "Yes", null, "Cancel");
                // Any answer other than the exact string "Yes" skips the request.
                if (response.Equals("Yes"))
                {
                    model?.RequestForceDiffpCalib();
                }
            }));
        }

        public Session CurrentSession
        {
            get { return ((VO2Application)VO2Application.Current)?.SessionManager?.CurrentSession; }
        }
    }

    
}
