using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JalvoRix.Shared;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics.Services.AE_Services
{
    //Retrieve Name Value Dictionary Service
    public class AE_RetrieveNameValueDictionaryService : AE_BaseService<AE_StringDictionaryResultResponse>
    {
        public AE_RetrieveNameValueDictionaryService(AE_Command command, ScantoolClient _interface, ILogger logger = null)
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
            ConvertedResponse = JsonConvert.DeserializeObject<AE_StringDictionaryResultResponse>(Response);
            ConvertedResponse.result = "true";
        }
    }
}
