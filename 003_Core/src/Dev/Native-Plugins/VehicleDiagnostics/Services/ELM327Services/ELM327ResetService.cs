using System;
using System.Collections.Generic;
using VehicleDiagnostics;
using VehicleDiagnostics.Defines;

namespace VehicleDiagnostics.Services.ELM327Services
{
    public class ELM327ResetService : ELM327Service
    {
        public ELM327ResetService(): base(new ELM327ResetCommand(ScantoolClient.ELM327_RESET_CMD + "\r"))
        {

        }

        protected override void ConvertResponse()
        {

            Result = (int)ErrorCode.VCI_RESPONSE_ERROR;
            ConvertedResponse = Response;

            var responses = new List<string>(Response?.Split('\r'));
            foreach (var resp in responses)
            {
                if (!resp.ToUpperInvariant().Equals(ScantoolClient.ELM327_RESET_CMD) &&
                    !resp.ToUpperInvariant().Equals("OK") &&
                    !resp.Equals(string.Empty))
                {
                    ConvertedResponse = resp;
                    Result = 0;
                    return;
                }
            }

        }

    }
}
