/*
 * Wraps an organization for display in a picker, with ToString supplying the shown text.
 */
using CYMENIA.Data;
using CYMENIA.UI.ViewModels;

namespace CYMENIA.UI.Pages.MigrateDataPage
{
    public class OrganizationViewModel : ViewModel
    {
        public OrganizationViewModel(Organization model)
        {
            this.Organization = model;
        }

        public Organization Organization { get; }

        /// <summary>
        /// Returns the name, "-" for a blank name, or "All" when no organization is wrapped.
        /// </summary>
        public override string ToString()
        {
            if (this.Organization != null)
            {
                var name = this.Organization.Name;
                return string.IsNullOrEmpty(name) ? "-" : name;
            }

            return "All";
        }
    }
}
