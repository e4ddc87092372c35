/*
 * Gathers one system's OBD data: bus protocol, addressing, supported PID, monitor-test and
 * info-type lists, freeze frame, and monitor status. ClearDiagnosticData resets the freeze frame
 * and monitor status while keeping the protocol, addressing and supported-ID lists.
 */
using System.Collections.Generic;

namespace VehicleDiagnostics.Diag.Obd2
{
    public class ObdSystemDiagnosticInfo
    {
        public BusProtocol BusProtocol { get; set; }
        public bool IsCAN
        {
            get
            {
                // Returns false while no protocol is assigned, which is the state the constructor
                // leaves.
                if (BusProtocol == null) { return false; }
                else { return BusProtocol.IsCAN; }
            }
        }
        public DiagnosticAddressing DiagAddressing { get; set; }
        public SystemDiagnosticInfo SystemDiagInfo { get; set; }

        public List<ushort> SupportedPidNumbers { get; set; }
        public JsonFreezeFrameRecord FreezeFrameData { get; set; }
        public string FreezeFrameDtc { get; set; }

        public List<ushort> SupportedMonitorTestIds { get; set; }
        public List<ushort> SupportedInfoTypes { get; set; }

        /// <summary>
        /// The constructor does not set this property, so it stays null until it is assigned or
        /// ClearDiagnosticData runs.
        /// </summary>
        public ObdMonitorsStatus MonitorsStatusSinceCodesCleared { get; set; }

        public ObdSystemDiagnosticInfo()
        {
            SystemDiagInfo = new SystemDiagnosticInfo();
            SupportedPidNumbers = new List<ushort>();
            SupportedMonitorTestIds = new List<ushort>();
            SupportedInfoTypes = new List<ushort>();
            FreezeFrameData = new JsonFreezeFrameRecord();
            FreezeFrameDtc = string.Empty;
            BusProtocol = null;
            DiagAddressing = DiagnosticAddressing.Functional;
        }

        public void ClearDiagnosticData()
        {
            FreezeFrameDtc = string.Empty;
            FreezeFrameData = new JsonFreezeFrameRecord();
            // Replaces the value with a fresh instance, so after this call it is non-null even if
            // it was null before.
            MonitorsStatusSinceCodesCleared = new ObdMonitorsStatus();
        }
    }
}
