using Xamarin.Forms;

namespace CYMENIA.UI.Controls
{
    /// <summary>
    /// The app's list view; views such as the connected-devices list derive from it.
    /// </summary>
    public class CustomListView : ListView
    {
    }
}
