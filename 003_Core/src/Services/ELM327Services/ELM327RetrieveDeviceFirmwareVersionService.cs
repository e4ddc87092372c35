/*
 * Sends ScantoolClient.ELM327_STI plus a carriage return with timeout 10000, and accepts the full
 * reply because the expected Command is empty.
 */
namespace VehicleDiagnostics.Services.ELM327Services
{
    public class ELM327RetrieveDeviceFirmwareVersionService : ELM327Service
    {
        public ELM327RetrieveDeviceFirmwareVersionService()
            : base(new ELM327Command() { Command = string.Empty, Timeout = 10000, CommandJson = ScantoolClient.ELM327_STI + "\r" })
        {

        }
    }
}
