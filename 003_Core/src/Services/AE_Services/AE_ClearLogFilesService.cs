/*
 * Sends the clear-logs command and counts the reply as success when its system_command field reads
 * "clear_logs", whatever the reply's own result field says.
 */
using JalvoRix.Shared;
using Newtonsoft.Json;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    public class AE_ClearLogFilesService : AE_BaseService<AE_EmbeddedSystemCmdResponse>
    {
        public AE_ClearLogFilesService(ScantoolClient _interface, ILogger logger = null) 
            : base(new ClearLogFilesCommand(), _interface, logger, VehicleDiagnostics.ServiceType.SEND_RECEIVE)
        {
        }

        protected override void ConvertResponse()
        {
            ConvertedResponse = JsonConvert.DeserializeObject<AE_EmbeddedSystemCmdResponse>(Response);
            // The reply's result is overwritten with "true". Result comes only from
            // system_command: "clear_logs" gives 0 and anything else gives -1.
            ConvertedResponse.result = "true";
            Result = ConvertedResponse.system_command.Equals("clear_logs") ? 0 : -1;
        }
    }
}
