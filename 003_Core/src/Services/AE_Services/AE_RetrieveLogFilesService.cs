/*
 * Requests log files with a plain AE_Command built from "retrieve_logfile" and 500000, and expects
 * the reply to carry that same command name.
 */
using JalvoRix.Shared;
using Newtonsoft.Json;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    public class AE_RetrieveLogFilesService : AE_BaseService<RetrieveLogFileResponse>
    {
        public AE_RetrieveLogFilesService(ScantoolClient _interface, ILogger logger = null) : base(new AE_Command("retrieve_logfile", 500000), _interface, logger, VehicleDiagnostics.ServiceType.SEND_RECEIVE)
        {
            _expectedResponseString = "retrieve_logfile";
        }
    }
}
