// Stand-in for Xamarin.CommunityToolkit.Helpers.XCT: calling Init loads this assembly, so XAML finds the toolkit's namespace.
namespace Xamarin.CommunityToolkit.Helpers
{
    public static class XCT
    {
        public static void Init()
        {
        }
    }
}
