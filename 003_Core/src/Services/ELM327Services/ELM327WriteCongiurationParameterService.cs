/*
 * Passes a caller-built ELM327Command unchanged through ELM327Service's checking and conversion.
 */
namespace VehicleDiagnostics.Services.ELM327Services
{
    public class ELM327WriteCongiurationParameterService : ELM327Service
    {
        public ELM327WriteCongiurationParameterService(ELM327Command command) : base(command)
        {
        }
    }
}
