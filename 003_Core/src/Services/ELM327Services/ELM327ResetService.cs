/*
 * Sends a reset command, ScantoolClient.ELM327_RESET_CMD plus a carriage return by default, and
 * picks from the reply the first line that is not the command echo, not OK and not empty.
 */
using System;
using System.Collections.Generic;
using VehicleDiagnostics;
using VehicleDiagnostics.Defines;

namespace VehicleDiagnostics.Services.ELM327Services
{
    public class ELM327ResetService : ELM327Service
    {
        public ELM327ResetService(string command = ScantoolClient.ELM327_RESET_CMD + "\r"): base(new ELM327ResetCommand(command))
        {

        }

        protected override void ConvertResponse()
        {

            Result = (int)ErrorCode.VCI_RESPONSE_ERROR;
            ConvertedResponse = Response;

            var responses = new List<string>(Response?.Split('\r'));
            foreach (var resp in responses)
            {
                // Example: a reply of the echoed command, then OK, then V1 yields V1. If no line
                // qualifies, Result stays VCI_RESPONSE_ERROR and ConvertedResponse keeps the whole
                // reply.
                if (!resp.ToUpperInvariant().Equals(Command.CommandJson.TrimEnd('\r')) &&
                    !resp.ToUpperInvariant().Equals("OK") &&
                    !resp.Equals(string.Empty))
                {
                    ConvertedResponse = resp;
                    Result = (int)ErrorCode.VCI_SUCCESS;
                    return;
                }
            }

        }

    }
}
