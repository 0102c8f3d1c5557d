/*
 * Lets the user pick which analyzer user piece (venturi size) is fitted before recording, and
 * stores that choice in the current configuration when the page is left. On show, the protocol
 * plan type from the shared protocol settings model decides which of the three size commands may
 * run. The connected VO2 device's version decides whether Large is visible and how Medium is
 * labelled. Each size command sets VenturiSizeLocal and SelectionMade, which enables Next.
 * PrepareToHideAsync then saves the size and pushes new PeldeTix settings to connected devices
 * before the base hide logic runs.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Common.Data.Protocols;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.UI.Pages.ProtocolPage;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    public class ConfirmUserPiecePageModel : BaseStartRecordingPageModel
    {
        /// <summary>
        /// Used only to read the protocol plan type in ShowAsync. It is cleared on dispose, after
        /// which ShowAsync returns early and leaves every flag unchanged.
        /// </summary>
        private ProtocolSettingsPageModel _protocolSettingsPageModel;
        private bool                      _selectionMade;
        private VO2VenturiSize?           _venturiSizeLocal;

        public ConfirmUserPiecePageModel(ProtocolSettingsPageModel protocolSettingsPageModel)
            : base("Analyzer User Piece")
        {
            _protocolSettingsPageModel = protocolSettingsPageModel;
            // Next stays disabled until one of the size commands runs.
            SelectionMade              = false;
            IsNextEnabled              = false;

            // Each can-execute lambda reads its flag when queried, so the flags set in ShowAsync
            // only take effect once ChangeCanExecute is called there.
            SelectLargeSizeCommand  = new BaseCommand(OnSelectLargeSize, () => IsLargeEnabled);
            SelectMediumSizeCommand = new BaseCommand(OnSelectMediumSize, () => IsMediumEnabled);
            SelectRestingSizeCommand = new BaseCommand(OnSelectRestingSize, () => IsRmrEnabled);
        }

        public override bool RequiresVO2Device => true;

        public IBaseCommand SelectLargeSizeCommand  { get; }
        public IBaseCommand SelectMediumSizeCommand { get; }
        public IBaseCommand SelectRestingSizeCommand { get; }

        public bool IsLargeVisible { get; private set; }
        public bool IsLargeEnabled { get; private set; }
        public bool IsMediumEnabled { get; private set; }
        public bool IsRmrEnabled { get; private set; }
        public string MediumLabel { get; private set; }

        /// <summary>
        /// Null until the user picks a size. While it is null, SaveAsync writes nothing and no
        /// device settings are pushed.
        /// </summary>
        public VO2VenturiSize? VenturiSizeLocal
        {
            get => _venturiSizeLocal;
            set => SetProperty(ref _venturiSizeLocal, value);
        }

        public bool SelectionMade
        {
            get => _selectionMade;
            set => SetProperty(ref _selectionMade, value);
        }

        public override async Task ShowAsync()
        {
            await base.ShowAsync();

            var protocolModel = _protocolSettingsPageModel;
            if (protocolModel == null)
            {
                return;
            }

            // A missing protocol plan is treated as None, which leaves every size enabled.
            var protocolType  = protocolModel.ProtocolPlan?.Type ?? ProtocolPlanType.None;
            // Resting test protocols allow only the resting piece, so Large and Medium are
            // disabled for them.
            IsLargeEnabled = protocolType != ProtocolPlanType.RestingTest;
            IsMediumEnabled = protocolType != ProtocolPlanType.RestingTest;
            // Resting is offered only for no plan, resting and step test protocols; other protocols
            // must use Large or Medium.
            IsRmrEnabled = protocolType == ProtocolPlanType.None || protocolType == ProtocolPlanType.RestingTest || protocolType == ProtocolPlanType.StepTest;

            var connectedDevice = GetConnectedVO2Device();
            // With no VO2 device connected, IsLargeVisible and MediumLabel keep their earlier
            // values, which are false and null on the first show.
            if (connectedDevice != null)
            {
                // Version 2.0 and later devices have no Large piece, and their medium piece is
                // shown as CPET.
                if (connectedDevice.DeviceVersion >= PeldeTixDeviceVersion.V2_0)
                {
                    IsLargeVisible = false;
                    MediumLabel = "CPET";
                }
                else
                {
                    IsLargeVisible = true;
                    MediumLabel = "Medium (M)";
                }
            }

            // The flags above are plain auto-properties with no change notification, so the
            // bindings and the size commands' can-execute states are refreshed by hand here.
            RaisePropertyChanged(nameof(IsLargeVisible));
            RaisePropertyChanged(nameof(MediumLabel));
            RaisePropertyChanged(nameof(IsLargeEnabled));
            RaisePropertyChanged(nameof(IsMediumEnabled));
            RaisePropertyChanged(nameof(IsRmrEnabled));
            SelectLargeSizeCommand.ChangeCanExecute();
            SelectMediumSizeCommand.ChangeCanExecute();
            SelectRestingSizeCommand.ChangeCanExecute();
        }

        /// <summary>
        /// Saving runs on both back and forward navigation, and it completes before the base class
        /// decides whether the page may hide.
        /// </summary>
        public override async Task<bool> PrepareToHideAsync(bool navigateBack)
        {
            await SaveAsync();

            return await base.PrepareToHideAsync(navigateBack);
        }

        protected override void OnDispose(bool disposing)
        {
            base.OnDispose(disposing);

            _protocolSettingsPageModel = null;
        }

        private void OnSelectLargeSize()
        {
            VenturiSizeLocal = VO2VenturiSize.Large;
            SelectionMade    = true;
            InvalidateCommands();
        }

        private void OnSelectMediumSize()
        {
            VenturiSizeLocal = VO2VenturiSize.Medium;
            SelectionMade    = true;
            InvalidateCommands();
        }

        private void OnSelectRestingSize()
        {
            VenturiSizeLocal = VO2VenturiSize.Resting;
            SelectionMade    = true;
            InvalidateCommands();
        }

        /// <summary>
        /// Every select command sets SelectionMade to true, so once any size is chosen, Next stays
        /// enabled for the life of the page.
        /// </summary>
        private void InvalidateCommands()
        {
            IsNextEnabled = SelectionMade;
        }

        private async Task SaveAsync()
        {
            using (BeginBusy("Saving"))
            {
                var deviceCentral = DefaultServiceLocator.Get<DeviceCentral>();
                var config = ConfigurationManager.Current;
                // The busy scope still wraps this early return, so the busy state ends even when
                // nothing is saved.
                if (config == null || !VenturiSizeLocal.HasValue)
                {
                    return;
                }

                config.VenturiSize = VenturiSizeLocal.Value;
                // The configuration is saved before any device receives new settings.
                await ConfigurationManager.SaveAsync();

                // Every connected device with a PeldeTix handler gets fresh settings so it picks
                // up the newly saved venturi size.
                foreach (var device in deviceCentral.GetConnectedDevices())
                {
                    if (device.HasServiceHandler<IPeldeTixHandler>())
                    {
                        device.SetSettings(new PeldeTixSettings());
                    }
                }
            }
        }
    }
}
