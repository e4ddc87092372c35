/*
 * Android's IDeviceConnection, registered with the DependencyService: it lists the phone's bonded
 * Bluetooth devices as OBD devices, opens one RFCOMM socket at a time to a chosen device and hands
 * its streams on, and runs discovery. A broadcast receiver registered in the constructor turns
 * adapter on/off changes into OnBluetoothStatusChanged, and an ACL disconnect of the connected
 * device into DisconnectedBlePeripheralEvent after dropping the socket. _socket is the only link
 * state: CreateConnection ends the previous link first, and EndConnection and the disconnect
 * handler clear it before closing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Bluetooth;
using Android.Content;
using Java.Util;
using JalvoRix.Droid.Util;
using JalvoRix.JSCOM;
using JalvoRix.Model;
using JalvoRix.Shared.Util.GlobalResponses;
using VehicleDiagnostics;
using VehicleDiagnostics.Defines;
using Xamarin.Forms;

[assembly: Dependency(typeof(DeviceConnection_Droid))]
namespace JalvoRix.Droid.Util
{
    /// <summary>
    /// The OBD devices as Android reaches them: the Bluetooth adapters paired with the phone, over an RFCOMM
    /// socket (Serial Port Profile). Demo devices need no connection.
    /// </summary>
    public class DeviceConnection_Droid : IDeviceConnection
    {
        #region Private Variables

        /// <summary>
        /// Serial Port Profile
        /// </summary>
        private static readonly UUID SPP_UUID = UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        /// <summary>
        /// The BelroVio VCI is paired under this name; any other adapter is taken for an ELM327.
        /// </summary>
        private const string BELROVIO_VCI_NAME = "BelroVio";

        /// <summary>
        /// Null on a phone without Bluetooth; each use checks for null first, directly or through
        /// IsBluetoothActive.
        /// </summary>
        private readonly BluetoothAdapter _adapter;
        /// <summary>
        /// The open link, or null when no device is connected.
        /// </summary>
        private BluetoothSocket _socket;

        #endregion Private Variables

        public event Action<bool> OnBluetoothStatusChanged;
        public event EventHandler<string> DisconnectedBlePeripheralEvent;

        public DeviceConnection_Droid()
        {
            _adapter = BluetoothAdapter.DefaultAdapter;

            var filter = new IntentFilter(BluetoothAdapter.ActionStateChanged);
            filter.AddAction(BluetoothDevice.ActionAclDisconnected);
            Android.App.Application.Context.RegisterReceiver(new BluetoothReceiver(this), filter);
        }

        public bool IsBluetoothActive
        {
            // False both with no adapter and with Bluetooth switched off.
            get { return _adapter != null && _adapter.IsEnabled; }
        }

        public Task EnableBluetoothRequest()
        {
            if (_adapter != null && !_adapter.IsEnabled)
            {
                // Returns at once; the switch-on arrives later as a state broadcast and then
                // OnBluetoothStatusChanged(true).
                _adapter.Enable();
            }
            return Task.CompletedTask;
        }

        public Task<List<JsonObdDevice>> GetAvailableDevices()
        {
            var devices = new List<JsonObdDevice>();
            if (IsBluetoothActive)
            {
                // Only bonded devices are listed; devices seen by discovery but not paired do not
                // appear.
                foreach (BluetoothDevice device in _adapter.BondedDevices)
                {
                    // A name containing the VCI name constant gives Enhanced; any other or missing
                    // name gives Obd.
                    var obdType = (device.Name ?? string.Empty).Contains(BELROVIO_VCI_NAME) ? ObdType.Enhanced : ObdType.Obd;
                    devices.Add(new JsonObdDevice(device.Address, device.Name, obdType, ConnectionType.BLUETOOTH));
                }
            }
            return Task.FromResult(devices);
        }

        public async Task<List<JsonObdDevice>> GetAvailableDevicesByObdType(List<ObdType> filter)
        {
            // Filters the full list after it is built; an empty filter gives an empty list.
            return (await GetAvailableDevices()).Where(device => filter.Contains(device.ObdType)).ToList();
        }

        public async Task<List<JsonObdDevice>> GetAvailableDevicesByConnectionType(List<ConnectionType> filter)
        {
            return (await GetAvailableDevices()).Where(device => filter.Contains(device.ConnectMethod)).ToList();
        }

        /// <summary>
        /// Opens the device's link and hands its streams on with the device (DeviceCommunications).
        /// </summary>
        public async Task<int> CreateConnection(JsonObdDevice device)
        {
            // Any earlier socket is closed first, even for a demo device, so two links are never
            // open at once.
            await EndConnection();

            if (device.ConnectMethod == ConnectionType.DEMO)
                return GlobalResponseStatus.SUCCESS;

            if (!IsBluetoothActive)
                return GlobalResponseStatus.RESOURCE_NOT_AVAILABLE;

            // Matched by address against bonded devices only.
            var bluetoothDevice = _adapter.BondedDevices.FirstOrDefault(bonded => bonded.Address == device.Address);
            if (bluetoothDevice == null)
                return GlobalResponseStatus.NOT_PAIRED;

            var socket = bluetoothDevice.CreateRfcommSocketToServiceRecord(SPP_UUID);
            try
            {
                // Discovery is cancelled first, since an ongoing inquiry slows an RFCOMM connect.
                _adapter.CancelDiscovery();
                await socket.ConnectAsync();
            }
            catch (Exception ex)
            {
                Android.Util.Log.Error("DeviceConnection", $"Connecting to {device.Name} failed: {ex.Message}");
                // _socket is already null from EndConnection, so a failed connect leaves no link
                // behind.
                socket.Close();
                return GlobalResponseStatus.BLUETOOTH_EXCEPTION;
            }

            _socket = socket;
            // The device carries the streams to the caller, while _socket keeps the socket for
            // EndConnection and the disconnect check.
            device.DeviceCommunications = new DeviceStream(socket.InputStream, socket.OutputStream);
            return GlobalResponseStatus.SUCCESS;
        }

        public Task EndConnection()
        {
            // The field is cleared before closing, so a later disconnect broadcast finds null and
            // a link ended here is not reported as lost.
            var socket = _socket;
            _socket = null;
            socket?.Close();
            return Task.CompletedTask;
        }

        public Task StartDeviceDiscovery()
        {
            _adapter?.StartDiscovery();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Scans for the given time, e.g. 12000 for twelve seconds, then cancels; with no adapter
        /// it only waits.
        /// </summary>
        public async Task StartDeviceDiscovery(int miliseconds)
        {
            _adapter?.StartDiscovery();
            await Task.Delay(miliseconds);
            _adapter?.CancelDiscovery();
        }

        public Task StopDeviceDiscovery()
        {
            _adapter?.CancelDiscovery();
            return Task.CompletedTask;
        }

        void OnBluetoothStateChanged(State state)
        {
            // TurningOn and TurningOff are ignored, so listeners get one true or false per switch.
            if (state == State.On || state == State.Off)
            {
                OnBluetoothStatusChanged?.Invoke(state == State.On);
            }
        }

        /// <summary>
        /// The link of the connected device dropped (not ended by EndConnection).
        /// </summary>
        void OnLinkDisconnected(BluetoothDevice device)
        {
            var socket = _socket;
            // Disconnects of other devices are ignored; only the device of the open socket counts.
            if (socket != null && device != null && socket.RemoteDevice.Address == device.Address)
            {
                // Cleared before closing, as in EndConnection, so a repeated broadcast for the
                // same device is not reported twice.
                _socket = null;
                socket.Close();
                DisconnectedBlePeripheralEvent?.Invoke(this, $"Lost the Bluetooth link to {device.Name}");
            }
        }

        /// <summary>
        /// Receives the adapter-state and ACL-disconnect broadcasts and passes each to the matching
        /// handler of its owner.
        /// </summary>
        private class BluetoothReceiver : BroadcastReceiver
        {
            private readonly DeviceConnection_Droid _deviceConnection;

            public BluetoothReceiver(DeviceConnection_Droid deviceConnection)
            {
                _deviceConnection = deviceConnection;
            }

            public override void OnReceive(Context context, Intent intent)
            {
                if (intent.Action == BluetoothAdapter.ActionStateChanged)
                {
                    // A missing extra reads as -1, which is neither On nor Off and so is ignored.
                    _deviceConnection.OnBluetoothStateChanged((State)intent.GetIntExtra(BluetoothAdapter.ExtraState, -1));
                }
                else if (intent.Action == BluetoothDevice.ActionAclDisconnected)
                {
                    // Cast with as, so a missing or different extra arrives as null and is
                    // ignored.
                    _deviceConnection.OnLinkDisconnected(intent.GetParcelableExtra(BluetoothDevice.ExtraDevice) as BluetoothDevice);
                }
            }
        }
    }
}
