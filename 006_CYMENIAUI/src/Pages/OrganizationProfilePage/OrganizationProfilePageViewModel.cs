/*
 * Backs an editor for the current organization's name and its optional custom report logo, which
 * is kept as a Base64 PNG string. RefreshModel copies the current organization into the properties
 * when the page appears or the current organization changes. SaveAsync writes them back when the
 * page disappears or after a logo is picked, but only when Modified is set and the access provider
 * allows updates. Session events only re-raise IsSessionActive and IsEditEnabled, so editing is
 * off while the current session is in any state other than Ready. OrganizationImageSelector picks,
 * resizes and encodes the logo, and turns the stored string back into an image source.
 */
using System;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using CYMENIA.Common.Diagnostics;
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;
using CYMENIA.Data.DataAccess;
using CYMENIA.Data.DataAccess.Sync;
using Xamarin.Forms.Internals;
using CYMENIA.Threading;
using CYMENIA.Services;
using SkiaSharp;
using System.IO;
using CYMENIA.Common.Util;
using Log = CYMENIA.Common.Diagnostics.Log;


namespace CYMENIA.UI.Pages.OrganizationProfilePage
{
    /// <summary>
    /// Has no model of its own (base(null)). All data is read from and written to
    /// OrganizationManager.Current.
    /// </summary>
    internal class OrganizationProfilePageViewModel : PageViewModel<object>
    {
        private bool _modified = false;
        /// <summary>
        /// Starts true and is refreshed from the access provider on every RefreshModel and
        /// SaveAsync. It has no change notification, so IsEditEnabled is re-raised by hand.
        /// </summary>
        private bool _canEditModel = true;
        private string _organizationName;
        /// <summary>
        /// Base64 PNG from SelectCustomLogo or from the organization; null or empty means there is
        /// no logo.
        /// </summary>
        private string _organizationPrimaryImage;
        private bool _useCustomReportLogo;
        private ImageSource _customReportLogoSource;

        public OrganizationProfilePageViewModel()
            : base(null)
        {
            SelectCustomLogoCommand = new AsyncCommand(OnSelectCustomLogoCommand);
            DefaultServiceLocator.Get<SessionManager>().SessionChanged += OnSessionChanged;
            if (DefaultServiceLocator.Get<SessionManager>().CurrentSession != null)
                DefaultServiceLocator.Get<SessionManager>().CurrentSession.StateChanged += OnSessionStateChanged;
            DefaultServiceLocator.Get<OrganizationManager>().CurrentChanged += OnOrganizationChanged;
        }

        public bool IsEditEnabled
        {
            get
            {
                return !IsSessionActive && _canEditModel;
            }
        }
        public bool IsSessionActive
        {
            get
            {
                var sessionManager = DefaultServiceLocator.Get<SessionManager>();
                if (sessionManager == null || sessionManager.CurrentSession == null)
                    return false;
                // Any state other than Ready counts as active.
                return (sessionManager.CurrentSession.State != Data.Model.SessionState.Ready);
            }
        }

        public IBaseCommand SelectCustomLogoCommand { get; }

        public bool Modified
        {
            get { return _modified; }
            set
            {
                SetProperty(ref _modified, value);
            }
        }

        public string OrganizationName
        {
            get { return _organizationName; }
            set
            {
                if (SetProperty(ref _organizationName, value))
                    Modified = true;
            }
        }
        /// <summary>
        /// Length cap offered to the view. SaveAsync itself only enforces a minimum of 3 characters
        /// after trimming.
        /// </summary>
        public int OrganizationNameMaxLength
        {
            get
            {
                return 128;
            }
        }
        /// <summary>
        /// Turning the flag on while no image is stored opens the logo picker, unless busy. Inside
        /// RefreshModel and OnSelectCustomLogo the model is busy, so loading or resetting the flag
        /// never opens the picker.
        /// </summary>
        public bool UseCustomReportLogo
        {
            get { return _useCustomReportLogo; }
            set
            {
                if (SetProperty(ref _useCustomReportLogo, value))
                {
                    Modified = true;
                    if (IsBusy)
                        return;
                    if (String.IsNullOrEmpty(_organizationPrimaryImage) && value)
                        ThreadHelper.Forget( OnSelectCustomLogoCommand());
                }
            }
        }
        public ImageSource CustomReportLogoSource
        {
            get { return _customReportLogoSource; }
            set
            {
                SetProperty(ref _customReportLogoSource, value);

            }
        }
        /// <summary>
        /// Produces a null source when no image is stored.
        /// </summary>
        public async Task RefreshCustomImage()
        {
            using (BeginBusy(""))
            {
                CustomReportLogoSource = await OrganizationImageSelector.LoadEncodedImage(_organizationPrimaryImage);
            }
        }

