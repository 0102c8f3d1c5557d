/*
 * Maps the stored report configuration and the current organization's custom report logo onto four
 * pickers and the logo properties of the share options page. RefreshModel fills the pickers and
 * logo flags from ConfigurationManager.Current and the organization, then loads the logo preview.
 * Save writes the selections and the logo flag back, and it does nothing while isLoadingData is
 * set. Selecting and clearing a logo return early while any busy scope is open, including an image
 * refresh. Complete and Cancel both save before popping the page.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.BaseTypes;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Common.Translation;
using CYMENIA.Data;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.Email;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using CYMENIA.UI.Pages.OrganizationProfilePage;
using CYMENIA.Util;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ShareOptionsPage
{
    public class ShareOptionsPageModel : PageViewModel<object>
    {
        #region Fields

        /// <summary>
        /// Save checks this flag so that selections made by PopulateFields are not written straight
        /// back.
        /// </summary>
        private bool isLoadingData;
        /// <summary>
        /// Only OnCompleteCommand runs this, after the page has been popped. It may be null.
        /// </summary>
        private Action _okAction;
        private bool _useCustomReportLogo;
        private bool _editCustomReportLogoEnabled;
        private ImageSource _customReportLogoSource;

        private PickerViewModel _tableFormats = new PickerViewModel();
        private PickerViewModel _averageIntervals = new PickerViewModel();
        private PickerViewModel _reportStyles = new PickerViewModel();
        private PickerViewModel _languageCodes = new PickerViewModel();

        #endregion

        #region Construction

        public ShareOptionsPageModel(Action okAction)
            : base(null)
        {
            _okAction = okAction;

            // we setup data inputs to not save while data is simply bound.
            // the flag is cleared once the fields have been populated.
            isLoadingData = true;

            CompleteCommand = new AsyncCommand(OnCompleteCommand);
            CancelCommand = new AsyncCommand(OnCancelCommand);
            SelectCustomLogoCommand = new AsyncCommand(OnSelectCustomLogoCommand);
            ClearCustomLogoCommand = new AsyncCommand(OnClearCustomLogoCommand);

            // The third argument is true for one entry in each of the first three lists (CSV, 1s
            // and Simple) and for no language entry.
            _tableFormats.Add("CSV", TableFormat.CSV, true);
            _tableFormats.Add("Excel XLSX", TableFormat.XLSX, false);

            // The values are seconds and reach Configuration.AverageDataIntervalSeconds through
            // Save.
            _averageIntervals.Add("1s", 1, true);
            _averageIntervals.Add("5s", 5, false);
            _averageIntervals.Add("10s", 10, false);
            _averageIntervals.Add("15s", 15, false);
            _averageIntervals.Add("30s", 30, false);
            _averageIntervals.Add("60s", 60, false);
            _averageIntervals.Add("120s", 120, false);
            _averageIntervals.Add("180s", 180, false);

            _reportStyles.Add("Simple", EmailReportStyle.Simple, true);
            _reportStyles.Add("Detailed", EmailReportStyle.Detailed, false);

            _languageCodes.Add("English", TranslationLangID.EN, false);
            _languageCodes.Add("French", TranslationLangID.FR, false);
            _languageCodes.Add("German", TranslationLangID.DE, false);
            _languageCodes.Add("Spanish", TranslationLangID.ES, false);
            _languageCodes.Add("Italian", TranslationLangID.IT, false);
            _languageCodes.Add("Dutch", TranslationLangID.NL, false);
        }

        #endregion

        #region Properties

        public IBaseCommand CompleteCommand { get; }
        public IBaseCommand CancelCommand { get; }
        public IBaseCommand SelectCustomLogoCommand { get; }
        public IBaseCommand ClearCustomLogoCommand { get; }

        public PickerViewModel TableFormats => _tableFormats;
        public PickerViewModel AverageDataIntervals => _averageIntervals;
        public PickerViewModel ReportStyles => _reportStyles;
        public PickerViewModel LanguageCodes => _languageCodes;

        /// <summary>
        /// This is a constant true, so no condition hides the language option.
        /// </summary>
        public bool HasTranslations => true;

        public bool UseCustomReportLogo
        {
            get => _useCustomReportLogo;

            set
            {
                // The side effect runs only when SetProperty reports that the value changed.
                if (SetProperty(ref _useCustomReportLogo, value))
                {
                    var org = DefaultServiceLocator.Get<OrganizationManager>().Current;

                    // Turning the option on while the organization has no stored image opens the
                    // logo picker at once. This also happens when PopulateFields loads true for an
                    // organization without an image.
                    bool selectLogo =
                        org != null &&
                        string.IsNullOrEmpty(org.PrimaryImage) &&
                        value == true;

                    if (selectLogo)
                        OnSelectCustomLogoCommand().Forget();
                }
            }
        }

        public bool EditCustomReportLogoEnabled
        {
            get => _editCustomReportLogoEnabled;
            set => SetProperty(ref _editCustomReportLogoEnabled, value);
        }

        public ImageSource CustomReportLogoSource
        {
            get => _customReportLogoSource;
            set => SetProperty(ref _customReportLogoSource, value);
        }

        #endregion

        #region Command Functions

        /// <summary>
        /// The fields are filled and isLoadingData is cleared before the logo image loads.
        /// </summary>
        public async Task RefreshModel()
        {
            await PopulateFields();
            await RefreshCustomImage();
        }

        public async Task RefreshCustomImage()
        {
            // The busy scope covers the load, so select and clear commands started meanwhile
            // return without doing anything.
            using (BeginBusy())
            {
                var orgMgr = DefaultServiceLocator.Get<OrganizationManager>();
                // The image is reloaded from PrimaryImage each time, so the preview follows select
                // and clear.
                CustomReportLogoSource = await OrganizationImageSelector.LoadEncodedImage(orgMgr.Current.PrimaryImage);
            }
        }

        public async Task Save()
        {
            if (isLoadingData)
                return;

            try
            {
                Configuration config = ConfigurationManager.Current;

                // Each fallback applies when nothing is selected. For example, with no interval
                // selected, AverageDataIntervalSeconds becomes 30, not the 1s entry flagged at
                // construction.
                config.EmailReportStyle = ReportStyles.GetSelectedItemValueOrDefault(EmailReportStyle.Simple);
                config.AverageDataIntervalSeconds = AverageDataIntervals.GetSelectedItemValueOrDefault(30);
                config.TableFormat = TableFormats.GetSelectedItemValueOrDefault(TableFormat.CSV);
                config.ReportLanguage = LanguageCodes.GetSelectedItemValueOrDefault(TranslationLangID.EN);

                // The configuration is persisted before the organization, so a failure while
                // saving the organization still leaves the picker settings stored.
                await ConfigurationManager.SaveAsync();

                OrganizationManager orgMgr = DefaultServiceLocator.Get<OrganizationManager>();
                var org = orgMgr.Current;

                if (org != null)
                {
                    org.ReplaceReportImage = UseCustomReportLogo;

                    // The organization is written only when IsModified is true.
                    if (org.IsModified)
                        await orgMgr.SaveAsync(org);
                }
            }
            catch (Exception ex)
            {
                // The failure is logged and swallowed, so Complete and Cancel still close the
                // page.
                Log.Error($"failed to save share options: {ex.Message}", ex);
            }
        }

        private async Task OnCompleteCommand()
        {
            // Save, navigation and the callback run on the main thread in this order.
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                await Save();

                await Navigation.PopAsync();

                if (_okAction != null)
                    _okAction.Invoke();
            });
        }

        private async Task OnCancelCommand()
        {
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                // Cancel also saves, so the page closes keeping the current selections.
                await Save();
                await Navigation.PopAsync();
            });
        }

        private async Task OnSelectCustomLogoCommand()
        {
            // OnSelectCustomLogo returns true whenever it gets past its checks, even if nothing
            // was picked, so the preview is refreshed then too.
            bool res = await OnSelectCustomLogo();

            if (res)
                await RefreshCustomImage();
        }

        private async Task OnClearCustomLogoCommand()
        {
            var org = DefaultServiceLocator.Get<OrganizationManager>().Current;

            if (org == null)
                return;

            if (IsBusy)
                return;

            using (BeginBusy())
            {
                // Setting the flag to false here cannot open the picker, because the setter only
                // prompts for true.
                org.PrimaryImage = string.Empty;
                UseCustomReportLogo = false;
            }

            await RefreshCustomImage();
        }

        private async Task<bool> OnSelectCustomLogo()
        {
            var org = DefaultServiceLocator.Get<OrganizationManager>().Current;

            if (org == null)
                return false;

            if (IsBusy)
                return false;

            using (BeginBusy())
            {
                try
                {
                    // Load file and convert
                    var res = await OrganizationImageSelector.SelectCustomLogo();

                    // An empty result leaves the existing image in place.
                    if (!string.IsNullOrEmpty(res))
                    {
                        org.PrimaryImage = res;
                    }
                }
                finally
                {
                    // This runs even if selection throws. A cancelled pick with no image turns the
                    // option off. Because the value is true only when an image exists, this
                    // assignment never reopens the picker.
                    UseCustomReportLogo = !string.IsNullOrEmpty(org.PrimaryImage);
                }
            }

            return true;
        }

        #endregion

        #region Misc Functions

        private async Task PopulateFields()
        {
            try
            {
                // The flag is set again because RefreshModel runs on every appearance, after the
                // constructor's flag was already cleared.
                isLoadingData = true;

                Configuration config = ConfigurationManager.Current;
                ReportStyles.SetSelectedItemByValue(config.EmailReportStyle);
                AverageDataIntervals.SetSelectedItemByValue(config.AverageDataIntervalSeconds);
                TableFormats.SetSelectedItemByValue(config.TableFormat);
                LanguageCodes.SetSelectedItemByValue(config.ReportLanguage);

                IEntityAccessProvider eap = DefaultServiceLocator.Get<IEntityAccessProvider>();

                OrganizationManager orgMgr = DefaultServiceLocator.Get<OrganizationManager>();
                var org = orgMgr.Current;

                if (org != null)
                {
                    UseCustomReportLogo = org.ShouldReplaceReportImage;
                    // Logo editing is enabled only if the access provider allows updating this
                    // organization.
                    EditCustomReportLogoEnabled = await eap.CanUpdateAsync(org);
                }
                else
                {
                    UseCustomReportLogo = false;
                    EditCustomReportLogoEnabled = false;
                }
            }
            catch (Exception ex)
            {
                Log.Error($"failed to load share options: {ex.Message}", ex);
            }
            finally
            {
                // The flag is cleared in finally so that a failed load does not leave Save
                // disabled.
                isLoadingData = false;
            }
        }

        #endregion

        #region Overrides

        public override void PageAppearing()
        {
            base.PageAppearing();
            RefreshModel().Forget();
        }

        public override void PageDisappearing()
        {
            base.PageDisappearing();
        }

        #endregion
    }
}
