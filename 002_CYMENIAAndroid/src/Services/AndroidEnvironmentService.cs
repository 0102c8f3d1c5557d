/*
 * Answers questions about the Android device through Xamarin.Essentials and the current activity's
 * configuration: the system theme, network access, whether Wi-Fi is among the active connections,
 * and app and device details.
 */
using Android.Content.Res;
using Plugin.CurrentActivity;
using System;
using System.Linq;
using System.Reactive;
using System.Threading.Tasks;
using CYMENIA.Data.Model;
using CYMENIA.Services;
using Xamarin.Essentials;
using Build = Android.OS.Build;


namespace CYMENIA.Android.Services
{
    public class AndroidEnvironmentService : IEnvironmentService
    {
        public Task<ThemeType> GetOperatingSystemThemeAsync()
        {
            // use color scheme ... 
            if (Build.VERSION.SdkInt >= Build.VERSION_CODES.Froyo)
            {
                // Masking with NightMask keeps only the night-mode bits. NightNo and Undefined
                // both fall through to Light.
                UiMode mode = CrossCurrentActivity.Current.AppContext.Resources.Configuration.UiMode & UiMode.NightMask;

                if (mode != UiMode.NightYes)
                {
                    return Task.FromResult(ThemeType.Light);
                }
                else
                {
                    return Task.FromResult(ThemeType.Dark);
                }
            }

            // default to light theme
            return Task.FromResult(ThemeType.Light);
        }

        public NetworkStatus GetNetworkStatus()
        {
            // The cast carries over the numeric value, so the members of NetworkStatus have to
            // line up with those of NetworkAccess.
            return (NetworkStatus)Xamarin.Essentials.Connectivity.NetworkAccess;
        }

        public bool IsNetworkWifi()
        {
            // This is true whenever a Wi-Fi profile is present, even if cellular is active too.
            return Connectivity.ConnectionProfiles.Contains(ConnectionProfile.WiFi);

        }

        public SystemMeta GetSystemMeta()
        {
            SystemMeta meta = new(Xamarin.Essentials.AppInfo.VersionString,
                Xamarin.Essentials.DeviceInfo.Name,
                Xamarin.Essentials.DeviceInfo.Model,
                Xamarin.Essentials.DeviceInfo.Platform.ToString(),
                Xamarin.Essentials.DeviceInfo.VersionString);

            return meta;
        }
    }
}
