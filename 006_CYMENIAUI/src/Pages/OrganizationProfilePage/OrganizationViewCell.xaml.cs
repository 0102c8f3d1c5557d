/*
 * Xamarin.Forms list cell whose layout comes from its paired XAML markup.
 */
using Xamarin.Forms;


namespace CYMENIA.UI.Pages.OrganizationProfilePage
{
    public partial class OrganizationViewCell : ViewCell
    {
        public OrganizationViewCell()
        {
            // Loads the XAML layout; named elements exist only after this call.
            InitializeComponent();
        }
    }
}
