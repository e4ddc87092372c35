using Newtonsoft.Json;
using JalvoRix.Shared;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    //Onboard tests Information and Results Service
    public class AE_OnboardTestInformationService : AE_BaseService<OnboardTestInformationResponse>
    {
        /// <summary>
        /// Sends RetrieveTestInfoCommand and relies on the base class to convert the response.
        /// </summary>
        public AE_OnboardTestInformationService(ScantoolClient _interface, ILogger logger = null)
            : base(new RetrieveTestInfoCommand(), _interface, logger) //send and receive service
        {
        }
    }
}
