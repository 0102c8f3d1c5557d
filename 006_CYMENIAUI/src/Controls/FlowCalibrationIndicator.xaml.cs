using System;
using CYMENIA.Core.Message;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Threading;
using CYMENIA.Util;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace CYMENIA.UI.Controls
{

    public partial class FlowCalibrationIndicator : ContentView
    {
        /// <summary>
        /// The constructor reads this before any caller can set it, so the startup hide always
        /// happens. Changing it afterwards only affects later reports and connection checks.
        /// </summary>
        public bool DoHideWhenNotCalibrating = true;
        const double MaxProgress = 100;
        const double MinProgress = 0;


        public FlowCalibrationIndicator() : base()
        {
            InitializeComponent();

            if (DoHideWhenNotCalibrating)
            {
                // default to hidden during startup until the device connects and can be polled for correct value
                base.Opacity = 0;
            }

            // no progress until we get the first report
            progressCtrl.Progress = MinProgress;

            // The messenger and the device central live as long as the app, so they reach this
            // control only through a weak link: a control whose page is gone is neither kept alive
            // nor updated by them.
            ServiceLink.Attach(this);
            UpdateVisibility();
		}

        private void OnFlowCalibrationEvent(object sender, VO2FlowCalibrationEvent message)
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                // A null report keeps these defaults and counts as calibrated, so the control
                // hides and the bar shows full.
                bool doCalibrate = false;
                double progress = 0;
                if (message != null)
                {
                    doCalibrate = !message.IsCalibrated;
                    progress = message.Progress;
                }

                if (DoHideWhenNotCalibrating)
                {
                    base.Opacity = (doCalibrate ? CYMENIA.Constants.OPACTY_FULL : CYMENIA.Constants.OPACTY_ZERO);
                }
                // A negative report is clamped to zero. Once calibrated, the bar stays at 100
                // whatever progress was last reported.
                progressCtrl.Progress = doCalibrate
                    ? Math.Max(MinProgress, progress)
                    : MaxProgress;
            });
        }

        private void DeviceCentral_ConnectedDevicesChanged(object sender, EventArgs e)
        {
            UpdateVisibility();
        }

        /// <summary>
        /// This can only hide, never show. Any early return leaves doCalibrate false, so a missing
        /// locator entry, device or handler hides the control. Only a calibration report can make
        /// it visible.
        /// </summary>
        private void UpdateVisibility()
        {
            bool doCalibrate = false;
            try
            {
                DeviceCentral deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();
                if (deviceCentral == null)
                    return;
                IDevice connectedDevice = deviceCentral.FindConnectedDeviceWithServiceHandler<IPeldeTixHandler>();
                if (connectedDevice == null)
                    return;
                IPeldeTixHandler masterService = connectedDevice.GetServiceHandler<IPeldeTixHandler>();
                if (masterService == null)
                    return;
                doCalibrate = !masterService.IsSyringeCalibrated;
            }
            finally
            {
                if (!doCalibrate && DoHideWhenNotCalibrating)
                {
                    base.Opacity = CYMENIA.Constants.OPACTY_ZERO;
                }
            }
        }

        /// <summary>
        /// Hands the calibration messages and device changes on to the control while it lives,
        /// and unhooks itself once the control has been collected.
        /// </summary>
        private sealed class ServiceLink
        {
            private readonly WeakReference<FlowCalibrationIndicator> _control;

            private ServiceLink(FlowCalibrationIndicator control)
            {
                _control = new WeakReference<FlowCalibrationIndicator>(control);
            }

            public static void Attach(FlowCalibrationIndicator control)
            {
                var link = new ServiceLink(control);
                MessageHelper.Subscribe<VO2FlowCalibrationEvent>(link, link.OnFlowCalibrationEvent);
                // this also fires when the device is initially seen.. so we don't really need the bluetooth_connect messages but use of this we get more details when available
                DefaultServiceLocator.Get<DeviceCentral>().ConnectedDevicesChanged += link.OnConnectedDevicesChanged;
            }

            private void OnFlowCalibrationEvent(object sender, VO2FlowCalibrationEvent message)
            {
                if (TryGetControl(out FlowCalibrationIndicator control))
                {
                    control.OnFlowCalibrationEvent(sender, message);
                }
            }

            private void OnConnectedDevicesChanged(object sender, EventArgs e)
            {
                if (TryGetControl(out FlowCalibrationIndicator control))
                {
                    control.DeviceCentral_ConnectedDevicesChanged(sender, e);
                }
            }

            private bool TryGetControl(out FlowCalibrationIndicator control)
            {
                if (_control.TryGetTarget(out control))
                {
                    return true;
                }

                MessageHelper.Unsubscribe<VO2FlowCalibrationEvent>(this);
                DefaultServiceLocator.Get<DeviceCentral>().ConnectedDevicesChanged -= OnConnectedDevicesChanged;
                return false;
            }
        }
    }
}