        async Task OnSelectCustomLogoCommand()
        {
            if (await OnSelectCustomLogo())
            {
                await RefreshCustomImage();
            }
        }
        /// <summary>
        /// The finally block recomputes UseCustomReportLogo from whether an image exists, so
        /// cancelling the picker with no earlier image turns the flag back off. Because this runs
        /// while busy, the setter cannot reopen the picker. The save happens after the busy scope
        /// ends, because SaveAsync returns early while busy.
        /// </summary>
        async Task<bool> OnSelectCustomLogo()
        {
            if (IsBusy)
                return false;
            using (BeginBusy(""))
            {
                try
                {
                    var encodedImage = await OrganizationImageSelector.SelectCustomLogo();
                    if(!String.IsNullOrEmpty(encodedImage))
                    {
                        Modified = true;
                        _organizationPrimaryImage = encodedImage;
                    }
                }
                finally
                {
                    UseCustomReportLogo = !String.IsNullOrEmpty(_organizationPrimaryImage);
                }

            }
            await SaveAsync(false);
            return UseCustomReportLogo;
        }


        /// <summary>
        /// Skips the refresh when there is no current organization or the model is busy. Values are
        /// assigned through the property setters, which set Modified when a value differs, so a
        /// later SaveAsync writes the organization back even if the user changed nothing.
        /// </summary>
        public async Task RefreshModel()
        {
            var organizationManager = DefaultServiceLocator.Get<OrganizationManager>();
            var organization = organizationManager.Current;
            if (organization == null)
                return;

            if (IsBusy)
                return;

            using (BeginBusy(""))
            {
                try
                {
                    _canEditModel = await DefaultServiceLocator.Get<IEntityAccessProvider>().CanUpdateAsync(organization);
                    if (!String.IsNullOrEmpty(organization.Name))
                        OrganizationName = organization.Name;
                    else
                        OrganizationName = null;
                    _organizationPrimaryImage = organization.PrimaryImage;
                    UseCustomReportLogo = organization.ShouldReplaceReportImage;
                    await RefreshCustomImage();
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                }
                finally
                {
                    // Raised in finally so bindings see the new _canEditModel even when loading
                    // failed.
                    RaisePropertyChanged(nameof(IsSessionActive));
                    RaisePropertyChanged(nameof(IsEditEnabled));
                }
            }
        }

        /// <summary>
        /// Returns early when there is no current organization, nothing is modified, or the model
        /// is busy. A trimmed name shorter than 3 characters is not stored, and the field reverts
        /// to the saved name. For example, "  ab " trims to "ab" (length 2) and is replaced by the
        /// organization's current name. Modified is cleared even when the user cannot update, so
        /// those edits are dropped.
        /// </summary>
        public async Task SaveAsync(bool showNotifications)
        {
            var orgMgr= DefaultServiceLocator.Get<OrganizationManager>();
            var organization = orgMgr.Current;
            if (organization == null)
                return;


            if (!Modified)
                return;
            if (IsBusy)
                return;

            using (BeginBusy(""))
            {
                try
                {
                    _canEditModel = await DefaultServiceLocator.Get<IEntityAccessProvider>().CanUpdateAsync(organization);
                    if (_canEditModel)
                    {
                        string name = (OrganizationName ?? string.Empty).Trim();
                        if (!String.IsNullOrEmpty(name) && name.Length >= 3)
                            organization.Name = name;
                        else
                        {
                            name = organization.Name;
                            if (!String.IsNullOrEmpty(name))
                                OrganizationName = name;
                            else
                                OrganizationName = null;

                        }
                        organization.ReplaceReportImage = UseCustomReportLogo;
                        organization.PrimaryImage = _organizationPrimaryImage;
                        await orgMgr.SaveAsync(organization);
                    }
                    Modified = false;
                }
                catch (Exception ex)
                {
                    Log.Error(ex.Message, ex);
                }
            }
        }

