/*
 * Replaces ProcessResponse so the raw reply string becomes ConvertedResponse with no validation,
 * leaving Result as the receive set it.
 */
using VehicleDiagnostics.Diag.Obd2;

namespace VehicleDiagnostics.Services.DiagServices
{
    public class DiagService : BaseDiagService<string>
    {
        public DiagService(ObdCommand command) : base(command, ServiceType.SEND_RECEIVE)
        {

        }

        public override void ProcessResponse()
        {
            ConvertedResponse = Response;
        }
    }
}
