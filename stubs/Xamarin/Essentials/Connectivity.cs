// Stands in for Xamarin.Essentials' Connectivity, read from this machine's network interfaces
// (System.Net.NetworkInformation): Internet when an interface other than loopback is up with a gateway,
// Local when one is up without, None otherwise. ConnectivityChanged is raised when the machine's network
// changes the access or the profiles. Seam: Connectivity.Override, set by the host (None as airplane mode does;
// null follows the machine again), raises ConnectivityChanged too.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;

namespace Xamarin.Essentials
{
    /// <summary>
    /// Unknown and ConstrainedInternet are absent here, while Xamarin.Essentials' NetworkAccess has
    /// both, with Unknown as 0, so None, Local and Internet have other numeric values than in the
    /// library.
    /// </summary>
    public enum NetworkAccess
    {
        None,
        Local,
        Internet
    }

    /// <summary>
    /// Bluetooth is absent here, while Xamarin.Essentials' ConnectionProfile has Unknown,
    /// Bluetooth, Cellular, Ethernet and WiFi.
    /// </summary>
    public enum ConnectionProfile
    {
        Unknown,
        Cellular,
        Ethernet,
        WiFi
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            NetworkAccess = access;
            ConnectionProfiles = connectionProfiles;
        }

        public NetworkAccess NetworkAccess { get; }

        public IEnumerable<ConnectionProfile> ConnectionProfiles { get; }
    }

    public static class Connectivity
    {
        private static readonly object sync = new object();
        private static EventHandler<ConnectivityChangedEventArgs> connectivityChanged;
        private static NetworkAccess lastAccess;
        private static List<ConnectionProfile> lastProfiles;
        private static NetworkAccess? overrideAccess;

        public static NetworkAccess? Override
        {
            get { return overrideAccess; }
            set
            {
                overrideAccess = value;
                OnNetworkChanged(null, EventArgs.Empty);
            }
        }

        public static NetworkAccess NetworkAccess
        {
            get
            {
                if (overrideAccess != null)
                {
                    return overrideAccess.Value;
                }
                List<NetworkInterface> up = UpInterfaces();
                if (up.Any(i => i.GetIPProperties().GatewayAddresses.Count > 0))
                {
                    return NetworkAccess.Internet;
                }
                return up.Count > 0 ? NetworkAccess.Local : NetworkAccess.None;
            }
        }

        public static IEnumerable<ConnectionProfile> ConnectionProfiles
        {
            get { return overrideAccess == NetworkAccess.None ? new List<ConnectionProfile>() : UpInterfaces().Select(i => ProfileOf(i.NetworkInterfaceType)).Distinct().ToList(); }
        }

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged
        {
            add
            {
                lock (sync)
                {
                    if (connectivityChanged == null)
                    {
                        lastAccess = NetworkAccess;
                        lastProfiles = ConnectionProfiles.ToList();
                        NetworkChange.NetworkAddressChanged += OnNetworkChanged;
                        NetworkChange.NetworkAvailabilityChanged += OnNetworkChanged;
                    }
                    connectivityChanged += value;
                }
            }
            remove
            {
                lock (sync)
                {
                    connectivityChanged -= value;
                    if (connectivityChanged == null)
                    {
                        NetworkChange.NetworkAddressChanged -= OnNetworkChanged;
                        NetworkChange.NetworkAvailabilityChanged -= OnNetworkChanged;
                    }
                }
            }
        }

        private static void OnNetworkChanged(object sender, EventArgs e)
        {
            EventHandler<ConnectivityChangedEventArgs> handlers;
            NetworkAccess access = NetworkAccess;
            List<ConnectionProfile> profiles = ConnectionProfiles.ToList();
            lock (sync)
            {
                if (connectivityChanged == null || (access == lastAccess && profiles.SequenceEqual(lastProfiles)))
                {
                    return;
                }
                lastAccess = access;
                lastProfiles = profiles;
                handlers = connectivityChanged;
            }
            handlers?.Invoke(null, new ConnectivityChangedEventArgs(access, profiles));
        }

        private static List<NetworkInterface> UpInterfaces()
        {
            return NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up && i.NetworkInterfaceType != NetworkInterfaceType.Loopback)
                .ToList();
        }

        private static ConnectionProfile ProfileOf(NetworkInterfaceType type)
        {
            switch (type)
            {
                case NetworkInterfaceType.Wireless80211:
                    return ConnectionProfile.WiFi;
                case NetworkInterfaceType.Ethernet:
                case NetworkInterfaceType.Ethernet3Megabit:
                case NetworkInterfaceType.FastEthernetFx:
                case NetworkInterfaceType.FastEthernetT:
                case NetworkInterfaceType.GigabitEthernet:
                    return ConnectionProfile.Ethernet;
                case NetworkInterfaceType.Ppp:
                case NetworkInterfaceType.Wwanpp:
                case NetworkInterfaceType.Wwanpp2:
                    return ConnectionProfile.Cellular;
                default:
                    return ConnectionProfile.Unknown;
            }
        }
    }
}
