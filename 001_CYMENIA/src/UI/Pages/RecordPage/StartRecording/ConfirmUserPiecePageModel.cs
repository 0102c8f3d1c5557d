/*
 * Drives a step where the user picks one of three venturi sizes before the parent flow moves on.
 * The constructor reads the parent's selected protocol plan type once and fixes which choices are
 * enabled. Each selection command stores its size, marks a choice as made and re-evaluates the
 * Next command. Next stays disabled until some choice is made. It then saves the size into the
 * shared configuration, resets settings on connected devices that have the PeldeTix handler, and
 * only afterwards asks the parent to advance.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    public class ConfirmUserPiecePageModel : PageViewModel<object>
    {
        #region Fields

        private StartRecordingPageModel _parentVM;
        /// <summary>
        /// Null until a size command runs; Save returns early while it is null.
        /// </summary>
        private VO2VenturiSize? _venturiSizeLocal;
        private bool _selectionMade;

        #endregion

        #region Constructors

        public ConfirmUserPiecePageModel(
            StartRecordingPageModel parentVM
        ) : base(null)
        {
            _parentVM = parentVM;

            // Next's can-execute check reads this flag, so Next starts disabled.
            this.SelectionMade = false;

            // always create the commands
            this.NextCommand = new AsyncCommand(
                this.OnNextCommandAsync,
                _ => this.SelectionMade
            );

            // With no selected plan the type falls back to the enum default, which leaves Large,
            // Medium and resting all enabled.
            var protocolPlanType = parentVM.SelectedProtocolPlan?.Type ?? default(ProtocolPlanType);

            // set enabled states
            this.IsLargeEnabled = protocolPlanType != ProtocolPlanType.GxT;
            this.IsMediumEnabled = protocolPlanType != ProtocolPlanType.GxT;
            // Example: Ramp enables all three choices, GxT enables only resting, and a type not
            // listed, such as Constant, disables resting.
            this.IsRmrEnabled = protocolPlanType switch
            {
                default(ProtocolPlanType) => true,
                ProtocolPlanType.GxT => true,
                ProtocolPlanType.Ramp => true,
                _ => false
            };

            // The enabled flags are get-only and set once above, so these commands' availability
            // never changes for this instance.
            this.SelectLargeSizeCommand = new BaseCommand(
                this.OnSelectLargeSize,
                () => this.IsLargeEnabled
            );
            this.SelectMediumSizeCommand = new BaseCommand(
                this.OnSelectMediumSize,
                () => this.IsMediumEnabled
            );
            this.SelectRestingSizeCommand = new BaseCommand(
                this.OnSelectRestingSize,
                () => this.IsRmrEnabled
            );
        }

        #endregion

        #region Properties

        public IBaseCommand SelectLargeSizeCommand { get; }

        public IBaseCommand SelectMediumSizeCommand { get; }

        public IBaseCommand SelectRestingSizeCommand { get; }

        public IBaseCommand NextCommand { get; }

        public bool IsLargeEnabled { get; }

        public bool IsMediumEnabled { get; }

        public bool IsRmrEnabled { get; }

        public VO2VenturiSize? VenturiSizeLocal
        {
            get => _venturiSizeLocal;
            set => this.SetProperty(ref _venturiSizeLocal, value);
        }

        public bool SelectionMade
        {
            get => _selectionMade;
            set => this.SetProperty(ref _selectionMade, value);
        }

        #endregion

        #region Methods

        private void OnSelectLargeSize()
        {
            this.VenturiSizeLocal = VO2VenturiSize.Large;
            this.SelectionMade = true;
            // Without this the bound Next control keeps the disabled state it computed while
            // SelectionMade was false.
            this.NextCommand.ChangeCanExecute();
        }

        private void OnSelectMediumSize()
        {
            this.VenturiSizeLocal = VO2VenturiSize.Medium;
            this.SelectionMade = true;
            this.NextCommand.ChangeCanExecute();
        }

        private void OnSelectRestingSize()
        {
            this.VenturiSizeLocal = VO2VenturiSize.Rmr;
            this.SelectionMade = true;
            this.NextCommand.ChangeCanExecute();
        }

        private async Task OnNextCommandAsync()
        {
            // Saving first means the configuration and device settings are updated before the
            // parent builds the next step.
            await this.Save();
            await _parentVM.NextAsync();
        }

        private async Task Save()
        {
            var deviceCentral = VO2Application.Current?.DeviceCentral;
            var configManager = ConfigurationManager.Current;

            // With no configuration or no chosen size, nothing is saved and no device is touched.
            if (configManager is null || this.VenturiSizeLocal is null)
                return;

            configManager.VenturiSize = this.VenturiSizeLocal.Value;
            await ConfigurationManager.SaveAsync();

            // update current device connected to with the new settings
            var connectedDevices = deviceCentral.GetConnectedDevices();
            // Each connected device with the PeldeTix handler gets a fresh default settings
            // object; other devices are left unchanged.
            foreach (var device in connectedDevices)
            {
                // Only devices with the PeldeTix handler take the new settings.
                if (!device.HasServiceHandler<PeldeTixHandler>())
                    continue;

                // since we a setting venturi, reset device
                // settings in-order to get new calc values
                device.SetSettings(
                    new PeldeTixSettings()
                );

            }
        }

        #endregion
    }
}
