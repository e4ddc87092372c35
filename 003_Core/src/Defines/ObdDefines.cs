using System;

using VehicleDiagnostics.BelroVio;
using VehicleDiagnostics.DemoDevice;

namespace VehicleDiagnostics.Defines
{
    /// <summary>
    /// Selects the vehicle interface device and how the vehicle session is started.
    /// DeviceCommunications is never set by either constructor, so it stays null until a caller
    /// assigns it.
    /// </summary>
    public class ObdDevice
    {
        /// <summary>
        /// Vehicle interface communications object. This
        /// will reference the hardware device being used for communications
        /// with the vehicle.
        /// </summary>
        public IDeviceCommunications DeviceCommunications { get; set; }

        /// <summary>
        /// Type of OBD vehicle interface device - AE or J2534
        /// </summary>
        public ObdType ObdType { get; set; }

        /// <summary>
        /// Preferred method of communicating with the vehcle
        /// </summary>
        public string VehicleInterfaceType;

        /// <summary>
        /// Desired interface initialization communications.
        /// </summary>
        public string InitializationType;

        /// <summary>
        /// Flag used to indicate the current device is a software 
        /// demo device
        /// </summary>
        public bool IsDemoDevice;

        /// <summary>
        /// Flag used to indicate if the device currently being used 
        /// is a Bluetooth Low Energy device
        /// </summary>
        public bool IsBluetoothLE;

        /// <summary>
        /// Default constructor
        /// </summary>
        public ObdDevice()
        {

        }

        /// <summary>
        /// Initializes a new VehicleInterface object
        /// </summary>
        /// <param name="type">Type of vehicle interface - AE or J2534</param>
        /// <param name="vehicleInterfaceType">Preferred method of communicating with the vehicle, defaults to Auto Detect</param>
        /// <param name="initializationType">Desired initialization type, defaults to OBDII Compliant</param>
        public ObdDevice(ObdType type, string vehicleInterfaceType = "Auto Detect", string initializationType = "OBD-II Compliant")
        {
            // The string defaults apply only through this constructor. The parameterless
            // constructor leaves both strings null and ObdType at its default value.
            this.ObdType = type;
            this.VehicleInterfaceType = vehicleInterfaceType;
            this.InitializationType = initializationType;
        }

    }
}
