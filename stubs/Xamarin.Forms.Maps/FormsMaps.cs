// Stand-in for Xamarin.FormsMaps: the platform start-up call; maps need no native services here.
namespace Xamarin
{
    public static class FormsMaps
    {
        public static void Init(object activity, object bundle)
        {
        }
    }
}
