/*
 * Decodes an OBD monitor status reply into engine type, DTC count, MIL state and two lists of
 * emission monitors with text statuses. ConvertResponse takes the engine type from the first
 * response. It reads the DTC status, continuous-test and non-continuous bytes as combined across
 * all responses. It passes each monitor's bytes and flags to SetSupportedMonitorStatus, which adds
 * or updates an entry by name. The engine type decides which set of non-continuous monitors is
 * written. The lists live on the ObdMonitorsStatus made in the constructor.
 */
using JalvoRix.Shared;
using System.Collections.Generic;
using VehicleDiagnostics.Defines;
using VehicleDiagnostics.Diag.Obd2;

namespace VehicleDiagnostics.Services.DiagServices.Obd
{
    public class ReadEmissionMonitorStatusService : BaseObdParameterService<ObdMonitorsStatus>
    {
        public ReadEmissionMonitorStatusService(byte mode, byte pid, ILogger logger) : base(mode, pid, null, logger, 3000)
        {
            // Created once here, so its monitor lists outlive each conversion. That is why the
            // status setters look up entries by name before adding.
            ConvertedResponse = new ObdMonitorsStatus();
        }

        protected override void ConvertResponse()
        {
            // Only the first response is length-checked. With none, or fewer than 6 data bytes,
            // parsing stops with NO_RESP_FROM_VEHICLE and ConvertedResponse keeps whatever it held
            // before.
            if (VcommResponses.Count == 0 || VcommResponses[0].DataBytes.Length < 6)
            {
                Logger?.Log("No Emission response to parse", LogType.Error);
                Result = ResponseCodes.NO_RESP_FROM_VEHICLE;
                return;
            }

            //Set the engine type
            if ((VcommResponses[0].DataBytes[EmissionMonitor.VEHICLE_TYPE_BYTE] & EmissionMonitor.VEHICLE_TYPE_FLAG) == EmissionMonitor.VEHICLE_TYPE_FLAG)
            {
                Logger?.Log("Compression Engine", LogType.VCI);
                ConvertedResponse.EngineType = EngineType.Compression;
            }
            else
            {
                Logger?.Log("Spark Engine", LogType.VCI);
                ConvertedResponse.EngineType = EngineType.Spark;
            }

            // The DTC status byte is combined across all responses by the helper, not taken from
            // the first one.
            var A = VcommResponse.AggregateByteFromAllResponses(VcommResponses, EmissionMonitor.DTC_STATUS_BYTE);

            //Set the DTC count
            ConvertedResponse.DtcCount = (byte)(A & 0x7F);
            Logger?.Log("DTC Count " + ConvertedResponse.DtcCount, LogType.VCI);

            //Shared tests
            ConvertedResponse.Malfunction = (A & EmissionMonitor.MIL_STATUS_FLAG) == EmissionMonitor.MIL_STATUS_FLAG;
            Logger?.Log("MIL Status " + ConvertedResponse.Malfunction);

            var B = VcommResponse.AggregateByteFromAllResponses(VcommResponses, EmissionMonitor.CONTINUOUS_TESTS_BYTE);

            // B is passed as both the support byte and the status byte. Continuous tests keep both
            // kinds of flag in one byte, told apart by separate flag constants.
            SetSupportedMonitorStatus(ConvertedResponse.ContinuousMonitors, B, B, EmissionMonitor.MISFIRE_FLAG, EmissionMonitor.MISFIRE_STATUS_FLAG, "Misfire Monitoring");
            SetSupportedMonitorStatus(ConvertedResponse.ContinuousMonitors, B, B, EmissionMonitor.FUEL_SYSTEM_FLAG, EmissionMonitor.FUEL_SYSTEM_STATUS_FLAG, "Fuel System Monitoring");
            SetSupportedMonitorStatus(ConvertedResponse.ContinuousMonitors, B, B, EmissionMonitor.COMPONENTS_FLAG, EmissionMonitor.COMPONENTS_STATUS_FLAG, "Comprehensive Component Monitoring");

                //Non contiuous tests
                if (ConvertedResponse.EngineType == EngineType.Spark)
                {
                    // C holds support flags and D holds status flags. Each monitor below tests
                    // both bytes with the same flag constant.
                    var C = VcommResponse.AggregateByteFromAllResponses(VcommResponses, EmissionMonitor.NON_CONTINUOUS_TESTS_SUPPORTED_BYTE);
                    var D = VcommResponse.AggregateByteFromAllResponses(VcommResponses, EmissionMonitor.NON_CONTINUOUS_TESTS_STATUS_BYTE);
                    //Spark Engine
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, EmissionMonitor.CATALYST_FLAG, EmissionMonitor.CATALYST_FLAG, "Catalyst Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, EmissionMonitor.HEATED_CATALYST_FLAG, EmissionMonitor.HEATED_CATALYST_FLAG, "Heated Catalyst Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, EmissionMonitor.EVAP_SYSTEM_FLAG, EmissionMonitor.EVAP_SYSTEM_FLAG, "Evaporative System Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, EmissionMonitor.SECONDARY_AIR_FLAG, EmissionMonitor.SECONDARY_AIR_FLAG, "Secondary Air System Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, EmissionMonitor.O2_SENSOR_FLAG, EmissionMonitor.O2_SENSOR_FLAG, "Oxygen Sensor Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, EmissionMonitor.O2_SENSOR_HEATER_FLAG, EmissionMonitor.O2_SENSOR_HEATER_FLAG, "Oxygen Sensor Heater Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, EmissionMonitor.EGR_SPARK_FLAG, EmissionMonitor.EGR_SPARK_FLAG, "EGR System Monitoring");
                }
                else if (ConvertedResponse.EngineType == EngineType.Compression)
                {
                    var C = VcommResponse.AggregateByteFromAllResponses(VcommResponses, EmissionMonitor.NON_CONTINUOUS_TESTS_SUPPORTED_BYTE);
                    var D = VcommResponse.AggregateByteFromAllResponses(VcommResponses, EmissionMonitor.NON_CONTINUOUS_TESTS_STATUS_BYTE);
                    //Compression Engine
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, EmissionMonitor.NMHC_CATALYST_FLAG, EmissionMonitor.NMHC_CATALYST_FLAG, "NMHC Catalyst Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, EmissionMonitor.NOX_ABSORBER_FLAG, EmissionMonitor.NOX_ABSORBER_FLAG, "NOx Absorber Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, EmissionMonitor.BOOST_PRESSURE_FLAG, EmissionMonitor.BOOST_PRESSURE_FLAG, "Boost Pressure System Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, EmissionMonitor.EXHAUST_GAS_SENSOR_FLAG, EmissionMonitor.EXHAUST_GAS_SENSOR_FLAG, "Exhaust Gas Sensor Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, EmissionMonitor.PM_FILTER_FLAG, EmissionMonitor.PM_FILTER_FLAG, "PM Filter Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, EmissionMonitor.EGR_COMPRESSION_FLAG, EmissionMonitor.EGR_COMPRESSION_FLAG, "EGR System Monitoring");
                }

