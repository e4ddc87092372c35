/*
 * Sends a VIN to store and expects a reply named "retrieve_vin" rather than the sent command,
 * parsed as a VIN retrieval reply.
 */
using JalvoRix.Shared;
using Newtonsoft.Json;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    public class AE_SetVinService : AE_BaseService<RetrieveVinResponse>
    {
        public AE_SetVinService(string vin, ScantoolClient _interface, ILogger logger = null) : base(new SetVinCommand(vin), _interface, logger, VehicleDiagnostics.ServiceType.SEND_RECEIVE)
        {
            // Overrides the sent command's name, so validation passes only on a "retrieve_vin"
            // reply.
            _expectedResponseString = "retrieve_vin";
        }
    }
}
