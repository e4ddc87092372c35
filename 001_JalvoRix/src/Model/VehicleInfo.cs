/*
 * Holds the current vehicle and its diagnostic system data as process-wide static state, and looks
 * up sensor definitions by parameter id.
 */
using VehicleDiagnostics;

namespace JalvoRix.Model
{
    public static class VehicleInfo
    {
        static VehicleInfo()
        {
            InitVehicleInfo();
        }

        /// <summary>
        /// Resets all properties to empty values and a new SystemDiagnosticInfo; the static
        /// constructor calls it so nothing starts null.
        /// </summary>
        public static void InitVehicleInfo()
        {
            VIN = string.Empty;
            SystemName = string.Empty;
            VehicleDescription = string.Empty;
            SystemInformation = new SystemDiagnosticInfo();
        }

        public static string VIN { get; set; }
        public static string SystemName { get; set; }
        public static string VehicleDescription { get; set; }
        public static SystemDiagnosticInfo SystemInformation { get; set; }

        /// <summary>
        /// Returns null for an unsupported id, otherwise the first sensor with that id.
        /// </summary>
        public static JsonSensorDefinition GetParameterDefinition(ushort paramId)
        {
            JsonSensorDefinition retValue = null;
            if(IsParameterSupported(paramId))
            {
                retValue = SystemInformation.sensors.Find(x => x.paramId == paramId);
            }
            return retValue;
        }

        /// <summary>
        /// False when SystemInformation is null or when no sensor has the id.
        /// </summary>
        public static bool IsParameterSupported(ushort paramId)
        {
            bool retValue = false;
            if( SystemInformation != null && SystemInformation.sensors.Exists(x=>x.paramId == paramId))
            {
                retValue = true;
            }
            return retValue;
        }
    }
}
