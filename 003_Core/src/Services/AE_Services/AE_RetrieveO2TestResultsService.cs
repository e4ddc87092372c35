using Newtonsoft.Json;
using JalvoRix.Shared;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    //O2 Test Results Diagnostic Service
    public class AE_RetrieveO2TestResultsService : AE_BaseService<O2TestResultsResponse>
    {
        /// <summary>
        /// The command is supplied by the caller, and response conversion is left to the base
        /// class.
        /// </summary>
        public AE_RetrieveO2TestResultsService(AE_Command command, ScantoolClient _interface, ILogger logger = null)
            : base(command, _interface, logger) //send and receive service
        {
        }
    }
}
