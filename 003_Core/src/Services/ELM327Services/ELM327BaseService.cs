/*
 * Base for ELM327 services that fixes SEND_RECEIVE mode and passes no ScantoolClient or logger.
 */
namespace VehicleDiagnostics.Services.ELM327Services
{
    public abstract class ELM327BaseService<T> : BaseService<T> where T : class
    {

        public ELM327BaseService(ICommand command):base(command, null,ServiceType.SEND_RECEIVE, null)
        {
           
        }
    }
}
