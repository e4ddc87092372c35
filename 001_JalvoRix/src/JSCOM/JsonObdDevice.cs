/*
 * Describes an OBD device for the page's device list: its address, names, last connect date, OBD
 * type and how it is reached, with the opened transport kept out of the json.
 * GetObdDeviceFromJsonDevice turns it into the diagnostics library's ObdDevice, deriving the demo
 * and Bluetooth LE flags from ConnectMethod.
 */
using Newtonsoft.Json;
using VehicleDiagnostics;
using VehicleDiagnostics.Defines;

namespace JalvoRix.JSCOM
{
    public enum ConnectionType
    {
        DEMO,
        BLUETOOTH,
        BLUETOOTH_LE
    }

    /**
     * A device as the page lists, renames and connects it.
     */
    [JsonObject]
    public class JsonObdDevice
    {
        public string Address { get; set; }
        public string Name { get; set; }
        public string Nickname { get; set; }
        public string LastConnectDate { get; set; }
        public ObdType ObdType { get; set; }
        public ConnectionType ConnectMethod { get; set; }

        /**
         * The transport IDeviceConnection.CreateConnection opened for this device (none for a demo device).
         */
        [JsonIgnore]
        public IDeviceCommunications DeviceCommunications { get; set; }

        /// <summary>
        /// The strings start empty rather than null, so a device built without values is written to
        /// the page with empty strings.
        /// </summary>
        public JsonObdDevice()
        {
            Address = string.Empty;
            Name = string.Empty;
            Nickname = string.Empty;
            LastConnectDate = string.Empty;
        }

        public JsonObdDevice(string address, string name, ObdType obdType, ConnectionType connectionType) : this()
        {
            Address = address;
            Name = name;
            // The nickname starts equal to the name until the device is renamed.
            Nickname = name;
            ObdType = obdType;
            ConnectMethod = connectionType;
        }

        public static ObdDevice GetObdDeviceFromJsonDevice(JsonObdDevice jsonDevice)
        {
            // A BLUETOOTH device gets both flags false; the transport is passed on as it stands,
            // null unless a connection has set it.
            return new ObdDevice(jsonDevice.ObdType)
            {
                IsDemoDevice = (jsonDevice.ConnectMethod == ConnectionType.DEMO),
                IsBluetoothLE = (jsonDevice.ConnectMethod == ConnectionType.BLUETOOTH_LE),
                DeviceCommunications = jsonDevice.DeviceCommunications
            };
        }
    }
}
