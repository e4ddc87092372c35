/*
 * Reports internet access through Xamarin.Essentials Connectivity, registered with the
 * DependencyService as the IConnection. The constructor subscribes to ConnectivityChanged, and
 * each change is forwarded as OnNetworkChanged in the same InternetChangedArgs shape that
 * GetNetworkStatus builds on demand.
 */
using System;
using System.Collections.Generic;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(JalvoRix.Util.Connection))]
namespace JalvoRix.Util
{
    /**
     * The network status as Xamarin.Essentials.Connectivity reports it.
     */
    public class Connection : IConnection
    {
        public event EventHandler<InternetChangedArgs> OnNetworkChanged;

        public bool IsConnected
        {
            get { return Connectivity.NetworkAccess == NetworkAccess.Internet; }
        }

        public Connection()
        {
            Connectivity.ConnectivityChanged += OnConnectivityChanged;
        }

        public InternetChangedArgs GetNetworkStatus()
        {
            return GetInternetChangedArgs(Connectivity.NetworkAccess, Connectivity.ConnectionProfiles);
        }

        void OnConnectivityChanged(object sender, ConnectivityChangedEventArgs e)
        {
            OnNetworkChanged?.Invoke(this, GetInternetChangedArgs(e.NetworkAccess, e.ConnectionProfiles));
        }

        static InternetChangedArgs GetInternetChangedArgs(NetworkAccess networkAccess, IEnumerable<ConnectionProfile> connectionProfiles)
        {
            return new InternetChangedArgs
            {
                connected = (networkAccess == NetworkAccess.Internet),
                networkAccess = networkAccess.ToString(),
                connectionProfile = string.Join(", ", connectionProfiles)
            };
        }
    }
}
