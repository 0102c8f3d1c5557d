// Stand-in for Xamarin.CommunityToolkit.UI.Views (imported by the app): LazyView, a content view the app never loads.
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class LazyView<TView> : ContentView where TView : View, new()
    {
    }
}
