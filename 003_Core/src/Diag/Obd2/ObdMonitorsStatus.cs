/*
 * Holds a summary of emission monitor state: the malfunction flag, engine type, DTC count, and
 * monitors split into continuous and non-continuous lists.
 */
using System.Collections.Generic;

namespace VehicleDiagnostics.Diag.Obd2
{
    public class ObdMonitorsStatus
    {
        public bool Malfunction { get; set;}

        public EngineType EngineType { get; set; }
        public int DtcCount { get; set; }
        public List<EmissionMonitor> ContinuousMonitors { get; set; }
        public List<EmissionMonitor> NonContinuousMonitors { get; set; }

        /// <summary>
        /// Both lists start empty rather than null, and EngineType starts as Unknown. DtcCount is
        /// left at 0.
        /// </summary>
        public ObdMonitorsStatus()
        {
            EngineType = EngineType.Unknown;
            ContinuousMonitors = new List<EmissionMonitor>();
            NonContinuousMonitors = new List<EmissionMonitor>();
            Malfunction = false;
        }
    }
}
