// Stand-in for Xamarin.Essentials DeviceInfo, AppInfo, DeviceDisplay and Vibration on the Linux machine running the Android host stand-in.
using System;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Xamarin.Essentials
{
    public readonly struct DevicePlatform : IEquatable<DevicePlatform>
    {
        readonly string _name;
        DevicePlatform(string name) { _name = name; }

        public static DevicePlatform Android { get; } = new DevicePlatform("Android");
        public static DevicePlatform iOS { get; } = new DevicePlatform("iOS");

        public bool Equals(DevicePlatform other) => string.Equals(_name, other._name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DevicePlatform p && Equals(p);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;
        public static bool operator ==(DevicePlatform a, DevicePlatform b) => a.Equals(b);
        public static bool operator !=(DevicePlatform a, DevicePlatform b) => !a.Equals(b);
    }

    public readonly struct DeviceIdiom : IEquatable<DeviceIdiom>
    {
        readonly string _name;
        DeviceIdiom(string name) { _name = name; }

        public static DeviceIdiom Phone { get; } = new DeviceIdiom("Phone");
        public static DeviceIdiom Tablet { get; } = new DeviceIdiom("Tablet");

        public bool Equals(DeviceIdiom other) => string.Equals(_name, other._name, StringComparison.Ordinal);
        public override bool Equals(object obj) => obj is DeviceIdiom p && Equals(p);
        public override int GetHashCode() => _name?.GetHashCode() ?? 0;
        public override string ToString() => _name ?? string.Empty;
        public static bool operator ==(DeviceIdiom a, DeviceIdiom b) => a.Equals(b);
        public static bool operator !=(DeviceIdiom a, DeviceIdiom b) => !a.Equals(b);
    }

    public static class DeviceInfo
    {
        /// <summary>
        /// Gives the host machine's name, where Essentials on Android gives the device's name.
        /// </summary>
        public static string Name => Environment.MachineName;

        public static string Model
        {
            get
            {
                try
                {
                    // Reads the host's DMI product name, or else the CPU architecture, where
                    // Essentials on Android gives the build model.
                    var product = File.ReadAllText("/sys/devices/virtual/dmi/id/product_name").Trim();
                    if (product.Length > 0)
                        return product;
                }
                catch (Exception) { }
                return RuntimeInformation.OSArchitecture.ToString();
            }
        }

        // The app runs inside the Android host stand-in, so it is told it is on Android, a phone.
        public static DevicePlatform Platform => DevicePlatform.Android;

        public static DeviceIdiom Idiom => DeviceIdiom.Phone;

        public static string VersionString => Environment.OSVersion.Version.ToString();
    }

    public static class AppInfo
    {
        public static string VersionString
        {
            get
            {
                // Reads the entry assembly's version and cuts off what follows a '+' ("2.1.0+abc"
                // gives "2.1.0"), where Essentials gives the package's version name.
                var asm = Assembly.GetEntryAssembly();
                var info = asm?.GetCustomAttribute<AssemblyInformationalVersionAttribute>()?.InformationalVersion;
                if (!string.IsNullOrEmpty(info))
                {
                    var plus = info.IndexOf('+');
                    return plus > 0 ? info.Substring(0, plus) : info;
                }
                var v = asm?.GetName().Version;
                return v == null ? "1.0.0" : $"{v.Major}.{v.Minor}.{Math.Max(0, v.Build)}";
            }
        }
    }

    public static class DeviceDisplay
    {
        static bool _keepScreenOn;

        public static bool KeepScreenOn
        {
            get => _keepScreenOn;
            set
            {
                if (_keepScreenOn == value)
                    return;
                _keepScreenOn = value;
                Console.WriteLine(value ? "[display] keep screen on" : "[display] screen may sleep");
            }
        }
    }

    public static class Vibration
    {
        /// <summary>
        /// Only logs the length, where Essentials vibrates the device.
        /// </summary>
        public static void Vibrate(TimeSpan duration)
        {
            Console.WriteLine($"[vibration] {(int)duration.TotalMilliseconds} ms");
        }
    }
}