                Logger?.Log("Parsed Emission Monitors", LogType.VCI);
        }

        /// <summary>
        /// Works out one monitor's status and upserts it by name. The monitor counts as supported
        /// only if every bit of supportedFlag is set in supportedByte. If so, a clear status bit
        /// means "Complete" and any set bit means "Not Completed". Otherwise the status is "Not
        /// Supported". Example: supportedByte 0x05 with flag 0x04 is supported, and then statusByte
        /// 0x04 gives "Not Completed" while 0x00 gives "Complete".
        /// </summary>
        protected void SetSupportedMonitorStatus(List<EmissionMonitor> monitorsList, byte supportedByte, byte statusByte, byte supportedFlag, byte statusFlag, string monitorName)
        {
            var monitor = monitorsList.Find(delegate (EmissionMonitor m) { return m.Name == monitorName; });

            string statusStr;

            if ((supportedByte & supportedFlag) == supportedFlag)
            {
                if ((statusByte & statusFlag) == 0)
                    statusStr = "Complete";
                else
                    statusStr = "Not Completed";
            }
            else
                statusStr = "Not Supported";

            // An entry with the same name is updated in place, so repeated conversions into the
            // same lists do not add duplicates.
            if(monitor == null)
            {
                monitorsList.Add(new EmissionMonitor(monitorName, statusFlag, statusStr));
            }
            else
            {
                monitor.StatusBit = statusFlag;
                monitor.Status = statusStr;
            }
        }

        /// <summary>
        /// Like SetSupportedMonitorStatus, but support comes from the matching entry in supportList
        /// instead of a byte. The order is: missing or "Not Supported" there gives "Not Supported";
        /// a clear enabledFlag gives "Disabled"; a clear status bit gives "Complete"; otherwise
        /// "Not Completed". The result is upserted by name the same way.
        /// </summary>
        protected void SetDisabledMonitorStatus(List<EmissionMonitor> monitorsList, List<EmissionMonitor> supportList, byte enabledByte, byte statusByte, byte enabledFlag, byte statusFlag, string monitorName)
        {
            var monitor = monitorsList.Find(delegate (EmissionMonitor m) { return m.Name == monitorName; });
            var supported = supportList.Find(delegate (EmissionMonitor m) { return m.Name == monitorName; });

            string statusStr;

            if (supported != null && supported.Status != "Not Supported")
            {
                // Checked before the status byte, so a supported but disabled monitor reports
                // "Disabled" whatever its status bit holds.
                if ((enabledByte & enabledFlag) == 0)
                {
                    statusStr = "Disabled";
                }
                else if ((statusByte & statusFlag) == 0)
                    statusStr = "Complete";
                else
                    statusStr = "Not Completed";
            }
            else
                statusStr = "Not Supported";

            if (monitor == null)
            {
                monitorsList.Add(new EmissionMonitor(monitorName, statusFlag, statusStr));
            }
            else
            {
                monitor.StatusBit = statusFlag;
                monitor.Status = statusStr;
            }
        }
    }
}
