using System;
using Newtonsoft.Json;
using JalvoRix.Shared;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    //Retrieve Name Value Array Service
    public class AE_RetrieveNameValueArrayService : AE_BaseService<AE_NameValueResultResponse>
    {
        public AE_RetrieveNameValueArrayService(AE_Command command, ScantoolClient _interface, ILogger logger = null)
            : base(command, _interface, logger) //send and receive service
        {
        }

        /// <summary>
        /// Convert Json reponse to serviceResponse object
        /// </summary>
        protected override void ConvertResponse()
        {
            // result is set to "true" after parsing, replacing whatever the JSON held. A null
            // parse result makes that assignment throw.
            ConvertedResponse = JsonConvert.DeserializeObject<AE_NameValueResultResponse>(Response);
            ConvertedResponse.result = "true";
        }
    }
}
