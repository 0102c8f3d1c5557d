// Stand-in for Xamarin.Essentials Connectivity: read from the machine's network interfaces.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    public enum NetworkAccess
    {
        Unknown = 0,
        None = 1,
        Local = 2,
        ConstrainedInternet = 3,
        Internet = 4
    }

    public enum ConnectionProfile
    {
        Unknown = 0,
        Bluetooth = 1,
        Cellular = 2,
        Ethernet = 3,
        WiFi = 4
    }

    /// <summary>
    /// Unlike Xamarin.Essentials, no ConnectivityChanged event is raised, so callers see changes
    /// only when they read these properties again.
    /// </summary>
    public static class Connectivity
    {
        static IEnumerable<NetworkInterface> UpInterfaces(bool loopback)
        {
            NetworkInterface[] all;
            try { all = NetworkInterface.GetAllNetworkInterfaces(); }
            catch (NetworkInformationException) { return Array.Empty<NetworkInterface>(); }
            return all.Where(n => n.OperationalStatus == OperationalStatus.Up || n.OperationalStatus == OperationalStatus.Unknown)
                      .Where(n => (n.NetworkInterfaceType == NetworkInterfaceType.Loopback) == loopback);
        }

        // The cloud stand-in runs on loopback; when the app is pointed at it, loopback is the app's internet.
        static bool CloudOnLoopback()
        {
            var url = Environment.GetEnvironmentVariable("CYMENIA_CLOUD_URL");
            if (string.IsNullOrEmpty(url) || !Uri.TryCreate(url, UriKind.Absolute, out var uri))
                return false;
            if (uri.IsLoopback)
                return true;
            return IPAddress.TryParse(uri.Host, out var ip) && IPAddress.IsLoopback(ip);
        }

        /// <summary>
        /// Any interface with a gateway, or loopback when the cloud address is local, counts as
        /// Internet, whereas Xamarin.Essentials asks the platform's connectivity service.
        /// </summary>
        public static NetworkAccess NetworkAccess
        {
            get
            {
                var up = UpInterfaces(false).ToList();
                if (up.Any(n => n.GetIPProperties().GatewayAddresses.Count > 0))
                    return NetworkAccess.Internet;
                if (CloudOnLoopback() && UpInterfaces(true).Any())
                    return NetworkAccess.Internet;
                return up.Count > 0 ? NetworkAccess.Local : NetworkAccess.None;
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get
            {
                var profiles = new HashSet<ConnectionProfile>();
                foreach (var n in UpInterfaces(false))
                {
                    switch (n.NetworkInterfaceType)
                    {
                        case NetworkInterfaceType.Wireless80211: profiles.Add(ConnectionProfile.WiFi); break;
                        case NetworkInterfaceType.Ethernet:
                        case NetworkInterfaceType.GigabitEthernet:
                        case NetworkInterfaceType.FastEthernetT:
                        case NetworkInterfaceType.FastEthernetFx:
                        case NetworkInterfaceType.Ethernet3Megabit: profiles.Add(ConnectionProfile.Ethernet); break;
                        case NetworkInterfaceType.Ppp:
                        case NetworkInterfaceType.Wwanpp:
                        case NetworkInterfaceType.Wwanpp2: profiles.Add(ConnectionProfile.Cellular); break;
                        default: profiles.Add(ConnectionProfile.Unknown); break;
                    }
                }
                if (profiles.Count == 0 && CloudOnLoopback())
                    profiles.Add(ConnectionProfile.Unknown);
                return profiles.ToList();
            }
        }
    }
}
