/*
 * Adds OBD reply checking to BaseService: a reply is accepted when it begins, ignoring case, with
 * the ObdCommand's Command text or its NegativeResponse text. Conversion does nothing, and the
 * diagnostic constructor passes no ScantoolClient.
 */
using System.Collections.Generic;
using VehicleDiagnostics.Defines;
using VehicleDiagnostics.Diag.Obd2;

namespace VehicleDiagnostics.Services.DiagServices
{
    public abstract class BaseDiagService<T> : BaseService<T> where T : class
    {
        public List<VcommResponse> VcommResponses { get; set; }

        public VcommResponse NegativeResponse { get; set; }

        public BaseDiagService(ObdCommand command, ServiceType serviceType = ServiceType.SEND_RECEIVE)
            : base(command, null, serviceType, null )
        {

        }

        public BaseDiagService()
        {
        }

        protected override void ValidateResponse()
        {
            var obdCmd = Command as ObdCommand;
            Result = (int)ErrorCode.VCI_RESPONSE_ERROR;
            try
            {
                // validate that the first character matches cnd + 40
                if (0 == string.Compare(Response, 0, obdCmd.Command, 0, obdCmd.Command.Length, true)
                || 0 == string.Compare(Response, 0, obdCmd.NegativeResponse, 0, obdCmd.NegativeResponse.Length, true))
                {
                    Result = (int)ErrorCode.VCI_SUCCESS;
                }
            }
            catch { }
        }



        protected override void ConvertResponse()
        {

        }

    }
}
