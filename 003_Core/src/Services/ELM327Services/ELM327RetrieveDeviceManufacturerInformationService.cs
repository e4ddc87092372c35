/*
 * Sends ScantoolClient.ELM327_STMFR plus a carriage return with timeout 10000, and accepts the
 * full reply because the expected Command is empty.
 */
namespace VehicleDiagnostics.Services.ELM327Services
{
    public class ELM327RetrieveDeviceManufacturerInformationService : ELM327Service
    {
        public ELM327RetrieveDeviceManufacturerInformationService()
            : base(new ELM327Command() { Command = string.Empty, Timeout = 10000, CommandJson = ScantoolClient.ELM327_STMFR + "\r" })
        {

        }
    }
}
