/*
 * Offers a gas recalibration for a device's PeldeTix handler. Pressing the button asks for
 * confirmation on the main thread. Only a Yes answer makes the model forward the request to the
 * handler. The model hides the cell when no handler exists.
 */
using System;
using CYMENIA.BaseTypes;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Threading;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo
{
    public partial class MoreInfoRecalibrateViewCell : ViewCell
    {
        /// <summary>
        /// Kept so that the button handler can reach the model without going through
        /// BindingContext.
        /// </summary>
        MoreInfoRecalibrateViewCellModel model;
        public MoreInfoRecalibrateViewCell(MoreInfoRecalibrateViewCellModel _model)
        {
            InitializeComponent();

            model = _model;
            BindingContext = model;

            TapButton.Pressed += TapButton_Pressed;
        }

        void TapButton_Pressed(object sender, EventArgs e)
        {
            // The alert runs as a detached task, so the Pressed handler returns at once and does
            // not await the outcome.
            ThreadHelper.Forget(ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                var result = await UIHelper.ShowAlertAsync("VM Pro", "Re-Calibrate now?", "Yes", null, "Cancel");
                // Only the exact Yes button text triggers recalibration; Cancel or any other
                // result does nothing.
                if (result.Equals("Yes"))
                {
                    model?.RequestRecalibration();
                }
            }, true));
        }

        public Data.Session CurrentSession => VO2Application.Current?.SessionManager?.CurrentSession;
    }

    public class MoreInfoRecalibrateViewCellModel : BaseObservableObject
    {
        public IDevice Device
        {
            get;
            private set;
        }

        bool _isCellVisible;
        public bool IsCellVisible
        {
            get => _isCellVisible;
            set
            {
                SetProperty(ref _isCellVisible, value);
            }
        }

        PeldeTixHandler _service;

        public MoreInfoRecalibrateViewCellModel(IDevice device)
        {
            Device = device;

            _service = device.GetServiceHandler<PeldeTixHandler>();
            // The cell hides when the device has no PeldeTix service. RequestRecalibration then
            // does nothing, because _service is null.
            IsCellVisible = (_service != null);
        }

        public void RequestRecalibration()
        {
            _service?.RequestRecalibration();
        }
    }
}
