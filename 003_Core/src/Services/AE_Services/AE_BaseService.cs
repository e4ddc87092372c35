/*
 * Generic base for services that trade JSON with a scan tool client. The constructor sets Result
 * to -1, stores the cycle settings and takes the expected reply name from the command's Command
 * text. ValidateResponse reads the reply as an AE_CommandResponse and maps its command field to a
 * result code. ConvertResponse reads the reply as T and maps result "true" to 0. Subclasses either
 * replace _expectedResponseString or override ConvertResponse.
 */
using JalvoRix.Shared;
using Newtonsoft.Json;
using System;
using VehicleDiagnostics.BelroVio;
using VehicleDiagnostics.Defines;

namespace VehicleDiagnostics.Services.AE_Services
{
    public abstract class AE_BaseService<T> : BaseService<T> where T : AE_Response
    {
        protected string _expectedResponseString;

        public AE_BaseService(ICommand command, ScantoolClient _interface, ILogger logger,
            ServiceType serviceType = ServiceType.SEND_RECEIVE, 
            int numCycles = 1, int cycleTime = 0) 
            : base(command, _interface, serviceType, logger)
        {
            Result = -1; 
            this.ServiceType = serviceType;
            this.ServiceStatus = ServiceStatus.SERVICE_CREATED;
            NumRxRetries = 0;
            CycleTime = cycleTime;
            NumServiceCycles = numCycles;
            // The null-conditional gives null when no command is passed. AE_VehicleSettingsService
            // relies on this and sets the string itself after picking its command.
            _expectedResponseString = Command?.Command;
        }

        protected override void ConvertResponse()
        {
            ConvertedResponse = JsonConvert.DeserializeObject<T>(Response);
            // The comparison is exact and case-sensitive, so "True" or "false" both give -1.
            Result = ConvertedResponse.result.Equals("true") ? 0 : -1;
        }

        protected override void ValidateResponse()
        {
            var cmdResp = JsonConvert.DeserializeObject<AE_CommandResponse>(Response);
            // Three outcomes: the expected name gives NO_ERROR, the device's "unknown_command"
            // reply gives RESULT_UNKNOWN_COMMAND, and any other name gives VCI_RESPONSE_ERROR.
            if (cmdResp.command.Equals(_expectedResponseString))
            {
                Result = (int)NegativeResult.NO_ERROR;
            }
            else if (cmdResp.command.Equals("unknown_command"))
            {
                Result = (int)ResponseStatusCodes.RESULT_UNKNOWN_COMMAND;
            }
            else
            {
                Result = (int)ErrorCode.VCI_RESPONSE_ERROR;
            }
        }
        
        public void GetDeserializedAEResponse(String json, out T result)        //Add in for unit testing
        {
            // Deserializes the given text only and leaves Response, Result and ConvertedResponse
            // untouched.
            result = JsonConvert.DeserializeObject<T>(json);
        }
    }

    /// <summary>
    /// Non-generic concrete form over AE_Response, with one cycle and zero cycle time.
    /// </summary>
    public class AE_Service : AE_BaseService<AE_Response>
    {
        public AE_Service(ICommand command, ScantoolClient _interface, ILogger logger, ServiceType serviceType = ServiceType.SEND_RECEIVE) 
            : base(command, _interface, logger, serviceType)
        {
        }
    }
}
