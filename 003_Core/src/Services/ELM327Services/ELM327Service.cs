/*
 * Accepts an ELM327 reply when Command.Command is empty or appears anywhere in it, ignoring case.
 * Conversion then narrows ConvertedResponse to the reply line that exactly matches
 * Command.Command.
 */
using System;
using System.Collections.Generic;
using VehicleDiagnostics;

namespace VehicleDiagnostics.Services.ELM327Services
{
    public class ELM327Service : ELM327BaseService<string>
    {
        public ELM327Service(ICommand command):base(command)
        {
            
        }



        protected override void ValidateResponse()
        {
            //  validate that the response contains the command
            if (Command.Command.Equals(string.Empty) || Response.ToUpperInvariant().Contains(Command.Command.ToUpperInvariant())) { Result = (int)VehicleDiagnostics.Defines.ErrorCode.VCI_SUCCESS; return; }

            Result = (int)VehicleDiagnostics.Defines.ErrorCode.VCI_RESPONSE_ERROR;
        }

        protected override void ConvertResponse()
        {
            ConvertedResponse = Response;


            // Example: for command abc, a reply of ABC and then 12 on separate lines gives
            // ConvertedResponse ABC with VCI_SUCCESS. If no line matches, the whole reply stays in
            // ConvertedResponse but Result ends as ERR_FAILED.
            if (!Command.Command.Equals(string.Empty))
            {
                var responses = new List<string>(Response?.Split('\r'));
                foreach (var resp in responses)
                {
                    if (resp.ToUpperInvariant().Equals(Command.Command.ToUpperInvariant()))
                    {
                        ConvertedResponse = resp;
                        Result = (int)VehicleDiagnostics.Defines.ErrorCode.VCI_SUCCESS;
                        return;
                    }
                    else
                    {
                        Result = VehicleDiagnostics.Defines.ResponseCodes.ERR_FAILED;
                    }
                }
                
            }

        }
    }
}
