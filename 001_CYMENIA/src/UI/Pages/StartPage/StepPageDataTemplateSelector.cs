using CYMENIA.UI.Pages.AthleteProfilePage;
using CYMENIA.UI.Pages.ManageDevicesPage;
using CYMENIA.UI.Pages.SettingsPage;
using CYMENIA.UI.Pages.StartPage.Steps;
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.StartPage
{
    /// <summary>
    /// Provides a logic template selector for the start page member data templates.
    /// </summary>
    public class StepPageDataTemplateSelector : DataTemplateSelector
    {
        #region Fields

        private readonly DataTemplate _defaultTemplate;
        private readonly DataTemplate _cloudTemplate;
        private readonly DataTemplate _profileTemplate;
        private readonly DataTemplate _deviceTemplate;

        #endregion

        #region Construction

        /// <summary>
        /// Creates a new instance of the <see cref="StepPageDataTemplateSelector"/>.
        /// </summary>
        public StepPageDataTemplateSelector()
        {
            // Each template is created once. Its factory builds a new view every time the template
            // is instantiated, and the profile and device views each get a fresh page model.
            _defaultTemplate = new DataTemplate(() => new StepProgressView());
            _cloudTemplate = new DataTemplate(()=> new CloudSetupView());
            _profileTemplate = new DataTemplate(() => new AthleteProfileView(true)
            {
                BindingContext = new AthleteProfilePageModel()
            });
            _deviceTemplate = new DataTemplate(() => new ManageDevicesView()
            {
                BindingContext = new ManageDevicesPageModel()
            });
        }

        #endregion

        #region Methods

        /// <summary>
        /// Selects the template based off of object type.
        /// </summary>
        /// <param name="item">The item to be evaluated.</param>
        /// <param name="container">The container to be used (generally ignored)</param>
        /// <returns>The data template to use for the item.</returns>
        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // The checks run in order with "is", so a subtype of one of these step models gets the
            // first template that matches. Any other item, including a plain StepViewModel, gets
            // the progress view.
            if (item is StepSetupUserProfileViewModel)
            {
                return _profileTemplate;
            }
            if (item is StepSetupCloudViewModel)
            {
                return _cloudTemplate;
            }
            if (item is StepSetupDevicesViewModel)
            {
                return _deviceTemplate;
            }
            return _defaultTemplate;
        }

        #endregion
    }
}
