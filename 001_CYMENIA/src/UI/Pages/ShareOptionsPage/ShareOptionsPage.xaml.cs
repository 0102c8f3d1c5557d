/*
 * Edits report and export preferences: report style, averaging interval, print page size, table
 * format and an optional custom report logo. The page fills its pickers from lists on the model
 * and asks the model to load current values. Each picker-bound property writes the whole
 * configuration back through Save. While PopulateFields is loading values, the isLoadingData flag
 * turns those writes off. The logo is stored as base64 text on the current organization. Selecting
 * a new logo resizes it, encodes it and then redraws the preview. Leaving by either button saves
 * the settings and pops the page.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using CYMENIA.UI.Controls;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using System.Threading.Tasks;
using CYMENIA.Util;
using CYMENIA.Data;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Services;
using CYMENIA.UI.Common.Assets;
using System.IO;
using CYMENIA.Common.Util;

namespace CYMENIA.UI.Pages.ShareOptionsPage
{
    public partial class ShareOptionsPage : ContentPage
    {
        #region Constructors

        /// <summary>
        /// The binding context is set before InitializeComponent, so XAML bindings resolve against
        /// the model as they are created.
        /// </summary>
        public ShareOptionsPage(ShareOptionsPageModel model)
        {
            BindingContext = model;
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            var model = BindingContext as ShareOptionsPageModel;
            // Picker sources are null only on the first appearance of this page instance. So the
            // pickers are filled and the model refreshed once, not on every return to the page.
            if (model != null && ReportStylePicker.ItemsSource == null)
            {
                ReportStylePicker.ItemsSource = model.ReportStyles;
                AverageDataIntervalPicker.ItemsSource = model.AverageDataIntervals;
                PageSizePicker.ItemsSource = model.PrintPageSizes;
                TableFormatPicker.ItemsSource = model.TableFormats;
                // Refreshing after the sources are assigned lets each selected string match an
                // item already in its picker.
                model.RefreshModel();
            }
        }

        #endregion Constructors
    }

    public class ShareOptionsPageModel : PageViewModel<object>
    {
        #region Fields

        /// <summary>
        /// Starts true so that Save does nothing until PopulateFields has finished its first load.
        /// </summary>
        private bool isLoadingData = true;

        /// <summary>
        /// Run after a completed save and pop. It is not run on cancel.
        /// </summary>
        private Action _okAction;

        private string _tableFormatSelected;
        private string _reportStyleSelected;
        private string _averageDataIntervalSelected;
        private string _printPageSizeSelected;

        private bool _useCustomReportLogo;
        private ImageSource _customReportLogoSource;

        #endregion Fields

        #region Constructors

        public ShareOptionsPageModel(Action okAction)
            : base(null)
        {
            _okAction = okAction;
            isLoadingData = true;
            CompleteCommand = new AsyncCommand(OnCompleteCommand);
            CancelCommand = new AsyncCommand(OnCancelCommand);
            SelectCustomLogoCommand = new AsyncCommand(OnSelectCustomLogoCommand);
        }

        #endregion Constructors

        #region Properties

        #region static

        #endregion static

        #region Interface Properties

        #endregion Interface Properties

        #region Virtual/Abstract Properties

        #endregion Virtual/Abstract Properties

        #region Public Properties

        /// <summary>
        /// The picker items must match the strings in the converter methods below exactly. An item
        /// the converters do not know would be saved as that converter's default.
        /// </summary>
        public List<string> TableFormats = new List<string> { "CSV", "Excel XLSX" };
        public List<string> ReportStyles = new List<string> { "Simple", "Detailed" };
        public List<string> AverageDataIntervals = new List<string> { "1s", "5s", "10s", "15s", "30s", "60s", "120s", "180s" };
        public List<string> PrintPageSizes = new List<string> { "Letter", "A4", "A3" };

        #endregion Public Properties

        #region CommandProperties

        public IBaseCommand CompleteCommand { get; }

        public IBaseCommand CancelCommand { get; }

        public IBaseCommand SelectCustomLogoCommand { get; }

        public string TableFormatSelected
        {
            get
            {
                return _tableFormatSelected;
            }
            set
            {
                // SetProperty returns true only when the value changed, so choosing the same item
                // again does not save. The save is not awaited.
                if (SetProperty(ref _tableFormatSelected, value))
                {
                    Save().Forget();
                }
            }
        }

        public string ReportStyleSelected
        {
            get
            {
                return _reportStyleSelected;
            }
            set
            {
                if (SetProperty(ref _reportStyleSelected, value))
                {
                    Save().Forget();
                }
            }
        }

        public string AverageDataIntervalSelected
        {
            get
            {
                return _averageDataIntervalSelected;
            }
            set
            {
                if (SetProperty(ref _averageDataIntervalSelected, value))
                {
                    Save().Forget();
                }
            }
        }

        public string PrintPageSizeSelected
        {
            get
            {
                return _printPageSizeSelected;
            }
            set
            {
                if (SetProperty(ref _printPageSizeSelected, value))
                {
                    Save().Forget();
                }
            }
        }

        public bool UseCustomReportLogo
        {
            get
            {
                return _useCustomReportLogo;
            }
            // This setter does not call Save. The logo choice is applied when Save next runs, for
            // example on leaving the page.
            set
            {
                if (SetProperty(ref _useCustomReportLogo, value))
                {
                    var org = DefaultServiceLocator.Get<OrganizationManager>().Current;

                    // Turning the toggle on while the organization has no image opens the image
                    // picker. PopulateFields sets true only when an image exists, so loading never
                    // opens the picker.
                    if (org != null && string.IsNullOrEmpty(org.PrimaryImage) && value)
                    {
                        OnSelectCustomLogoCommand().Forget();
                    }
                }
            }
        }

        public ImageSource CustomReportLogoSource
        {
            get
            {
                return _customReportLogoSource;
            }
            set
            {
                SetProperty(ref _customReportLogoSource, value);
            }
        }

        #endregion CommandProperties

        #region Private Members

        #endregion Private Members

        #region Events
        #endregion Events

        #endregion Properties

        #region Methods

        #region Event Handlers
        #endregion Event Handlers

        #region Internal/Protected Methods

        /// <summary>
        /// Fields are set synchronously. The logo preview then loads without being awaited.
        /// </summary>
        public void RefreshModel()
        {
            PopulateFields();
            RefreshCustomImage(false).Forget();
        }

        /// <summary>
        /// IsBusy covers the whole refresh, including any image selection, and the finally block
        /// clears it even if selection throws.
        /// </summary>
        public async Task RefreshCustomImage(bool selectIfEmpty)
        {
            IsBusy = true;
            try
            {
                var org = DefaultServiceLocator.Get<OrganizationManager>().Current;
                var data = org?.PrimaryImage;
                // When the user selects the toggle, we call here and check to see if the org has an image.
                // If no image has been selected, then we'll open the image selector.
                if (string.IsNullOrEmpty(data) && selectIfEmpty)
                {
                    await OnSelectCustomLogoCommand();
                }
                // Read again because the image selection above may have stored a new image on the
                // organization.
                data = org?.PrimaryImage;
                if (string.IsNullOrEmpty(data))
                {
                    CustomReportLogoSource = null;
                    return;
                }

                // The base64 text captured in data is decoded into a new stream each time the
                // image source asks for one.
                CustomReportLogoSource = new StreamImageSource
                {
                    Stream = token => Task.FromResult<Stream>(Base64Util.Base64DecodeToStream(data))
                };
            }
            finally
            {
                IsBusy = false;
            }
        }

        /// <summary>
        /// Each enum setting is converted from its selected string and saved in one configuration
        /// write. Then the organization is saved.
        /// </summary>
        public async Task Save()
        {
            if (isLoadingData)
            {
                return;
            }

            var config = ConfigurationManager.Current;
            config.EmailReportStyle = ConvertOptionToReportStyle(ReportStyleSelected);
            config.AverageDataIntervalSeconds = ConvertOptionToAverageInterval(AverageDataIntervalSelected);
            config.PrintPageSize = ConvertOptionToPageSizeInterval(PrintPageSizeSelected);
            config.TableFormat = ConvertOptionToTableFormat(TableFormatSelected);
            await ConfigurationManager.SaveAsync();

            var orgMgr = DefaultServiceLocator.Get<OrganizationManager>();
            var org = orgMgr.Current;
            // With the toggle off, the stored logo is cleared. Leaving the page after switching
            // the toggle off removes the image from the organization.
            if (!UseCustomReportLogo && org != null)
            {
                org.PrimaryImage = string.Empty;
            }

            if (org != null)
            {
                await orgMgr.SaveAsync(org);
            }
        }

        #endregion Internal/Protected Methods

        #endregion Methods

        #region Overrides

        #endregion Overrides

        #region Interface Methods

        #endregion Interface Methods

        #region Actions

        /// <summary>
        /// The whole sequence runs on the main thread and in order: the save finishes before the
        /// pop, and the callback runs last.
        /// </summary>
        private async Task OnCompleteCommand()
        {
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                await Save();
                await Navigation.PopAsync();
                _okAction?.Invoke();
            });
        }

        /// <summary>
        /// Cancel also saves, so changes made on the page persist; only the callback is skipped.
        /// </summary>
        private async Task OnCancelCommand()
        {
            await ThreadHelper.RunOnMainThreadAsync(async () =>
            {
                await Save();
                await Navigation.PopAsync();
            });
        }

        /// <summary>
        /// The preview is redrawn only when a new image was stored, not when the user cancelled or
        /// loading failed.
        /// </summary>
        private async Task OnSelectCustomLogoCommand()
        {
            var doRefresh = await OnSelectCustomLogo();
            if (doRefresh)
            {
                await RefreshCustomImage(false);
            }
        }

        /// <summary>
        /// Returns true only after a picked photo has been resized, encoded and stored on the
        /// organization. With no current organization it returns false before showing anything.
        /// </summary>
        private async Task<bool> OnSelectCustomLogo()
        {
            var org = DefaultServiceLocator.Get<OrganizationManager>().Current;
            if (org == null)
            {
                return false;
            }

            try
            {
                // These bounds are passed to the image service and named in the alert. The 350 by
                // 100 limit is the size the loaded image is asked to fit.
                var targetWidth = 350;
                var targetHeight = 100;
                var message = $"Image maximum size {targetWidth} width x {targetHeight} height. " +
                              $"{Environment.NewLine}{Environment.NewLine}The image will be resized to fit. Please use an image editor app to adjust your image if needed.";
                await UIHelper.ShowAlertAsync("Select Image", message, "OK");

                var photo = await Xamarin.Essentials.MediaPicker.PickPhotoAsync();
                // A cancelled picker returns null. The finally block still resets the toggle from
                // the stored image.
                if (photo == null) { return false; }

                var imageService = DefaultServiceLocator.Get<IAppImageService>();

                // The PNG data is copied into this stream so it is still there after the using
                // block disposes the source, image and PNG streams.
                MemoryStream newStream = new MemoryStream();
                using (var sourceStream = await photo.OpenReadAsync())
                using (var image = await imageService.LoadAsync(sourceStream, targetWidth, targetHeight))
                using (var pngStream = image.AsPngStream())
                {
                    await pngStream.CopyToAsync(newStream);
                }

                org.PrimaryImage = Base64Util.Base64Encode(newStream);

                return true;
            }
            catch (Exception ex)
            {
                // The alert is not awaited, so the error is logged and the method returns false
                // without waiting for the user.
                UIHelper.ShowAlertAsync("Failed to load Image", "There was a problem loading the image. If the problem continues please try a different image.", "OK").Forget();
                Log.Error($"Loading Image: {ex.Message}", ex);
            }
            finally
            {
                // Runs on every path and keeps the toggle in line with whether a logo is stored.
                // Cancelling with no image therefore turns it back off. Setting it to false or to
                // true with an image present cannot reopen the picker.
                UseCustomReportLogo = org != null && !string.IsNullOrEmpty(org.PrimaryImage);
            }

            return false;
        }

        #endregion Actions

        #region Helpers

        /// <summary>
        /// Sets each picker property from the current configuration. Their setters call Save, which
        /// does nothing while isLoadingData is true.
        /// </summary>
        private void PopulateFields()
        {
            try
            {
                isLoadingData = true;
                var current = ConfigurationManager.Current;

                ReportStyleSelected = ConvertReportStyleToOption(current.EmailReportStyle);
                AverageDataIntervalSelected = ConvertAverageIntervalToOption(current.AverageDataIntervalSeconds);
                PrintPageSizeSelected = ConvertPageSizeToOption(current.PrintPageSize);
                TableFormatSelected = ConvertTableFormatToOption(current.TableFormat);

                var org = DefaultServiceLocator.Get<OrganizationManager>().Current;
                UseCustomReportLogo = org != null && !string.IsNullOrEmpty(org.PrimaryImage);
            }
            finally
            {
                // Cleared in finally, so a failure while loading still turns saving back on.
                isLoadingData = false;
            }
        }

        /// <summary>
        /// Anything other than Detailed, including Simple, shows as "Simple".
        /// </summary>
        private string ConvertReportStyleToOption(Data.Email.EmailReportStyle style)
        {
            switch (style)
            {
                case Data.Email.EmailReportStyle.Detailed:
                    return "Detailed";

                case Data.Email.EmailReportStyle.Simple:
                default:
                    return "Simple";
            }
        }

        /// <summary>
        /// Unknown or null text falls back to Simple.
        /// </summary>
        private Data.Email.EmailReportStyle ConvertOptionToReportStyle(string option)
        {
            switch (option)
            {
                case "Detailed":
                    return Data.Email.EmailReportStyle.Detailed;

                case "Simple":
                default:
                    return Data.Email.EmailReportStyle.Simple;
            }
        }

        /// <summary>
        /// Only XLSX maps to the Excel item; every other value shows as "CSV".
        /// </summary>
        private string ConvertTableFormatToOption(Data.Email.TableFormat value)
        {
            switch (value)
            {
                case Data.Email.TableFormat.XLSX: return "Excel XLSX";
                default: return "CSV";
            }
        }

        private Data.Email.TableFormat ConvertOptionToTableFormat(string option)
        {
            switch (option)
            {
                case "Excel XLSX": return Data.Email.TableFormat.XLSX;
                case "CSV":
                default:
                    return Data.Email.TableFormat.CSV;
            }
        }

        /// <summary>
        /// Maps the eight supported second counts to their picker text. Any other count, such as
        /// 45, shows as "5s".
        /// </summary>
        private string ConvertAverageIntervalToOption(int seconds)
        {
            switch (seconds)
            {
                case 180: return "180s";
                case 120: return "120s";
                case 60: return "60s";
                case 30: return "30s";
                case 15: return "15s";
                case 10: return "10s";
                case 5: return "5s";
                case 1: return "1s";
                default:
                    return "5s";
            }
        }

        /// <summary>
        /// Null, empty or unrecognised text gives 30 seconds. For example, "45s" saves as 30.
        /// </summary>
        private int ConvertOptionToAverageInterval(string option)
        {
            int defaultValue = 30;
            if (string.IsNullOrEmpty(option))
            {
                return defaultValue;
            }

            switch (option)
            {
                case "180s": return 180;
                case "120s": return 120;
                case "60s": return 60;
                case "30s": return 30;
                case "15s": return 15;
                case "10s": return 10;
                case "5s": return 5;
                case "1s": return 1;
                default: return defaultValue;
            }
        }

        /// <summary>
        /// Values other than A3 and A4 show as "Letter".
        /// </summary>
        private string ConvertPageSizeToOption(PDF.PdfPageSize size)
        {
            switch (size)
            {
                case PDF.PdfPageSize.A3: return "A3";
                case PDF.PdfPageSize.A4: return "A4";
                case PDF.PdfPageSize.Letter:
                default: return "Letter";
            }
        }

        /// <summary>
        /// Null, empty or unrecognised text gives Letter.
        /// </summary>
        private PDF.PdfPageSize ConvertOptionToPageSizeInterval(string option)
        {
            var defaultValue = PDF.PdfPageSize.Letter;
            if (string.IsNullOrEmpty(option))
            {
                return defaultValue;
            }

            switch (option)
            {
                case "A3": return PDF.PdfPageSize.A3;
                case "A4": return PDF.PdfPageSize.A4;
                case "Letter": return PDF.PdfPageSize.Letter;
                default: return defaultValue;
            }
        }

        #endregion Helpers

        #region IPageLifecycle

        /// <summary>
        /// Reloads fields and the logo preview each time the page lifecycle reports appearing.
        /// </summary>
        public override void PageAppearing()
        {
            base.PageAppearing();

            RefreshModel();
        }

        public override void PageDisappearing()
        {
            base.PageDisappearing();
        }

        #endregion IPageLifecycle
    }
}
