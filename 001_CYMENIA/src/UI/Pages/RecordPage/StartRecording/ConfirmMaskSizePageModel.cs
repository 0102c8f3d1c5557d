/*
 * Lets the user pick one of five mask sizes and then continue the start-recording flow. Each size
 * command stores the choice in MaskSizeLocal, sets SelectionMade and refreshes Next, whose
 * can-execute check reads that flag. Next saves the chosen size into the current configuration,
 * persists it, gives every connected device that has a PeldeTix handler a new PeldeTixSettings,
 * and then asks the parent page model to advance.
 */
using System;

using System.Threading.Tasks;

using CYMENIA.lang.Common;
using CYMENIA.Data;
using CYMENIA.IO.Devices;
using CYMENIA.UI.ViewModels;
using CYMENIA.Common.Data;

using CYMENIA.IO.Devices.DeviceServices.PeldeTix;


namespace CYMENIA.UI.Pages.RecordPage.StartRecording

{
    public class ConfirmMaskSizePageModel
        : PageViewModel<object>
    {
        #region Constructors

        public ConfirmMaskSizePageModel(StartRecordingPageModel parentVM)
            : base(null)
        {
            _parentVM = parentVM;

            SelectionMade = false;
            // Next starts disabled because SelectionMade was just set to false, and it stays
            // disabled until a size command runs.
            NextCommand = new AsyncCommand(OnNextCommandAsync, (o) => SelectionMade);
            SelectPetiteCommand = new BaseCommand(OnSelectPetiteSize);
            SelectXSmallCommand = new BaseCommand(OnSelectXSmallSize);
            SelectSmallCommand = new BaseCommand(OnSelectSmallSize);
            SelectMediumCommand = new BaseCommand(OnSelectMediumSize);
            SelectLargeCommand = new BaseCommand(OnSelectLargeSize);
        }

        #endregion


        #region Commands

        public IBaseCommand SelectPetiteCommand
        {
            get;
        }

        public IBaseCommand SelectXSmallCommand
        {
            get;
        }

        public IBaseCommand SelectSmallCommand
        {
            get;
        }

        public IBaseCommand SelectMediumCommand
        {
            get;
        }

        public IBaseCommand SelectLargeCommand
        {
            get;
        }

        public IBaseCommand NextCommand
        {
            get;
        }

        #endregion


        #region Instance fields

        /// <summary>
        /// Used only after Save finishes, to move the parent flow to its next step.
        /// </summary>
        private StartRecordingPageModel _parentVM;
        #endregion


        #region Properties

        /// <summary>
        /// Null until a size is chosen; while it is null, Save leaves the configuration and devices
        /// untouched.
        /// </summary>
        private VO2MaskSize? _maskSizeLocal;

        public VO2MaskSize? MaskSizeLocal
        {
            get => _maskSizeLocal;

            set => this.SetProperty(ref _maskSizeLocal, value);
        }

        private bool _selectionMade;

        public bool SelectionMade
        {
            get => _selectionMade;

            set => this.SetProperty(ref _selectionMade, value);
        }

        #endregion


        #region Methods

        /// <summary>
        /// Every size handler follows the same three steps. ChangeCanExecute makes the UI query the
        /// predicate again; without it, Next would stay disabled after the first choice.
        /// </summary>
        private void OnSelectPetiteSize()
        {
            MaskSizeLocal = VO2MaskSize.Petite;
            SelectionMade = true;
            NextCommand.ChangeCanExecute();
        }

        private void OnSelectXSmallSize()
        {
            MaskSizeLocal = VO2MaskSize.XSmall;
            SelectionMade = true;
            NextCommand.ChangeCanExecute();
        }

        private void OnSelectSmallSize()
        {
            MaskSizeLocal = VO2MaskSize.Small;
            SelectionMade = true;
            NextCommand.ChangeCanExecute();
        }

        private void OnSelectMediumSize()
        {
            MaskSizeLocal = VO2MaskSize.Medium;
            SelectionMade = true;
            NextCommand.ChangeCanExecute();
        }

        private void OnSelectLargeSize()
        {
            MaskSizeLocal = VO2MaskSize.Large;
            SelectionMade = true;
            NextCommand.ChangeCanExecute();
        }


        /// <summary>
        /// Saving comes first so the next step sees the persisted size. Because Save can return
        /// early, the parent still advances even when nothing was saved.
        /// </summary>
        private async Task OnNextCommandAsync()
        {
            await Save();
            await _parentVM.NextAsync();
        }


        private async Task Save()
        {
            var deviceCentral = VO2Application.Current?.DeviceCentral;
            var configuration = ConfigurationManager.Current;

            // The pattern match unwraps the nullable value. For example, when MaskSizeLocal is
            // null, the method returns before any configuration write or device update.
            if ((configuration == null) ||
                !(MaskSizeLocal is VO2MaskSize maskSize))
            {
                return;
            }

            configuration.MaskSize = maskSize;

            // Devices are updated only after the configuration write has been awaited.
            await ConfigurationManager.SaveAsync();

            foreach (var device in deviceCentral.GetConnectedDevices())
            {
                // Only analyzers exposing a PeldeTix handler get settings; other connected devices
                // are left unchanged.
                if (device.HasServiceHandler<PeldeTixHandler>())
                {
                    // Each matching device gets its own new settings instance.
                    device.SetSettings(new PeldeTixSettings());
                }
            }
        }


        #endregion
    }
}
