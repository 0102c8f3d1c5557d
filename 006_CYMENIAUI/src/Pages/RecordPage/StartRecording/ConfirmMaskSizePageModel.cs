/*
 * A start-recording page that lets the user choose one of five VO2 mask sizes and stores the
 * choice when the page is hidden. Each select command records its size in MaskSizeLocal, marks a
 * selection and enables Next. Hiding the page, whether going back or forward, first writes the
 * size into the current configuration and saves it. It then gives each connected device that has a
 * PeldeTix handler a new PeldeTixSettings instance, and only then runs the base hide logic.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Common.Data;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.IO.Devices.DeviceServices.PeldeTix;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.RecordPage.StartRecording
{
    /// <summary>
    /// Confirms the mask is properly sized
    /// </summary>
    public class ConfirmMaskSizePageModel : BaseStartRecordingPageModel
    {
        private VO2MaskSize? _maskSizeLocal;
        private bool _selectionMade;

        public ConfirmMaskSizePageModel() : base("Analyzer Mask Size")
        {
            // Next starts disabled, so the user cannot move on until a size command has run.
            SelectionMade = false;
            IsNextEnabled = false;
            SelectPetiteCommand = new BaseCommand(OnSelectPetiteSize);
            SelectXSmallCommand = new BaseCommand(OnSelectXSmallSize);
            SelectSmallCommand = new BaseCommand(OnSelectSmallSize);
            SelectMediumCommand = new BaseCommand(OnSelectMediumSize);
            SelectLargeCommand = new BaseCommand(OnSelectLargeSize);
        }

        /// <inheritdoc />
        public override bool RequiresVO2Device => true;
        public IBaseCommand SelectPetiteCommand { get; }
        public IBaseCommand SelectXSmallCommand { get; }
        public IBaseCommand SelectSmallCommand { get; }
        public IBaseCommand SelectMediumCommand { get; }
        public IBaseCommand SelectLargeCommand { get; }

        public VO2MaskSize? MaskSizeLocal
        {
            get => _maskSizeLocal;
            set => SetProperty(ref _maskSizeLocal, value);
        }

        public bool SelectionMade
        {
            get => _selectionMade;
            set => SetProperty(ref _selectionMade, value);
        }

        public override async Task<bool> PrepareToHideAsync(bool navigateBack)
        {
            // The save finishes before the base hide logic runs, and it runs for back navigation
            // too, so even a page left backwards keeps a picked size.
            await SaveAsync();
            return await base.PrepareToHideAsync(navigateBack);
        }

            private void OnSelectPetiteSize()
        {
            MaskSizeLocal = VO2MaskSize.Petite;
            SelectionMade = true;
            InvalidateCommands();
        }

        private void OnSelectXSmallSize()
        {
            MaskSizeLocal = VO2MaskSize.XSmall;
            SelectionMade = true;
            InvalidateCommands();
        }

        private void OnSelectSmallSize()
        {
            MaskSizeLocal = VO2MaskSize.Small;
            SelectionMade = true;
            InvalidateCommands();
        }

        private void OnSelectMediumSize()
        {
            MaskSizeLocal = VO2MaskSize.Medium;
            SelectionMade = true;
            InvalidateCommands();
        }

        private void OnSelectLargeSize()
        {
            MaskSizeLocal = VO2MaskSize.Large;
            SelectionMade = true;
            InvalidateCommands();
        }
        
        /// <summary>
        /// Every select handler sets SelectionMade to true first, so once any size is picked Next
        /// stays enabled.
        /// </summary>
        private void InvalidateCommands()
        {
            IsNextEnabled = SelectionMade;
        }

        private async Task SaveAsync()
        {
            using (BeginBusy("Saving"))
            {
                //get the device central
                DeviceCentral central = DefaultServiceLocator.Get<DeviceCentral>();
                CYMENIA.Data.Configuration? currentConfig = ConfigurationManager.Current;
                // With no current configuration or no size picked, nothing is saved and no device
                // is touched; the using block still ends the busy state.
                if (currentConfig == null || !MaskSizeLocal.HasValue)
                {
                    return;
                }
                //save the mask size to the config
                currentConfig.MaskSize = MaskSizeLocal.Value;
                // The configuration is saved before devices are updated, so a failed save leaves
                // the devices unchanged.
                await ConfigurationManager.SaveAsync();
                //update the analyzer on the mask size
                foreach (var device in central.GetConnectedDevices())
                {
                    // Devices without a PeldeTix handler are skipped.
                    if (device.HasServiceHandler<IPeldeTixHandler>() == true)
                    {
                        device.SetSettings(new PeldeTixSettings());
                    }
                }
            }
        }
    }
}
