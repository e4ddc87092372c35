using System;
using Newtonsoft.Json;
using JalvoRix.Shared;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    //MIL Information Diagnostic Service
    public class AE_RetrieveMilInfoService : AE_BaseService<RetrieveMilInfoResponse>
    {

        /// <summary>
        /// Sends the "retrieve_mil_info" command. The response is parsed in ConvertResponse below.
        /// </summary>
        public AE_RetrieveMilInfoService(ScantoolClient _interface, ILogger logger = null)
            : base(new AE_Command("retrieve_mil_info", 16000), _interface, logger) //send and receive service
        {
        }

        /// <summary>
        /// Convert Json reponse to serviceResponse object
        /// </summary>
        protected override void ConvertResponse()
        {
            // If the text deserializes to null, the next line throws. Otherwise result is forced
            // to "true", replacing any value from the JSON.
            ConvertedResponse = JsonConvert.DeserializeObject<RetrieveMilInfoResponse>(Response);
            ConvertedResponse.result = "true";
        }
    }
}
