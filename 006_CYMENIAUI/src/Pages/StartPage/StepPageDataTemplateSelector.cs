/*
 * Picks the view for each start-page step by its view model type: profile, cloud and device setup
 * steps get their own views, and every other step gets the progress view. The four templates are
 * made once, in the constructor, and reused for each selection.
 */
using Xamarin.Essentials;
using Xamarin.Forms;
using CYMENIA.UI.Pages.CloudSetupPage;
using CYMENIA.UI.Pages.ManageDevicesPage;
using CYMENIA.UI.Pages.AthleteProfilePage;
using CYMENIA.UI.Pages.StartPage.Steps;

namespace CYMENIA.UI.Pages.StartPage
{
	public class StepPageDataTemplateSelector : DataTemplateSelector
	{
		private DataTemplate _defaultTemplate;
		private DataTemplate _cloudTemplate;
		private DataTemplate _profileTemplate;
		private DataTemplate _deviceTemplate;

		public StepPageDataTemplateSelector()
		{
			_defaultTemplate = new DataTemplate(() => new StepProgressView());
			_cloudTemplate = new DataTemplate(() => new CloudSetupView());
			// Each view created from these templates gets a new page model of its own; the profile
			// model is built with false.
			_profileTemplate = new DataTemplate(() => new AthleteProfileView()
			{
				BindingContext = new AthleteProfilePageModel(false)
			});
			_deviceTemplate = new DataTemplate(() => new ManageDevicesView()
			{
				BindingContext = new ManageDevicesPageModel()
			});
		}

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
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
	}
}
