using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using VehicleDiagnostics.Defines;
using JalvoRix.JSCOM;

namespace JalvoRix.Model
{
    /**
     * The native application will implement this.
     * This interface provides (non platform-specific) access to an OBD device, i.e. Bluetooth LE,
     * WiFi, bluetooth classic.
     */



    public interface IDeviceConnection
    {
        bool IsBluetoothActive { get; }
        /*
         * <summary>Device discovery. </summary>
         */
        Task EnableBluetoothRequest();
        Task<List<JsonObdDevice>> GetAvailableDevices();

        Task<List<JsonObdDevice>> GetAvailableDevicesByObdType(List<ObdType> filter);

        Task<List<JsonObdDevice>> GetAvailableDevicesByConnectionType(List<ConnectionType> filter);

        /// <summary>
        /// This interface does not define what the returned int means; each implementation sets
        /// that.
        /// </summary>
        Task<int> CreateConnection(JsonObdDevice device);

        Task EndConnection();

        Task StartDeviceDiscovery();

        /// <summary>
        /// This overload takes a duration. The parameterless form leaves the duration to the
        /// implementation.
        /// </summary>
        Task StartDeviceDiscovery(int miliseconds);

        Task StopDeviceDiscovery();

        /// <summary>
        /// Reports Bluetooth turning on (true) or off (false), matching IsBluetoothActive.
        /// </summary>
        event Action<bool> OnBluetoothStatusChanged;

        event EventHandler<string> DisconnectedBlePeripheralEvent;

    }
}
