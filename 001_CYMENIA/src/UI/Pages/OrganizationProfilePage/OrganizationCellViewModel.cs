/*
 * Wraps one Organization for a list cell: it shows the organization's name with a placeholder for
 * blank names, works out on each read whether it is the current organization, and passes taps back
 * to the owning list page model.
 */
using CYMENIA.Data;
using CYMENIA.Threading;
using CYMENIA.UI.ViewModels;
using CYMENIA.Util;

namespace CYMENIA.UI.Pages.OrganizationProfilePage
{
	public class OrganizationCellViewModel : ViewModel<Organization>
	{
		private readonly OrganizationProfileListPageModel _pageModel;

		public OrganizationCellViewModel(OrganizationProfileListPageModel page, Organization model)
			: base(null)
		{
			Model = model;

			_pageModel = page;

			SelectItemCommand = new BaseCommand(OnSelectItem);
		}

		public IBaseCommand SelectItemCommand { get; }

		public string Name
		{
			get
			{
				// Null and empty names both show the placeholder.
				if (string.IsNullOrEmpty(Model.Name))
				{
					return "<No Name>";
				}
				return Model.Name;
			}
		}
		public bool IsSelected
		{
			get
			{
				var currentProfile = DefaultServiceLocator.Get<OrganizationManager>().Current;
				// Selection is read fresh from the OrganizationManager on every get rather than
				// stored here.
				return (currentProfile != null) && currentProfile.Identification.Equals(Model.Identification);
			}
		}

		private void OnSelectItem()
		{
			_pageModel.SelectItem(Model).Forget();
		}
	}
}
