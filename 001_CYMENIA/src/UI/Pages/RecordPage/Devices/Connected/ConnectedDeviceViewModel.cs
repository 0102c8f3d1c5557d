/*
 * Keeps one device row's display state in step with an IDevice and, when one is attached, its
 * PeldeTix handler. Attaching a model subscribes to the device's service and interrogation events
 * and replays both at once, so the flags reflect the device without waiting for an event. Whenever
 * the services change, the handler's state, breath, venturi and mask events are reattached and
 * replayed. Status text and indicator color are assigned on the main thread. A calibration message
 * subscription lets calibration progress update the status of the matching row.
 */
using System;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Threading;
using CYMENIA.UI.Message;
using CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo;
using CYMENIA.UI.ViewModels;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Devices.Connected
{
    /// <summary>
    /// View model for one device row. It shows whether a PeldeTix handler is present, its status
    /// text, whether interrogation is done, the breath indicator color and the venturi and mask
    /// sizes.
    /// </summary>
    public class ConnectedDeviceViewModel : ViewModel<IDevice>
    {
        /// <summary>
        /// Backing fields; the properties go through SetProperty so that bound views are notified.
        /// </summary>
        private bool _hasVO2Service;
        private string _vO2ServiceStatus;
        private bool _isDeviceIntegrated;
        private Color _inaleIndicatorColor;

        public IBaseCommand MoreInfoCommand { get; private set; }

        public ConnectedDeviceViewModel(IDevice device) 
            : base(null)
        {
            MoreInfoCommand = new AsyncCommand(ShowMoreInfoPageAsync);

            // Both flags start false and are set from the device by the replayed service and
            // interrogation handlers.
            HasVO2Service = false;
            IsDeviceIntegrated = false;

            Model = device;

            // Calibration messages are shared by every row, so each row acts only on a message
            // whose handler belongs to its own device, and only while a PeldeTix service is
            // present.
            MessageHelper.Subscribe<VO2CalibrationEvent>(this, (sender, message) =>
            {
                if (Model != null && HasVO2Service)
                {
                    var vo2Handler = sender as PeldeTixHandler;
                    if (vo2Handler != null && vo2Handler.Device == Model)
                    {
                        UpdateVo2Status(vo2Handler);
                    }
                }
            });

            // This seeds the indicator color from the current breath state, so the row does not
            // keep its default color until the first breath change arrives.
            var vo2Handler = Model.GetServiceHandler<PeldeTixHandler>();
            if (vo2Handler != null)
            {
                Vo2Handler_BreathStateChanged(this, vo2Handler.BreathState);
            }
        }

        public string UserDescription
        {
            get
            {
                // A blank or whitespace description is returned as a single space rather than an
                // empty string.
                UserDeviceSettings settings = Model.GetSettings<UserDeviceSettings>();
                if (!string.IsNullOrWhiteSpace(settings.UserDescription))
                {
                    return settings.UserDescription;
                }
                else
                {
                    return " ";
                }
            }
        }

        public bool HasVO2Service
        {
            get
            {
                return _hasVO2Service;
            }
            private set
            {
                SetProperty(ref _hasVO2Service, value);
            }
        }

        public string VO2ServiceStatus
        {
            get
            {
                return _vO2ServiceStatus;
            }
            private set
            {
                SetProperty(ref _vO2ServiceStatus, value);
            }
        }

        public bool IsDeviceIntegrated
        {
            get
            {
                return _isDeviceIntegrated;
            }
            private set
            {
                SetProperty(ref _isDeviceIntegrated, value);
            }
        }

        #region Config Settings

        /// <summary>
        /// A live handler's value wins. Stored settings are used only when no PeldeTix handler is
        /// attached.
        /// </summary>
        public VO2VenturiSize VenturiSize
        {
            get
            {
                PeldeTixHandler vo2Handler = Model.GetServiceHandler<PeldeTixHandler>();
                if (vo2Handler != null)
                {
                    return vo2Handler.VenturiSize;
                }
                else
                {
                    return Model.GetSettings<PeldeTixSettings>().VenturiSize;
                }
            }
        }

        /// <summary>
        /// The size is written to the stored PeldeTix settings only. The getter still returns the
        /// handler's value while a handler is attached, so the view sees the new size only if the
        /// handler itself reports it.
        /// </summary>
        public void SetVenturiSize(VO2VenturiSize value)
        {
            if (Model != null)
            {
                PeldeTixSettings settings = Model.GetSettings<PeldeTixSettings>();
                settings.VenturiSize = value;
                // The settings are fetched, changed and passed back through SetSettings to store
                // the new value.
                Model.SetSettings(settings);
            }
        }

        public VO2MaskSize MaskSize
        {
            get
            {
                PeldeTixHandler vo2Handler = Model.GetServiceHandler<PeldeTixHandler>();
                if (vo2Handler != null)
                {
                    return vo2Handler.MaskSize;
                }
                else
                {
                    return Model.GetSettings<PeldeTixSettings>().MaskSize;
                }
            }
        }

        public void SetMaskSize(VO2MaskSize value)
        {
            if (Model != null)
            {
                PeldeTixSettings settings = Model.GetSettings<PeldeTixSettings>();
                settings.MaskSize = value;
                Model.SetSettings(settings);
            }
        }

        #endregion

        /// <summary>
        /// Handlers are moved from the old device to the new one. A disposed new device gets no
        /// subscriptions and no replay.
        /// </summary>
        protected override void OnModelChanged(IDevice newModel, IDevice oldModel)
        {
            base.OnModelChanged(newModel, oldModel);

            if (oldModel != null)
            {
                oldModel.ServicesChanged -= OnServicesChanged;
                oldModel.InterrogationStateChanged -= OnInterrogationStateChanged;
            }

            if (newModel != null && !newModel.IsDisposed)
            {
                newModel.ServicesChanged += OnServicesChanged;
                newModel.InterrogationStateChanged += OnInterrogationStateChanged;

                // The current interrogation state is passed as both old and new state, so the
                // handler recomputes IsDeviceIntegrated from the device as it is now.
                OnInterrogationStateChanged(newModel, new DeviceInterrogationStateChangedEventArgs(newModel, newModel.InterrogationState, newModel.InterrogationState));
                OnServicesChanged(newModel, EventArgs.Empty);
            }
        }

        private void OnInterrogationStateChanged(object sender, DeviceInterrogationStateChangedEventArgs e)
        {
            // Events from any device other than the current model are ignored, for example from a
            // device that was replaced but still holds a subscription.
            if (sender != Model)
            {
                return;
            }

            // A disposed model drops its own subscription, but the flag below is still updated
            // once from its final state.
            if (Model.IsDisposed)
            {
                Model.InterrogationStateChanged -= OnInterrogationStateChanged;
            }

            // Only the Completed state counts as integrated; every other state clears the flag.
            IsDeviceIntegrated = Model.InterrogationState == DeviceInterrogationState.Completed;
        }

        private void OnServicesChanged(object sender, EventArgs e)
        {
            if (sender != Model)
            {
                return;
            }

            if (Model.IsDisposed)
            {
                Model.ServicesChanged -= OnServicesChanged;
            }

            // Each handler is removed before it is added, because ServicesChanged can fire many
            // times for the same handler and each pass would otherwise stack another subscription.
            var vo2Handler = Model.GetServiceHandler<PeldeTixHandler>();
            if (vo2Handler != null)
            {
                HasVO2Service = true;

                vo2Handler.StateChanged -= OnVO2StateChanged;
                vo2Handler.StateChanged += OnVO2StateChanged;

                vo2Handler.BreathStateChanged -= Vo2Handler_BreathStateChanged;
                vo2Handler.BreathStateChanged += Vo2Handler_BreathStateChanged;

                // VenturiSize Events
                vo2Handler.VenturiSizeChanged -= OnVo2VenturiSizeChanged;
                vo2Handler.VenturiSizeChanged += OnVo2VenturiSizeChanged;

                // MaskSize Events
                vo2Handler.MaskSizeChanged -= OnVo2MaskSizeChanged;
                vo2Handler.MaskSizeChanged += OnVo2MaskSizeChanged;

                // The current state and sizes are replayed so that the status text and both size
                // properties are correct right after the handler appears.
                OnVO2StateChanged(vo2Handler, vo2Handler.State);
                OnVo2VenturiSizeChanged(vo2Handler, vo2Handler.VenturiSize);
                OnVo2MaskSizeChanged(vo2Handler, vo2Handler.MaskSize);
            }
            else
            {
                // Without a handler, calibration messages are no longer relevant to this row, so
                // its subscription is dropped.
                MessageHelper.Unsubscribe<VO2CalibrationEvent>(this);

                HasVO2Service = false;
            }
        }


        public Color InaleIndicatorColor
        {
            get { return _inaleIndicatorColor; }
            set
            {
                // The color is assigned only when it differs from the current value.
                if (_inaleIndicatorColor != value)
                {
                    SetProperty (ref _inaleIndicatorColor, value);
                }
            }
        }

        private void Vo2Handler_BreathStateChanged(object sender, BreathState e)
        {
            // The color is assigned on the main thread, like every status update in this class.
            ThreadHelper.RunOnMainThread(() => 
            {
                InaleIndicatorColor = BreathStateHelper.GetColor(e);
            });
        }

        private void OnVO2StateChanged(object sender, PeldeTixDeviceState state)
        {
            var vo2Handler = sender as PeldeTixHandler;
            if (vo2Handler != null)
            {
                UpdateVo2Status(vo2Handler);
            }
        }

        /// <summary>
        /// Status text priority: a disposed handler gives an empty string, calibration gives the
        /// progress string, and otherwise the result is "State: " plus the enum member name. A
        /// value with no defined name makes Enum.GetName return null, which leaves just "State: ".
        /// </summary>
        private void UpdateVo2Status(PeldeTixHandler service)
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                if (service.IsDisposed)
                {
                    VO2ServiceStatus = "";
                }
                else if (service.IsCalibrating)
                {
                    VO2ServiceStatus = service.CalibrationInformation.GetSafeCalibrationProgressString();
                }
                else
                {
                    VO2ServiceStatus = "State: " + Enum.GetName(typeof(PeldeTixDeviceState), service.State);
                }
            });
        }

        private void OnVo2VenturiSizeChanged(object sender, VO2VenturiSize size)
        {
            // The size argument is not used; the property getter reads the size from the handler
            // again.
            if (!(sender is PeldeTixHandler))
            {
                return;
            }

            RaisePropertyChanged(nameof(VenturiSize));
        }

        private void OnVo2MaskSizeChanged(object sender, VO2MaskSize size)
        {
            if (!(sender is PeldeTixHandler))
            {
                return;
            }

            RaisePropertyChanged(nameof(MaskSize));
        }

        /// <summary>
        /// The modal page is pushed and then its Completed task is awaited. Raising UserDescription
        /// afterwards lets the row show a description edited on that page.
        /// </summary>
        private async Task ShowMoreInfoPageAsync()
        {
            var pageModel = new MoreInfoPageModel(this);
            var moreInfoPage = new MoreInfoPage(pageModel);
            await ViewModel.GetNavigation().PushModalAsync(moreInfoPage);

            await pageModel.Completed;
            RaisePropertyChanged(nameof(UserDescription));
        }
    }
}
