/*
 * Converts a module information JSON reply into a ModuleInformationResponse. The module name and a
 * name/value list are filled from the raw "result" object, on top of the typed deserialization.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JalvoRix.Shared;
using VehicleDiagnostics.BelroVio;
using Newtonsoft.Json.Linq;

namespace VehicleDiagnostics.Services.AE_Services
{
    //Module Information Information Service
    public class AE_RetrieveModuleInformationService : AE_BaseService<ModuleInformationResponse>
    {
        public AE_RetrieveModuleInformationService(AE_Command command, ScantoolClient _interface, ILogger logger = null)
            : base(command, _interface, logger) //send and receive service
        {
        }

        /// <summary>
        /// Convert Json reponse to serviceResponse object
        /// </summary>
        protected override void ConvertResponse()
        {
            ModuleInformationResponse modInfoResponse = null;//create  response object
            try
            {
                modInfoResponse = JsonConvert.DeserializeObject<ModuleInformationResponse>(Response);
                // A missing "result" makes SelectToken return null and the loop throw, and a
                // non-object value fails the cast; both land in the catch and give Result -1.
                JObject resultObject = (JObject)JObject.Parse(Response).SelectToken("result");
                foreach (KeyValuePair<string, JToken> child in resultObject)
                {
                    string key = child.Key;
                
                    JToken value = child.Value;
                    // Every array-valued key other than the empty key and the excluded engine key
                    // replaces ModuleName and ModuleInfoList, so with several such keys only the
                    // last one survives.
                    if (value.Type == JTokenType.Array && !key.Equals("ECM #7E8: Engine") && !key.Equals(string.Empty))
                    {
                        modInfoResponse.moduleInformation.ModuleInfoList = new List<JsonNVInformation>();
                        modInfoResponse.moduleInformation.ModuleName = key;
                        foreach (JToken childToken in value)
                        {
                            string[] values = childToken.ToString().Split(new char[] { ':' }, 2);

                            // Entries are split on the first colon; an entry without a colon is
                            // skipped.
                            if (values.Length > 1)
                            {
                                modInfoResponse.moduleInformation.ModuleInfoList.Add(new JsonNVInformation() { name = values[0], value = values[1] });
                            }
                        }
                    }
                }
            }
            catch(Exception ex) {
                if(Logger != null)
                    Logger.Log("Error parsing ModuleInfo response " + ex.Message);
                // On failure ConvertedResponse is left untouched.
                Result = -1;
                return;
            }

            ConvertedResponse = modInfoResponse;
            ConvertedResponse.result = "true";
        }
    }
}
