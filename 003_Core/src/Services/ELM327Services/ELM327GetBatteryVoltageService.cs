/*
 * Sends ScantoolClient.ELM327_ATRV plus a carriage return with timeout 10000; the empty Command
 * makes ELM327Service accept the whole reply.
 */
namespace VehicleDiagnostics.Services.ELM327Services
{
    public class ELM327GetBatteryVoltageService : ELM327Service
    {
        public ELM327GetBatteryVoltageService() :
            base(new ELM327Command() { Command = string.Empty, Timeout = 10000, CommandJson = ScantoolClient.ELM327_ATRV + "\r" })
        {

        }
    }
}
