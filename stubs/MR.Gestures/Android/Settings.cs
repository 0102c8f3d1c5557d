// Stand-in for MR.Gestures.Android.Settings: the licence key the host sets at start-up.
namespace MR.Gestures.Android
{
    public static class Settings
    {
        public static string LicenseKey { get; set; }
    }
}