        /// <summary>
        /// Moves the StateChanged handler from the old session to the new one. Removing it before
        /// adding keeps a single subscription when the constructor already attached to the same
        /// session.
        /// </summary>
        void OnSessionChanged(object sender, SessionChangedEventArgs e)
        {
            var oldSession = e.OldSession;
            if (oldSession != null)
                oldSession.StateChanged -= OnSessionStateChanged;

            var newSession = e.NewSession;
            if (newSession != null)
            {
                newSession.StateChanged -= OnSessionStateChanged;
                newSession.StateChanged += OnSessionStateChanged;
            }
            RaisePropertyChanged(nameof(IsSessionActive));
            RaisePropertyChanged(nameof(IsEditEnabled));
        }

        void OnSessionStateChanged(object sender, SessionStateChangedEventArgs e)
        {
            RaisePropertyChanged(nameof(IsSessionActive));
            RaisePropertyChanged(nameof(IsEditEnabled));
        }

        /// <summary>
        /// Reloads the fields whenever another organization becomes current.
        /// </summary>
        void OnOrganizationChanged(object sender, EventArgs args)
        {
            ThreadHelper.Forget(RefreshModel());
        }

        public override void PageAppearing()
        {
            base.PageAppearing();
            ThreadHelper.Forget(RefreshModel());
 
        }
        /// <summary>
        /// Saves pending edits without awaiting them. SaveAsync returns early if nothing is
        /// modified.
        /// </summary>
        public override void PageDisappearing()
        {
            base.PageDisappearing();
            ThreadHelper.Forget(SaveAsync(false));
        }
    }

    public static class OrganizationImageSelector
    {
        /// <summary>
        /// Shows a size notice, lets the user pick a photo, and loads it through IAppImageService
        /// with a 350 by 100 target. It then re-encodes the image as PNG and returns it as Base64.
        /// It returns null when the user cancels the pick or any step throws, and errors also show
        /// an alert.
        /// </summary>
        public static async Task<string> SelectCustomLogo()
        {
            string reuslt = null;
            try
            {
                var targetWidth = 350;
                var targetHeight = 100;
                var msg = $"Image maximum size {targetWidth} width x {targetHeight} height. {Environment.NewLine}{Environment.NewLine}The image will be resized to fit. Please use an image editor app to adjust your image if needed.";
                await UIHelper.ShowAlertAsync("Select Image", msg, "OK");
                var photo = await MediaPicker.PickPhotoAsync();
                if (photo != null)
                {
                    var imageService = DefaultServiceLocator.Get<IAppImageService>();
                    using (MemoryStream newStream = new MemoryStream())
                    {
                        using (var sourceStream = await photo.OpenReadAsync())
                        {
                            using (var image = await imageService.LoadAsync(sourceStream, targetWidth, targetHeight))
                            using (var pngStream = image.AsPngStream())
                                await pngStream.CopyToAsync(newStream);
                        }
                        reuslt = Convert.ToBase64String(newStream.ToArray());
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error("CapturePhotoAsync: " + ex.Message);
                ThreadHelper.Forget( UIHelper.ShowAlertAsync("Failed to load Image", "There was a problem loading the image. If the problem continues please try a different image."));
            }
            return reuslt;
        }
        /// <summary>
        /// Returns null for null or empty input. Decoding runs inside the Stream callback, which
        /// builds a new MemoryStream from the string each time the image source asks for its
        /// stream.
        /// </summary>
        public static async Task<ImageSource> LoadEncodedImage(string encodedImage)
        {
            StreamImageSource imageSource = null;
            try
            {
                if (!String.IsNullOrEmpty(encodedImage))
                {
                    imageSource = new StreamImageSource();
                    imageSource.Stream = async (token) =>
                    {
                        return await Task.FromResult<Stream>(new MemoryStream(Convert.FromBase64String(encodedImage)));
                    };
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex.Message, ex);
            }
            return await Task.FromResult(imageSource);            
        }
    }
}
