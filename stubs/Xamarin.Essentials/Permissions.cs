// Stand-in for Xamarin.Essentials Permissions and Platform: a permission's status is what the person answered on the Android stand-in's permission dialog.
using System;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown = 0,
        Denied = 1,
        Disabled = 2,
        Granted = 3,
        Restricted = 4
    }

    public static class Permissions
    {
        public static Task<PermissionStatus> CheckStatusAsync<TPermission>()
            where TPermission : BasePermission, new()
            => new TPermission().CheckStatusAsync();

        public abstract class BasePermission
        {
            public abstract Task<PermissionStatus> CheckStatusAsync();
        }

        public class LocationAlways : BasePermission
        {
            /// <summary>Fine location, and from Android 10 on background location too.</summary>
            public override Task<PermissionStatus> CheckStatusAsync()
            {
                var context = Android.App.Application.Context;
                var granted = context != null
                    && context.CheckSelfPermission(Android.Manifest.Permission.AccessFineLocation) == Android.Content.PM.Permission.Granted
                    && (Android.OS.Build.VERSION.SdkInt < Android.OS.BuildVersionCodes.Q
                        || context.CheckSelfPermission(Android.Manifest.Permission.AccessBackgroundLocation) == Android.Content.PM.Permission.Granted);
                return Task.FromResult(granted ? PermissionStatus.Granted : PermissionStatus.Denied);
            }
        }
    }

    public static class Platform
    {
        // The Android activity and its saved state; nothing here needs them.
        public static void Init(object activity, object bundle)
        {
        }

        // Essentials asks for no permissions here, so no request waits for a result.
        public static void OnRequestPermissionsResult(int requestCode, string[] permissions, Array grantResults)
        {
        }
    }
}
