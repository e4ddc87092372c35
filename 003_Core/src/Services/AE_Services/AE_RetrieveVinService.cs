/*
 * Retrieves the VIN with base validation and conversion, expecting the reply to carry
 * RetrieveVinCommand's name.
 */
using JalvoRix.Shared;
using Newtonsoft.Json;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    public class AE_RetrieveVinService : AE_BaseService<RetrieveVinResponse>
    {
        public AE_RetrieveVinService(ScantoolClient _interface, ILogger logger) : base(new RetrieveVinCommand(), _interface, logger, VehicleDiagnostics.ServiceType.SEND_RECEIVE)
        {
        }
    }
}
