/*
 * Backs one organization row in a list: it shows the organization's name, reports whether it is
 * the organization the OrganizationManager currently holds, and offers select and edit commands.
 * Both commands first pass the organization to the owning list page model's SelectItem, and only
 * when that returns true does select pop the current page or edit push a new
 * OrganizationProfilePage. Editing is allowed only if the cloud manager reported a logged-in user
 * when the cell was built.
 */
using System;
using System.Threading.Tasks;
using CYMENIA.Cloud;
using CYMENIA.Data;
using CYMENIA.Util;
using Xamarin.Forms;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.OrganizationProfilePage
{
    public class OrganizationCellViewModel : ViewModel<Organization>
    {
        private readonly OrganizationProfileListPageModel _pageModel;

        public OrganizationCellViewModel(OrganizationProfileListPageModel page, Organization model) : base(model)
        {
            _pageModel = page;
            // Login state is read once here; the edit command's can-execute check reads
            // IsEditEnabled, not the cloud manager.
            var cm = DefaultServiceLocator.Get<ICloudManager>();
            IsEditEnabled = cm.IsLoggedIn;

            SelectItemCommand = new AsyncCommand(OnSelectItemAsync);
            EditItemCommand = new AsyncCommand(OnEditItemAsync, x => IsEditEnabled);
        }

        #region Properties
        public IBaseCommand SelectItemCommand { get; }

        public IBaseCommand EditItemCommand { get; }

        public String Name
        {
            get
            {
                if (String.IsNullOrEmpty(Model?.Name))
                    return "<No Name>";
                return Model.Name;
            }
        }

        public bool IsSelected
        {
            get
            {
                var org = DefaultServiceLocator.Get<OrganizationManager>().Current;
                // False when the manager holds no current organization.
                return org?.Identification.Equals(Model?.Identification) == true;
            }
        }

        public bool IsEditEnabled { get; set; }

        #endregion

        #region Private
        private async Task OnSelectItemAsync()
        {
            if (await _pageModel.SelectItem(Model))
            {
                await Controls.NavigationUtil.PopAsync(Navigation);
            }
        }

        private async Task OnEditItemAsync()
        {
            if (await _pageModel.SelectItem(Model))
            {
                await Controls.NavigationUtil.PushAsync(Navigation, new OrganizationProfilePage());
            }
        }
        #endregion
    }
}
