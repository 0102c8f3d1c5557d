/*
 * Base model for start-recording wizard pages that may need a connected VO2 device. When
 * RequiresVO2Device is true, PrepareToShowAsync declines without a connected handler, and
 * ShowAsync attaches to the handler: it keeps a weak reference, hooks its state, breath, syringe,
 * tank and connection events, and starts a two-second timer that re-raises IsDeviceValid. Device
 * events call the overridable UpdateVO2DeviceStatus, while device errors are translated by
 * TranslateVO2DeviceErrorCode and throttled into DeviceErrorText. HideAsyc and disposal detach the
 * events, and each event callback returns early once the page is disposed.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix.EventArgs;
using CYMENIA.UI.Controls.Wizard.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    public class BaseStartRecordingPageModel : WizardItemViewModel
    {
        /// <summary>
        /// Translated error messages are pushed here and consumed by the buffered subscription set
        /// up in ShowAsync.
        /// </summary>
        private readonly Subject<string> _deviceError = new Subject<string>();

        /// <summary>
        /// Held weakly so this page keeps no strong reference to the handler; every read goes
        /// through TryGetTarget and may yield null.
        /// </summary>
        private WeakReference<IPeldeTixHandler> _handler = null;

        private DeviceTimer _stateCheckTimer;

        private string _deviceErrorText;
        private IDisposable _deviceErrorSubscription;
        
        public BaseStartRecordingPageModel(string title)
        {
            Title = title;
        }

        public virtual bool RequiresVO2Device => false;
        
        protected IPeldeTixHandler GetConnectedVO2Device()
        {
            // Both the device and its service handler must exist and be undisposed; any failure
            // yields null, which callers treat as no device.
            var device = DefaultServiceLocator.Get<DeviceCentral>().FindConnectedDeviceWithServiceHandler<IPeldeTixHandler>();
            var handler = device?.GetServiceHandler<IPeldeTixHandler>();
            if (device != null && handler != null && !device.IsDisposed && !handler.IsDisposed)
            {
                return handler;
            }

            return null;
        }

        public override async Task<bool> PrepareToShowAsync(Controls.Wizard.ViewModels.WizardViewModel wizardViewModel)
        {
            bool shown = await base.PrepareToShowAsync(wizardViewModel);
            if (!shown)
            {
                return false;
            }

            // Pages that need a VO2 device are not shown when none is connected; derived pages add
            // their own checks after this one.
            if (RequiresVO2Device && GetConnectedVO2Device() == null)
            {
                return false;
            }
            
            return true;
        }

        public override Task ShowAsync()
        {
            if (RequiresVO2Device)
            {
                // Attaching happens before the timer and before derived ShowAsync code runs, so
                // the handler is available when they first read it.
                AttachDeviceHandler();
                RaisePropertyChanged(nameof(IsDeviceValid));
                
                // The timer re-raises IsDeviceValid every two seconds so bindings notice a handler
                // that disconnected or was collected without raising an event; the callback
                // returns false once the page is disposed.
                _stateCheckTimer = new DeviceTimer("device state timer", TimeSpan.FromSeconds(2),
                    () =>
                    {
                        RaisePropertyChanged(nameof(IsDeviceValid));
                        return !IsDisposed;
                    });
            }

            // Any previous subscription is disposed first so repeated shows do not stack
            // subscribers.
            _deviceErrorSubscription?.Dispose();
            // Errors are gathered into windows that close after three seconds or 100 messages, and
            // only the last message of each window is shown. An empty window yields null, which
            // clears the text: an error at 0.5 s is shown when the window closes at 3 s and
            // cleared at 6 s if nothing new arrives.
            _deviceErrorSubscription = _deviceError
                .Buffer(TimeSpan.FromSeconds(3), 100)
                .Select(x => x.LastOrDefault())
                .Subscribe(x =>
                {
                    DeviceErrorText = string.IsNullOrEmpty(x) ? null : x;
                });
            
            return base.ShowAsync();
        }

        public override async Task HideAsyc()
        {
            await base.HideAsyc();
            
            // Detaching after the base hide removes every device event subscription and drops the
            // weak reference.
            DetachDeviceHandler();

            _deviceErrorSubscription?.Dispose();
        }

        /// <summary>
        /// This is recomputed on each read, so bindings see changes only when PropertyChanged is
        /// raised by the timer, a connection event, or attach and detach.
        /// </summary>
        public bool IsDeviceValid => CheckedDeviceHandlerValid != null;

        public string DeviceErrorText
        {
            get => _deviceErrorText;
            set => SetProperty(ref _deviceErrorText, value);
        }
        
        protected IPeldeTixHandler CheckedDeviceHandlerValid
        {
            get
            {
                IPeldeTixHandler handler = null;
                _handler?.TryGetTarget(out handler);
                
                // A null result covers four cases: the weak target was collected or never set, the
                // handler is disposed, its device is disconnected, or this page is disposed.
                if (handler == null || handler.IsDisposed || !handler.Device.IsConnected || IsDisposed)
                {
                    return null;
                }
                
                return handler;
            }
        }
        
        /// <summary>
        /// Empty by default; derived pages override it to pull state from the handler on each
        /// device event.
        /// </summary>
        protected virtual void UpdateVO2DeviceStatus()
        {
            
        }
        
        private void OnDeviceConnectionChanged(object sender, EventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            
            RaisePropertyChanged(nameof(IsDeviceValid));
        }

        private void OnVO2BreathStateChanged(object sender, PeldeTixDeviceBreathStateEventArgs args)
        {
            if (IsDisposed)
            {
                return;
            }
            
            UpdateVO2DeviceStatus();
        }

        private void OnVO2StateChanged(object sender, PeldeTixDeviceStateEventArgs args)
        {
            if (IsDisposed)
            {
                return;
            }
            
            UpdateVO2DeviceStatus();
        }

        private void OnVO2SyringeProgressChanged(object sender, PeldeTixDeviceSyringeEventArgs args)
        {
            if (IsDisposed)
            {
                return;
            }
            
            UpdateVO2DeviceStatus();
        }

        private void OnVO2SyringeFlagsChanged(object sender, PeldeTixDeviceSyringeEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            
            UpdateVO2DeviceStatus();
        }

        private void OnReceivedVO2DeviceError(object sender, PeldeTixDeviceErrorEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            
            // The base translation returns an empty string, so pages that do not override it never
            // publish device errors.
            var errorMessage = TranslateVO2DeviceErrorCode(e.Value.ErrorCode);
            if (!string.IsNullOrEmpty(errorMessage))
            {
                _deviceError.OnNext(errorMessage.Trim());
            }
        }

        private void OnVO2TankValuesChanged(object sender, PeldeTixDeviceEventArgs e)
        {
            if (IsDisposed)
            {
                return;
            }
            
            UpdateVO2DeviceStatus();
        }

        protected virtual string TranslateVO2DeviceErrorCode(int errorCode)
        {
            return string.Empty;
        }

        private void AttachDeviceHandler()
        {
            // Detaching first means at most one handler is subscribed at a time.
            DetachDeviceHandler();
            
            var device = GetConnectedVO2Device();
            // Only devices whose version supports flow calibration are attached; otherwise
            // _handler stays null and IsDeviceValid is false even though a device is connected.
            if (device != null && PeldeTixDeviceVersionHelper.SupportsFlowCalibration(device.DeviceVersion))
            {
                _handler = new WeakReference<IPeldeTixHandler>(device);
                
                // Each event is removed before it is added, so attaching twice to the same handler
                // never registers a callback twice.
                device.StateChanged -= OnVO2StateChanged;
                device.StateChanged += OnVO2StateChanged;
                
                device.BreathStateChanged -= OnVO2BreathStateChanged;
                device.BreathStateChanged += OnVO2BreathStateChanged;
                
                device.SyringeFlagsChanged -= OnVO2SyringeFlagsChanged;
                device.SyringeFlagsChanged += OnVO2SyringeFlagsChanged;
                
                device.SyringeProgressChanged -= OnVO2SyringeProgressChanged;
                device.SyringeProgressChanged += OnVO2SyringeProgressChanged;
                
                device.ReceivedVO2DeviceError -= OnReceivedVO2DeviceError;
                device.ReceivedVO2DeviceError += OnReceivedVO2DeviceError;
                
                device.TankValuesChanged -= OnVO2TankValuesChanged;
                device.TankValuesChanged += OnVO2TankValuesChanged;

                // The connection event belongs to the underlying device rather than the handler,
                // and it only re-raises IsDeviceValid.
                device.Device.ConnectedStateChanged -= OnDeviceConnectionChanged;
                device.Device.ConnectedStateChanged += OnDeviceConnectionChanged;
            }
            
            RaisePropertyChanged(nameof(IsDeviceValid));
        }

        private void DetachDeviceHandler()
        {
            IPeldeTixHandler device = null;
            // If the weak target is gone, the event removal is skipped.
            _handler?.TryGetTarget(out device);
            
            if (device != null)
            {
                device.StateChanged -= OnVO2StateChanged;
                device.BreathStateChanged -= OnVO2BreathStateChanged;
                device.SyringeFlagsChanged -= OnVO2SyringeFlagsChanged;
                device.SyringeProgressChanged -= OnVO2SyringeProgressChanged;
                
                device.ReceivedVO2DeviceError -= OnReceivedVO2DeviceError;
                
                device.TankValuesChanged -= OnVO2TankValuesChanged;

                device.Device.ConnectedStateChanged -= OnDeviceConnectionChanged;
                
                _handler = null;
            }
            
            RaisePropertyChanged(nameof(IsDeviceValid));
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);
            
            // The state timer is created only when a page that requires a VO2 device is shown, so
            // it can be unset here.
            DisposeUtil.SafeDispose(_stateCheckTimer);
            
            DetachDeviceHandler();
        } 
    }
}
