// Stand-in for Xamarin.CommunityToolkit.UI.Views (imported by the app): LazyView, which builds its content view when asked.
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class LazyView<TView> : ContentView where TView : View, new()
    {
        public bool IsLoaded { get; private set; }

        public Task LoadViewAsync()
        {
            if (!IsLoaded)
            {
                Content = new TView { BindingContext = BindingContext };
                IsLoaded = true;
            }
            return Task.CompletedTask;
        }
    }
}
