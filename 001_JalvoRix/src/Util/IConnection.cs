/*
 * Connectivity is available by query or through OnNetworkChanged; InternetChangedArgs is a struct,
 * so each receiver gets a copy.
 */
using System;

namespace JalvoRix.Util
{
    public interface IConnection
    {
        bool IsConnected { get; }
        InternetChangedArgs GetNetworkStatus();

        event EventHandler<InternetChangedArgs> OnNetworkChanged;

    }

    public struct InternetChangedArgs
    {
        public bool connected;
        public String networkAccess;
        public String connectionProfile;
    }
}
