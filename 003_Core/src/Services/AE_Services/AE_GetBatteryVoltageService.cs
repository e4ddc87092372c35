/*
 * Requests battery voltage and passes the caller's service type, cycle count and cycle time to the
 * base instead of the usual fixed one cycle.
 */
using JalvoRix.Shared;
using Newtonsoft.Json;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    public class AE_GetBatteryVoltageService : AE_BaseService<RetrieveBatteryVoltageResponse>
    {
        public AE_GetBatteryVoltageService(ScantoolClient _interface, ILogger logger = null, ServiceType serviceType = ServiceType.SEND_RECEIVE, 
            int numCycles = 1, int cycleTime = 0) : base(new RetrieveBatteryVoltageCommand(), _interface, logger, serviceType, numCycles, cycleTime)
        {
        }
    }
}
