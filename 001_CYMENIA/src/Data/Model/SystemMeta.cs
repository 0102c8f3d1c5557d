/*
 * Immutable description of the running app and device: app version, device name, model, platform
 * and platform version. Null arguments become empty strings, so every property is non-null. Create
 * reads the current values from Xamarin.Essentials, and the copy constructor clones another
 * instance. Equality compares all five strings ordinally and requires the same runtime type.
 */
using System;
using CYMENIA.Common.Util;

namespace CYMENIA.Data.Model
{
    public class SystemMeta : IEquatable<SystemMeta>
    {
        public string AppVersion { get; }
        public string Name { get; }
        public string Model { get; }
        public string Platform { get; }
        public string PlatformVersion { get; }

        /// <summary>
        /// value must not be null, since its properties are read directly.
        /// </summary>
        public SystemMeta(SystemMeta value) : this(value.AppVersion, value.Name, value.Model, value.Platform, value.PlatformVersion)
        {
        }

        public SystemMeta(string appVersion, string name, string model, string platform, string platformVersion)
        {
            AppVersion = appVersion ?? "";
            Name = name ?? "";
            Model = model ?? "";
            Platform = platform ?? "";
            PlatformVersion = platformVersion ?? "";
        }

        public static SystemMeta Create()
        {
            return new SystemMeta(
                Xamarin.Essentials.AppInfo.VersionString,
                Xamarin.Essentials.DeviceInfo.Name,
                Xamarin.Essentials.DeviceInfo.Model,
                Xamarin.Essentials.DeviceInfo.Platform.ToString(),
                Xamarin.Essentials.DeviceInfo.VersionString);
        }

        public bool Equals(SystemMeta other)
        {
            if (other == null)
            {
                return false;
            }

            // Runtime types must match exactly, so a derived instance does not equal a base one
            // here.
            if (other.GetType() != GetType())
            {
                return false;
            }

            return string.Equals(AppVersion, other.AppVersion) &&
                string.Equals(Name, other.Name) &&
                string.Equals(Model, other.Model) &&
                string.Equals(Platform, other.Platform) &&
                string.Equals(PlatformVersion, other.PlatformVersion);
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The as cast gives null for any other type, which the typed Equals turns into false.
            return Equals(obj as SystemMeta);
        }

        public override int GetHashCode()
        {
            // Hashes three of the five compared fields: equal objects still share a hash, while
            // records differing only in platform or platform version collide.
            return HashCode.Combine(AppVersion, Name, Model);
        }
    }
}
