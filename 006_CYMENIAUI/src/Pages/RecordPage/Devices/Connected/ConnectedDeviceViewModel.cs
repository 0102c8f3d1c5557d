/*
 * Backs the card for one connected device and mirrors its state into bindable properties. The base
 * is built with no model, and the device is assigned last. OnModelChanged then detaches from any
 * previous device and attaches to the new device's interrogation and service events. When the
 * device's services change, the PeldeTix handler's events are attached or detached, and status,
 * breath state and size values are seeded from the handler's current state. Handler events rebuild
 * the VO2, gas and flow status strings on the main thread, and gas calibration messages from the
 * same device do likewise. The parent's ItemUpdated counter is bumped on each services
 * re-evaluation. The More Info modal refreshes UserDescription once it completes.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Data;
using CYMENIA.Common.Data;
using CYMENIA.Core.Message;
using CYMENIA.IO;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix.EventArgs;
using CYMENIA.Threading;
using CYMENIA.UI.Controls;
using CYMENIA.UI.Pages.RecordPage.Devices.MoreInfo;
using CYMENIA.UI.ViewModels;
using CYMENIA.UI.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.RecordPage.Devices.Connected
{
    /// <summary>
    /// This view model is for a Device which has been connected.
    /// </summary>
    public class ConnectedDeviceViewModel : ViewModel<IDevice>
    {
        /// <summary>
        /// Used only to increment ItemUpdated each time the service set is re-evaluated.
        /// </summary>
        private DevicesCarouselViewModel _parentViewModel;
        
        private bool _hasVO2Service;
        private string _vo2ServiceStatus;
        private string _gasCalibrationStatus;
        private string _syringeCalibrationStatus;
        private Color _breathStateIndicatorColor;
        private string _breathStateStatus;

        /// <summary>
        /// Becomes true only once the device's interrogation state is Completed.
        /// </summary>
        private bool _isDeviceIntegrated;
        public ConnectedDeviceViewModel(DevicesCarouselViewModel parentViewModel, IDevice device) : base(null)
        {
            _parentViewModel = parentViewModel;

            MoreInfoCommand = new AsyncCommand(ShowMoreInfoPageAsync);

            HasVO2Service = false;
            IsDeviceIntegrated = false;

            // The device is assigned after the parent, command and flags are set, so anything the
            // assignment runs already sees them.
            Model = device;
        }

        public IBaseCommand MoreInfoCommand { get; }

        public string UserDescription
        {
            get
            {
                // The settings are read on every get, so a description changed through the More
                // Info page shows once this property is raised again.
                var setting = Model.GetSettings<UserDeviceSettings>();

                var userDescription = setting.UserDescription;
                if (!string.IsNullOrWhiteSpace(userDescription))
                {
                    return userDescription;
                }
                else
                {
                    return " ";     // Use a space to reserve a line
                }
            }
        }

        public bool HasVO2Service
        {
            get => _hasVO2Service;
            private set => SetProperty(ref _hasVO2Service, value);
        }

        public string VO2ServiceStatus
        {
            get => _vo2ServiceStatus;
            private set => SetProperty(ref _vo2ServiceStatus, value);
        }

        public string GasCalibrationStatus
        {
            get => _gasCalibrationStatus;
            private set => SetProperty(ref _gasCalibrationStatus, value);
        }

        public string SyringeCalibrationStatus
        {
            get => _syringeCalibrationStatus;
            private set => SetProperty(ref _syringeCalibrationStatus, value);
        }

        public bool IsDeviceIntegrated {
            get => _isDeviceIntegrated;
            private set => SetProperty(ref _isDeviceIntegrated, value);
        }

        /// <summary>
        /// The live handler's value wins. Stored PeldeTix settings are used only when the device
        /// has no PeldeTix handler.
        /// </summary>
        public VO2VenturiSize VenturiSize
        {
            get
            {
                var handler = Model.GetServiceHandler<IPeldeTixHandler>();

                if (handler != null)
                {
                    return handler.VenturiSize;
                }
                else
                {
                    return Model.GetSettings<PeldeTixSettings>().VenturiSize;
                }
            }
        }

        /// <summary>
        /// This only writes settings and raises no PropertyChanged. While a handler exists, the
        /// getter keeps returning the handler's value until the handler reports VenturiSizeChanged.
        /// </summary>
        public void SetVenturiSize(VO2VenturiSize value)
        {
            if (Model != null)
            {
                // Settings are read, changed and written back as a whole so other PeldeTix
                // settings keep their values.
                var settings = Model.GetSettings<PeldeTixSettings>();
                settings.VenturiSize = value;
                Model.SetSettings(settings);
            }
        }

        /// <summary>
        /// The same lookup order as VenturiSize: the live handler first, then stored settings.
        /// </summary>
        public VO2MaskSize MaskSize
        {
            get
            {
                var handler = Model.GetServiceHandler<IPeldeTixHandler>();

                if (handler != null)
                {
                    return handler.MaskSize;
                }
                else
                {
                    return Model.GetSettings<PeldeTixSettings>().MaskSize;
                }
            }
        }

        public VO2ReportingMode ReportingMode
        {
            get
            {
                // Unlike the other getters this asks for the concrete PeldeTixHandler, so an
                // IPeldeTixHandler of another type falls back to stored settings.
                var handler = Model.GetServiceHandler<PeldeTixHandler>();
                if (handler != null)
                {
                    return handler.ReportingMode;
                }
                else
                {
                    return Model.GetSettings<PeldeTixSettings>().ReportingMode;
                }
            }
        }

        /// <summary>
        /// Reads, changes and writes the whole settings object, like SetVenturiSize. It raises no
        /// PropertyChanged.
        /// </summary>
        public void SetMaskSize(VO2MaskSize value)
        {
            if (Model != null)
            {
                var settings = Model.GetSettings<PeldeTixSettings>();
                settings.MaskSize = value;
                Model.SetSettings(settings);
            }
        }


        #region Model Handling
        /// <summary>
        /// Detaches every handler from the old device and its PeldeTix service before wiring the
        /// new one, so a recycled card never reacts to a device it no longer shows.
        /// </summary>
        protected override void OnModelChanged(IDevice newModel, IDevice oldModel)
        {
            // The base runs first, before any events are rewired.
            base.OnModelChanged(newModel, oldModel);

            if (oldModel != null)
            {
                oldModel.ServicesChanged -= OnServicesChanged;
                oldModel.InterrogationStateChanged -= OnInterrogationStateChanged;

                // This is the PeldeTix handler the old device has at the moment of the switch. Its
                // seven events are detached so it no longer updates this card.
                var vo2model = oldModel.GetServiceHandler<IPeldeTixHandler>();
                if (vo2model != null)
                {
                    vo2model.StateChanged -= OnVO2StateChanged;
                    vo2model.BreathStateChanged -= OnVO2HandlerBreathStateChanged;
                    vo2model.VenturiSizeChanged -= OnVO2VenturiSizeChanged;
                    vo2model.MaskSizeChanged -= OnVO2MaskSizeChanged;
                    vo2model.SyringeFlagsChanged -= OnVO2HandlerSyringeFlagsChanged;
                    vo2model.SyringeProgressChanged -= OnVO2HandlerSyringeProgressChanged;
                    vo2model.ReportingModeChanged -= OnVO2HandlerReportingModeChanged;
                }

                // Removes this card's gas calibration subscription. A new one is added below only
                // for a live new model.
                MessageHelper.Unsubscribe<VO2GasCalibrationEvent>(this);
            }

            // A null or disposed new model gets no wiring. HasVO2Service and the status strings
            // keep their last values.
            if (newModel != null && !newModel.IsDisposed)
            {
                // Removing before adding means setting the same device twice still leaves only one
                // attached handler.
                newModel.ServicesChanged -= OnServicesChanged;
                newModel.ServicesChanged += OnServicesChanged;

                newModel.InterrogationStateChanged -= OnInterrogationStateChanged;
                newModel.InterrogationStateChanged += OnInterrogationStateChanged;
                // A synthetic event with equal old and new states seeds IsDeviceIntegrated from
                // the device's current interrogation state.
                OnInterrogationStateChanged(newModel, new DeviceInterrogationStateChangedEventArgs(newModel, newModel.InterrogationState, newModel.InterrogationState));

                // Runs the service check once now, so a PeldeTix handler that already exists is
                // wired and shown without waiting for an event.
                OnServicesChanged(newModel, EventArgs.Empty);

                // Gas calibration messages are broadcast. This handler reacts only while the card
                // has a VO2 service and the sender's Device is this card's Model.
                MessageHelper.Subscribe<VO2GasCalibrationEvent>(this, (sender, message) =>
                {
                    if (Model != null && HasVO2Service)
                    {
                        if (sender is IPeldeTixHandler vo2model && vo2model.Device == Model)
                        {
                            UpdateVo2Status(vo2model);
                        }
                    }
                });
            }

            // Raised on every model change, including null or disposed models, so bindings re-read
            // the flag.
            RaisePropertyChanged(nameof(IsDeviceIntegrated));
        }

        private void OnInterrogationStateChanged(object sender, DeviceInterrogationStateChangedEventArgs e)
        {
            // Events from a device this card no longer shows are dropped.
            if(sender != Model)
            {
                return;
            }

            if (Model.IsDisposed)
            {
                // Once the device is disposed, the handler detaches itself and leaves the flag
                // unchanged.
                Model.InterrogationStateChanged -= OnInterrogationStateChanged;
                return;
            }

            ThreadHelper.RunOnMainThread(() =>
            {
                // The state is read from Model when the main-thread action runs, not from the
                // event arguments.
                IsDeviceIntegrated = Model.InterrogationState == DeviceInterrogationState.Completed;
            });
        }

        private void OnServicesChanged(object sender, EventArgs e)
        {
            // Ignores a missing model and events raised by a previously shown device.
            if (Model == null || sender != Model)
            {
                return;
            }

            if (Model.IsDisposed)
            {
                Model.ServicesChanged -= OnServicesChanged;
                return;
            }

            ThreadHelper.RunOnMainThread(() =>
            {
                // Model is re-read with a null check because it may have changed or been cleared
                // before this main-thread action runs.
                var vo2Model = Model?.GetServiceHandler<IPeldeTixHandler>();
                if (vo2Model != null && !vo2Model.IsDisposed)
                {
                    HasVO2Service = true;

                    // Every event is removed and then added again, because ServicesChanged can
                    // fire many times for the same handler and a handler must be attached only
                    // once.
                    vo2Model.StateChanged -= OnVO2StateChanged;
                    vo2Model.StateChanged += OnVO2StateChanged;

                    vo2Model.BreathStateChanged -= OnVO2HandlerBreathStateChanged;
                    vo2Model.BreathStateChanged += OnVO2HandlerBreathStateChanged;

                    vo2Model.VenturiSizeChanged -= OnVO2VenturiSizeChanged;
                    vo2Model.VenturiSizeChanged += OnVO2VenturiSizeChanged;

                    vo2Model.MaskSizeChanged -= OnVO2MaskSizeChanged;
                    vo2Model.MaskSizeChanged += OnVO2MaskSizeChanged;

                    vo2Model.SyringeFlagsChanged -= OnVO2HandlerSyringeFlagsChanged;
                    vo2Model.SyringeFlagsChanged += OnVO2HandlerSyringeFlagsChanged;

                    vo2Model.SyringeProgressChanged -= OnVO2HandlerSyringeProgressChanged;
                    vo2Model.SyringeProgressChanged += OnVO2HandlerSyringeProgressChanged;

                    vo2Model.ReportingModeChanged -= OnVO2HandlerReportingModeChanged;
                    vo2Model.ReportingModeChanged += OnVO2HandlerReportingModeChanged;

                    // Seeds the card from the handler's current values. The syringe arguments
                    // carry zeros besides the flags, but OnVO2HandlerSyringeFlagsChanged reads the
                    // handler, not the arguments.
                    OnVO2StateChanged(vo2Model, new PeldeTixDeviceStateEventArgs(vo2Model.State));
                    OnVO2HandlerBreathStateChanged(vo2Model, new PeldeTixDeviceBreathStateEventArgs(vo2Model.BreathState));
                    OnVO2VenturiSizeChanged(vo2Model, new PeldeTixDeviceVenturiSizeEventArgs(vo2Model.VenturiSize));
                    OnVO2MaskSizeChanged(vo2Model, new PeldeTixDeviceMaskSizeEventArgs(vo2Model.MaskSize));
                    OnVO2HandlerSyringeFlagsChanged(vo2Model, new PeldeTixDeviceSyringeEventArgs(0, 0f, 0f, vo2Model.SyringeFlags));
                }
                else
                {
                    // This branch is reached with no handler or with a disposed one. The status
                    // strings are not cleared here.
                    HasVO2Service = false;

                    // A disposed handler is still detached, so it stops calling into this card.
                    if (vo2Model != null)
                    {
                        vo2Model.StateChanged -= OnVO2StateChanged;
                        vo2Model.BreathStateChanged -= OnVO2HandlerBreathStateChanged;
                        vo2Model.VenturiSizeChanged -= OnVO2VenturiSizeChanged;
                        vo2Model.MaskSizeChanged -= OnVO2MaskSizeChanged;
                        vo2Model.SyringeFlagsChanged -= OnVO2HandlerSyringeFlagsChanged;
                        vo2Model.SyringeProgressChanged -= OnVO2HandlerSyringeProgressChanged;
                        vo2Model.ReportingModeChanged -= OnVO2HandlerReportingModeChanged;
                    }
                }

                // Raised unconditionally, so listeners hear about the check even when the value
                // did not change.
                RaisePropertyChanged(nameof(HasVO2Service));
                // Each re-evaluation adds one. Listeners on the parent can use the change as a
                // signal that a card's content moved.
                _parentViewModel.ItemUpdated += 1;
            });
        }

        public Color BreathStateIndicatorColor
        {
            get => _breathStateIndicatorColor;
            set => SetProperty(ref _breathStateIndicatorColor, value);
        }

        public string BreathStateStatus
        {
            get => _breathStateStatus;
            set => SetProperty(ref _breathStateStatus, value);
        }

        private void OnVO2HandlerBreathStateChanged(object sender, PeldeTixDeviceBreathStateEventArgs args)
        {
            // Both the colour and the text come from the reported breath state value.
            BreathStateIndicatorColor = BreathStateHelper.GetColor(args.Value);
            BreathStateStatus = BreathStateHelper.ToUiString(args.Value);
        }

        /// <summary>
        /// The state, syringe and reporting-mode handlers ignore their arguments and rebuild the
        /// whole status from the handler itself.
        /// </summary>
        private void OnVO2StateChanged(object sender, PeldeTixDeviceStateEventArgs args)
        {
            if (sender is IPeldeTixHandler handler)
            {
                UpdateVo2Status(handler);
            }
        }

        private void OnVO2HandlerSyringeFlagsChanged(object sender, PeldeTixDeviceSyringeEventArgs args)
        {
            if (sender is IPeldeTixHandler handler)
            {
                UpdateVo2Status(handler);
            }
        }

        private void OnVO2HandlerSyringeProgressChanged(object sender, PeldeTixDeviceSyringeEventArgs args)
        {
            if (sender is IPeldeTixHandler handler)
            {
                UpdateVo2Status(handler);
            }
        }

        private void OnVO2HandlerReportingModeChanged(object sender, PeldeTixDeviceEventArgs args)
        {
            // Matches the ReportingMode getter: only the concrete PeldeTixHandler type is acted
            // on.
            if (sender is PeldeTixHandler handler)
            {
                UpdateVo2Status(handler);
            }
        }

        /// <summary>
        /// Builds the three status strings on the main thread. For example, a device that supports
        /// gas calibration, is not calibrating and is calibrated shows "Gas: Calibrated". Flow text
        /// appears only when the device version supports flow calibration.
        /// </summary>
        private void UpdateVo2Status(IPeldeTixHandler service)
        {
            ThreadHelper.RunOnMainThread(() =>
            {
                // A missing or disposed handler blanks all three strings.
                if (service == null || service.IsDisposed)
                {
                    VO2ServiceStatus = "";
                    GasCalibrationStatus = "";
                    SyringeCalibrationStatus = "";
                    return;
                }
                // The state text is set first, and the " (Sim)" suffix is appended after both
                // calibration strings are set.
                VO2ServiceStatus = $"State: {PeldeTixDeviceStateHelper.GetDisplayString(service.State)}";

                // A running ambient gas calibration shows its progress text in place of the
                // calibrated or uncalibrated label.
                if (service.IsCalibratingAmbientGas)
                {
                    GasCalibrationStatus = service.GetAmbientGasCalibrationProgressString();
                }
                else if (service.SupportsAmbientGasCalibration())
                {
                    GasCalibrationStatus = $"Gas: {(service.IsAmbientGasCalibrated ? "Calibrated" : "Uncalibrated")}";
                }
                else
                {
                    GasCalibrationStatus = "";
                }

                // Flow status depends on the device version. Unsupported versions get an empty
                // string, whatever the calibration flags say.
                if (PeldeTixDeviceVersionHelper.SupportsFlowCalibration(service.DeviceVersion))
                {
                    if (service.IsCalibratingSyringe)
                    {
                        SyringeCalibrationStatus = service.GetFlowCalibrationProgressString();
                    }
                    else
                    {
                        SyringeCalibrationStatus = $"Flow: {(service.IsSyringeCalibrated ? "Calibrated" : "Uncalibrated")}";
                    }
                }
                else
                {
                    SyringeCalibrationStatus = "";
                }


                // Any mode other than OnPerson is labelled as simulated, appended after the state
                // text, e.g. "State: X (Sim)".
                if (service.ReportingMode != VO2ReportingMode.OnPerson)
                {
                    VO2ServiceStatus += $" (Sim)";
                }
            });
        }

        private void OnVO2VenturiSizeChanged(object sender, PeldeTixDeviceVenturiSizeEventArgs args)
        {
            // Senders that are not a PeldeTix handler are ignored. Otherwise the getter is raised
            // so bindings re-read the size from the handler.
            if (!(sender is IPeldeTixHandler vo2Model))
            {
                return;
            }

            RaisePropertyChanged(nameof(VenturiSize));
        }

        /// <summary>
        /// Handled the same way as the venturi size: only handler senders cause MaskSize to be
        /// raised.
        /// </summary>
        private void OnVO2MaskSizeChanged(object sender, PeldeTixDeviceMaskSizeEventArgs args)
        {
            if (!(sender is IPeldeTixHandler vo2Model))
            {
                return;
            }

            RaisePropertyChanged(nameof(MaskSize));
        }

        #endregion Model Handling

        /// <summary>
        /// Pushes the More Info page as a modal and waits for its Completed task. It then raises
        /// UserDescription, so the card re-reads the description from settings.
        /// </summary>
        async Task ShowMoreInfoPageAsync()
        {
            var pageModel = new MoreInfoPageModel(Model);
            await NavigationUtil.PushModalAsync(GetNavigation(), new MoreInfoPage(pageModel));

            await pageModel.Completed;

            RaisePropertyChanged(nameof(UserDescription));
        }
    }
}
