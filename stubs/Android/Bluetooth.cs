// Stands in for Android.Bluetooth: the phone's Bluetooth adapter (on), the devices paired with it and RFCOMM sockets
// to them. A paired device is a simulated adapter (stubs/Devices): a socket to the Serial Port Profile connects to
// its link, and the socket's streams are the link's streams. The adapter broadcasts ACTION_STATE_CHANGED when it is
// switched on and ACTION_ACL_DISCONNECTED when a device's link ends (closed or lost). Seams for the host:
// BluetoothAdapter.Pair (the user pairs a device) and BluetoothAdapter.Unplug (a device goes away: its link drops).
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Android.Content;
using Android.OS;
using Devices;

namespace Android.Bluetooth
{
    public enum State
    {
        Off = 10,
        On = 12
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        public const string ActionStateChanged = "android.bluetooth.adapter.action.STATE_CHANGED";
        public const string ExtraState = "android.bluetooth.adapter.extra.STATE";

        private readonly List<BluetoothDevice> bondedDevices = new List<BluetoothDevice>();

        private BluetoothAdapter()
        {
        }

        public static BluetoothAdapter DefaultAdapter { get; } = new BluetoothAdapter();

        public State State { get; private set; } = State.On;

        public bool IsEnabled
        {
            get { return State == State.On; }
        }

        // Android lists no paired device while Bluetooth is off.
        public ICollection<BluetoothDevice> BondedDevices
        {
            get { lock (bondedDevices) { return IsEnabled ? bondedDevices.ToList() : new List<BluetoothDevice>(); } }
        }

        public bool Enable()
        {
            if (!IsEnabled)
            {
                State = State.On;
                Android.App.Application.Context.SendBroadcast(new Intent(ActionStateChanged).PutExtra(ExtraState, (int)State.On));
            }
            return true;
        }

        // Discovery finds the adapters that are not paired yet: there are none around this machine.
        public bool StartDiscovery()
        {
            return IsEnabled;
        }

        public bool CancelDiscovery()
        {
            return IsEnabled;
        }

        public BluetoothDevice Pair(SimulatedDevice device)
        {
            var paired = new BluetoothDevice(device);
            lock (bondedDevices)
            {
                bondedDevices.Add(paired);
            }
            return paired;
        }

        public bool Unplug(string address)
        {
            BluetoothDevice device;
            lock (bondedDevices)
            {
                device = bondedDevices.FirstOrDefault(d => d.Address == address);
            }
            if (device == null)
            {
                return false;
            }
            bool wasConnected = device.Simulated.IsConnected;
            device.Simulated.Unplug();
            if (wasConnected)
            {
                device.LinkEnded();
            }
            return true;
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object, IParcelable
    {
        public const string ActionAclDisconnected = "android.bluetooth.device.action.ACL_DISCONNECTED";
        public const string ExtraDevice = "android.bluetooth.device.extra.DEVICE";

        internal BluetoothDevice(SimulatedDevice simulated)
        {
            Simulated = simulated;
        }

        internal SimulatedDevice Simulated { get; }

        public string Name
        {
            get { return Simulated.Name; }
        }

        public string Address
        {
            get { return Simulated.Address; }
        }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid)
        {
            return new BluetoothSocket(this, uuid);
        }

        internal void LinkEnded()
        {
            Android.App.Application.Context.SendBroadcast(new Intent(ActionAclDisconnected).PutExtra(ExtraDevice, this));
        }
    }

    public sealed class BluetoothSocket : Java.Lang.Object
    {
        // The Serial Port Profile, the one service the adapters offer.
        private static readonly Java.Util.UUID SerialPortProfile = Java.Util.UUID.FromString("00001101-0000-1000-8000-00805F9B34FB");

        private readonly Java.Util.UUID uuid;
        private bool connected;

        internal BluetoothSocket(BluetoothDevice device, Java.Util.UUID uuid)
        {
            RemoteDevice = device;
            this.uuid = uuid;
        }

        public BluetoothDevice RemoteDevice { get; }

        public Stream InputStream { get; private set; }

        public Stream OutputStream { get; private set; }

        public void Connect()
        {
            if (!BluetoothAdapter.DefaultAdapter.IsEnabled)
            {
                throw new IOException("read failed, socket might closed or timeout, read ret: -1");
            }
            if (!uuid.Equals(SerialPortProfile))
            {
                throw new IOException("Service discovery failed");
            }
            if (RemoteDevice.Simulated.IsConnected)
            {
                throw new IOException("Device or resource busy");
            }
            (Stream input, Stream output) = RemoteDevice.Simulated.Open();
            InputStream = input;
            OutputStream = output;
            connected = true;
        }

        public Task ConnectAsync()
        {
            return Task.Run(Connect);
        }

        public void Close()
        {
            if (connected)
            {
                connected = false;
                bool linkUp = RemoteDevice.Simulated.IsConnected;
                RemoteDevice.Simulated.Close();
                if (linkUp)
                {
                    RemoteDevice.LinkEnded();
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Close();
            }
        }
    }
}
