using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Services.Firmware;
using CYMENIA.UI.Pages.ProtocolPage;
using CYMENIA.UI.Pages.RootPage;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    /// <summary>
    /// Drives the recording setup wizard. It keeps a stack of step view models, and Current is the
    /// top one; Current turning null signals the end.
    /// </summary>
    public class StartRecordingPageModel : PageViewModel<object>
    {
        private ProtocolSelectionPageModel _selectionPageVM;
        private ProtocolSettingsPageModel _settingsPageVM;
        private Stack<Object> _pageViewModelStack;
        private Object _current;

        public StartRecordingPageModel(
        ) : base(null)
        {
            this.CancelCommand = new BaseCommand(
                this.OnCancel
            );
            this.IsCancelled = false;

            _selectionPageVM = new ProtocolSelectionPageModel(
                this
            );

            _pageViewModelStack = new Stack<object>();
            // The selection step sits at the bottom of the stack, so CanBack is false while it is
            // shown.
            _pageViewModelStack.Push(_selectionPageVM);

            this.Current = _selectionPageVM;
        }

        public IBaseCommand CancelCommand { get; }

        public bool IsCancelled { get; private set; }

        #region Public Properties

        public ProtocolPlanType SelectedProtocolPlanType
        {
            get => _selectionPageVM.Selected;
        }

        public IProtocolPlan SelectedProtocolPlan
        {
            // This is null until a settings step has been created, and again after choosing a plan
            // type that has no settings.
            get => _settingsPageVM?.ProtocolPlan;
        }

        public Object Current
        {
            get => _current;
            private set
            {
                // Only a real change raises CurrentChanged, so the page does not re-push or rebind
                // for the same step.
                if (_current != value)
                {
                    _current = value;

                    this.RaisePropertyChanged(nameof(this.Current));
                    this.CurrentChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }

        #endregion

        #region Public Events

        public event EventHandler CurrentChanged;

        #endregion

        #region Public Functions

        /// <summary>
        /// More than one entry means there is an earlier step to return to.
        /// </summary>
        public bool CanBack()
        {
            return _pageViewModelStack.Count > 1;
        }

        /// <summary>
        /// Callers check CanBack first, so the selection step is never popped this way.
        /// </summary>
        public bool Back()
        {
            Object current = null;

            // pop current page, and peek at the next page
            _pageViewModelStack.Pop();
            if (_pageViewModelStack.Count > 0)
                current = _pageViewModelStack.Peek();

            // check for end
            this.Current = current;
            return this.Current != null;
        }

        /// <summary>
        /// The device is checked on every call, so connecting or disconnecting mid-wizard changes
        /// the path. With a device: selection, settings, piece, mask, calibrate, athlete, end.
        /// Without one: selection, settings, athlete, end.
        /// </summary>
        public async Task NextAsync()
        {
            // check to see whether the device is
            // using a VO2 Mask Pro
            bool usesVo2MaskPro =
                VO2Application.Current.DeviceCentral.FindConnectedDeviceWithServiceHandler<PeldeTixHandler>()
                    is not null;

            // find next page depending on the current one
            Object next = null;
            // Compared by reference, since the selection view model is a single instance.
            if (this.Current == _selectionPageVM)
            {
                // create settings page vm
                next = _settingsPageVM = this.CreateSettingsFor(
                    _selectionPageVM.Selected
                );

                // plan types without settings go straight to confirmation
                // next page dependent on user's mask type
                if (next is null)
                {
                    if (usesVo2MaskPro)
                        next = new ConfirmUserPiecePageModel(this);
                    else
                        next = new ConfirmAthletePageModel(this);
                }
            }
            else if (this.Current
                is ProtocolSettingsPageModel
            )
            {
                // next page dependent on user's mask type
                if (usesVo2MaskPro)
                    next = new ConfirmUserPiecePageModel(this);
                else
                    next = new ConfirmAthletePageModel(this);
            }
            else if (this.Current
                is ConfirmUserPiecePageModel
            )
            {
                // next page dependent on user's mask type
                if (usesVo2MaskPro)
                    next = new ConfirmMaskSizePageModel(this);
                else
                    next = new ConfirmAthletePageModel(this);
            }
            else if (this.Current
                is ConfirmMaskSizePageModel
            )
            {
                // next page dependent on user's mask type
                if (usesVo2MaskPro)
                    next = new CalibrateVmProPageModel(this);
                else
                    next = new ConfirmAthletePageModel(this);
            }
            else if (this.Current
                is CalibrateVmProPageModel
            )
            {
                // next page dependent on user's mask type
                next = new ConfirmAthletePageModel(this);
            }
            else if (this.Current
                is ConfirmAthletePageModel
            )
            {
                // end state
                next = null;

                // before we end, the only time we check for FW updates is
                // when at one point in a users experience they may plugin
                // a VO2 mask pro device
                if (usesVo2MaskPro)
                {
                    // check current VO2 mask pro device for updates
                    if (await this.CheckFirmwareUpdatesAsync() == false)
                    {
                        // cancel recording setup
                        this.OnCancel();

                        // navigate to device page
                        // in SETTINGS tab
                        await ((RootPage.RootPage)Xamarin.Forms.Application.Current.MainPage)
                            .ShowSettingsTabAsync(
                                true
                            );
                        // Leaves Current unchanged, because OnCancel has already closed the
                        // wizard.
                        return;
                    }
                }
            }

            // Null is never pushed, and setting Current to null ends the wizard.
            if (next != null)
                _pageViewModelStack.Push(next);

            // setup page
            this.Current = next;
        }

        #endregion 

        #region Private Functions

        /// <summary>
        /// IsCancelled is set before popping, so the page's Popped and Disappearing handlers finish
        /// with false instead of stepping back.
        /// </summary>
        private void OnCancel()
        {
            this.IsCancelled = true;
            this.Navigation.PopModalAsync();
        }

        /// <summary>
        /// Returns false only when a device has an update and the user picks Update Now. No update,
        /// Cancel, or an exception moves on to the next device, and true is returned once all
        /// devices pass.
        /// </summary>
        private async Task<bool> CheckFirmwareUpdatesAsync()
        {
            // firmware update service
            var updateService = DefaultServiceLocator.Get<VO2FirmwareUpdateService>();

            // screen for any connected VO2 mask pro
            // devices and see whether any updates
            // are available for the respective device
            var deviceCentral = VO2Application.Current.DeviceCentral;
            var devices = deviceCentral.GetConnectedDevices().Where(
                x => x.HasServiceHandler<PeldeTixHandler>()
            );

            foreach (var device in devices)
            {
                var currentDevice = device as IBluetoothDevice;
                try
                {
                    // find any available update
                    var vmUpdate = await updateService.FindAvailableUpdateForDeviceAsync(
                        currentDevice
                    );

                    // check result
                    if (vmUpdate != null)
                    {
                        // notify that update is optional,
                        // but defacto needed. if user
                        // cancels, exit.
                        string action = await UIHelper.ShowAlertAsync(
                            "Firmware Update",

                            "A recommended firmware update is available for the connected PeldeTix device." +
                            "\n\n" +
                            "Please complete the firmware update before you continue.",

                            "Update Now",
                            null,
                            "Cancel",
                            false
                        );

                        if (action == "Update Now")
                        {
                            return false;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            return true;
        }

        /// <summary>
        /// Only Ramp, GxT, Constant and Kinetic have a settings step. Other types return null, and
        /// the wizard skips straight to confirmation.
        /// </summary>
        private ProtocolSettingsPageModel CreateSettingsFor(
            ProtocolPlanType type
        )
        {
            switch (type)
            {
                case ProtocolPlanType.Ramp:
                case ProtocolPlanType.GxT:
                case ProtocolPlanType.Constant:
                case ProtocolPlanType.Kinetic:
                    {
                        var athleteProfileManager = DefaultServiceLocator.Get<AthleteProfileManager>();
                        var planFactory = DefaultServiceLocator.Get<IProtocolPlanFactory>();

                        // create new plan
                        var newPlan = planFactory.Create(type);

                        // add default values based on athlete's last bodyweight readings
                        var athlete = athleteProfileManager.Current;
                        if (athlete != null)
                            planFactory.AssignDefaultValues(
                                newPlan,
                                athlete.Weight
                            );

                        // customize based on the last used plan (by performing a transfer to the new plan)
                        var athlete1 = athleteProfileManager.Current;
                        // Weight-based defaults are applied first, so the last used plan's values
                        // override them.
                        var lastUsedPlan = ConfigurationManager.Current?.GetLastUsedProtocolPlan(
                            type,
                            athlete1
                        );
                        if (lastUsedPlan != null)
                            planFactory.CopySettingsValues(
                                lastUsedPlan,
                                newPlan
                            );

                        // show settings page vm
                        return new ProtocolSettingsPageModel(
                            this,
                            newPlan
                        );
                    }
                default:
                    return null;
            }
        }

        #endregion
    }
}
