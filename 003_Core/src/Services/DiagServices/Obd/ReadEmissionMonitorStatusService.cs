using JalvoRix.Shared;
using System.Collections.Generic;
using VehicleDiagnostics.Diag.Obd2;

namespace VehicleDiagnostics.Services.DiagServices.Obd
{
    public class ReadEmissionMonitorStatusService : BaseObdParameterService<ObdMonitorsStatus>
    {
        public ReadEmissionMonitorStatusService(byte mode, byte pid, ILogger logger) : base(mode, pid, null, logger, 3000)
        {
            ConvertedResponse = new ObdMonitorsStatus();
        }

        protected override void ConvertResponse()
        {
            if (VcommResponses.Count == 0 || VcommResponses[0].DataBytes.Length < 6)
            {
                Logger?.Log("No Emission response to parse", LogType.Error);
                Result = 1795;
                return;
            }

            //Set the engine type
            if ((VcommResponses[0].DataBytes[3] & 8) == 8)
            {
                Logger?.Log("Compression Engine", LogType.VCI);
                ConvertedResponse.EngineType = EngineType.Compression;
            }
            else
            {
                Logger?.Log("Spark Engine", LogType.VCI);
                ConvertedResponse.EngineType = EngineType.Spark;
            }

            var A = VcommResponse.AggregateByteFromAllResponses(VcommResponses, 2);

            //Set the DTC count
            ConvertedResponse.DtcCount = (byte)(A & 0x7F);
            Logger?.Log("DTC Count " + ConvertedResponse.DtcCount, LogType.VCI);

            //Shared tests
            ConvertedResponse.Malfunction = (A & 0x80) == 0x80;
            Logger?.Log("MIL Status " + ConvertedResponse.Malfunction);

            var B = VcommResponse.AggregateByteFromAllResponses(VcommResponses, 3);

            SetSupportedMonitorStatus(ConvertedResponse.ContinuousMonitors, B, B, 0x01, 0x10, "Misfire Monitoring");
            SetSupportedMonitorStatus(ConvertedResponse.ContinuousMonitors, B, B, 0x02, 0x20, "Fuel System Monitoring");
            SetSupportedMonitorStatus(ConvertedResponse.ContinuousMonitors, B, B, 0x04, 0x40, "Comprehensive Component Monitoring");

                //Non contiuous tests
                if (ConvertedResponse.EngineType == EngineType.Spark)
                {
                    var C = VcommResponse.AggregateByteFromAllResponses(VcommResponses, 4);
                    var D = VcommResponse.AggregateByteFromAllResponses(VcommResponses, 5);
                    //Spark Engine
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, 0x01, 0x01, "Catalyst Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, 0x02, 0x02, "Heated Catalyst Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, 0x04, 0x04, "Evaporative System Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, 0x08, 0x08, "Secondary Air System Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, 0x20, 0x20, "Oxygen Sensor Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, 0x40, 0x40, "Oxygen Sensor Heater Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, 0x80, 0x80, "EGR System Monitoring");
                }
                else if (ConvertedResponse.EngineType == EngineType.Compression)
                {
                    var C = VcommResponse.AggregateByteFromAllResponses(VcommResponses, 4);
                    var D = VcommResponse.AggregateByteFromAllResponses(VcommResponses, 5);
                    //Compression Engine
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, 0x01, 0x01, "NMHC Catalyst Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, 0x02, 0x02, "NOx Absorber Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, 0x08, 0x08, "Boost Pressure System Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, 0x20, 0x20, "Exhaust Gas Sensor Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, 0x40, 0x40, "PM Filter Monitoring");
                    SetSupportedMonitorStatus(ConvertedResponse.NonContinuousMonitors, C, D, 0x80, 0x80, "EGR System Monitoring");
                }

                Logger?.Log("Parsed Emission Monitors", LogType.VCI);
        }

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

        protected void SetDisabledMonitorStatus(List<EmissionMonitor> monitorsList, List<EmissionMonitor> supportList, byte enabledByte, byte statusByte, byte enabledFlag, byte statusFlag, string monitorName)
        {
            var monitor = monitorsList.Find(delegate (EmissionMonitor m) { return m.Name == monitorName; });
            var supported = supportList.Find(delegate (EmissionMonitor m) { return m.Name == monitorName; });

            string statusStr;

            if (supported != null && supported.Status != "Not Supported")
            {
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
