/*
 * Picks the connection type for an OBD device. The demo flag gives a DemoVehicleConnection for
 * either type; otherwise Obd maps to VehicleConnection and Enhanced maps to AE_VehicleConnection.
 */
using VehicleDiagnostics.Defines;
using VehicleDiagnostics.DemoDevice;
using JalvoRix.Shared;

namespace VehicleDiagnostics
{
    static public class VehicleInterfaceFactory
    {
        static public IVehicleConnection GetInterface(ObdDevice obdDevice, ILogger logger)
        {
            IVehicleConnection vehicleConnection;
            switch (obdDevice.ObdType)
            {
                case ObdType.Obd:
                    vehicleConnection = (obdDevice.IsDemoDevice)? new DemoVehicleConnection(obdDevice, logger) : new VehicleConnection(obdDevice, logger);
                    break;
                case ObdType.Enhanced:
                    vehicleConnection = (obdDevice.IsDemoDevice) ? new DemoVehicleConnection (obdDevice, logger) : new AE_VehicleConnection(obdDevice, logger);
                    break;
                default:
                    // Any other ObdType gives null, so callers must check the result before using
                    // it.
                    vehicleConnection = null;
                    break;
            }
            return vehicleConnection;
        }
    }
}
