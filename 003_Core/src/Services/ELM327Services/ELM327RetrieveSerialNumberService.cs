/*
 * Sends ScantoolClient.ELM327_STSN plus a carriage return with timeout 4000, and accepts the full
 * reply because the expected Command is empty.
 */
using VehicleDiagnostics;

namespace VehicleDiagnostics.Services.ELM327Services
{
    public class ELM327RetrieveSerialNumberService : ELM327Service
    {
        public ELM327RetrieveSerialNumberService()
            : base(new ELM327Command() { Command = string.Empty, Timeout = 4000, CommandJson = ScantoolClient.ELM327_STSN + "\r" })
        {

        }
    }
}
