/*
 * Subclasses the Xamarin.Forms SearchBar without adding any members or behavior.
 */
using Xamarin.Forms;

namespace CYMENIA.UI.Pages.ManageDevicesPage
{
    public class CustomSearchBar : SearchBar
    {
    }
}
