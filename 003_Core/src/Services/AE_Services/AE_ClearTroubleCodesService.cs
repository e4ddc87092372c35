/*
 * Clears trouble codes for the given systems and keeps receiving while the client reports DTC
 * progress. The constructor hooks ClearDtcsProgressUpdate to the client's OnDtcProgressUpdate, and
 * that handler only raises a flag. ReceiveServiceResponse repeats the base receive while the
 * result is DIAGNOSTIC_ACTIVE and that flag was raised since the last pass, then unhooks the
 * handler. ConvertResponse turns the reply's result into NO_ERROR or CODES_NOT_CLEARED, with
 * wording that depends on whether systems is "current".
 */
using JalvoRix.Shared;
using Newtonsoft.Json;
using VehicleDiagnostics.BelroVio;
using VehicleDiagnostics.Defines;
using System;

namespace VehicleDiagnostics.Services.AE_Services
{
    public class AE_ClearTroubleCodesService : AE_BaseService<AE_Response>
    {
        private bool clearDtcsProgressRecvd = false;
        public string SystemsScanned;
        /// <summary>
        /// Kept so the progress handler can be removed from the same client once receiving ends.
        /// </summary>
        private AE_Client aeClient;
        public AE_ClearTroubleCodesService(string systems, AE_Client _interface, ILogger logger = null) : base(new ClearDtcsCommand(systems), _interface, logger, VehicleDiagnostics.ServiceType.SEND_RECEIVE)
        {
            SystemsScanned = systems;
            aeClient = _interface;
            _interface.OnDtcProgressUpdate += ClearDtcsProgressUpdate;
            // Starts as failure, so a run that never converts a reply reports the codes as not
            // cleared.
            Result = ResponseCodes.CODES_NOT_CLEARED;
            ResultMessage = systems.Equals("current") ? "Diagnostic Trouble Codes could not be cleared successfully" : "Unable to Clear Diagnostic Trouble Codes from all systems";
        }

        protected override void ConvertResponse()
        {
            // The base sets Result to 0 or -1 from the result field. Both branches below replace
            // it with this service's own codes.
            base.ConvertResponse();
            //Convert the vehicle connected response
            if (ConvertedResponse.result.Equals("true"))
            {
                Result = (int)NegativeResult.NO_ERROR;
                ResultMessage = "Diagnostic Trouble Codes cleared successfully";
                return;               
            }

            Result = ResponseCodes.CODES_NOT_CLEARED;
            ResultMessage = SystemsScanned.Equals("current") ? "Diagnostic Trouble Codes could not be cleared successfully" : "Unable to Clear Diagnostic Trouble Codes from all systems";
        }
        protected void ClearDtcsProgressUpdate(DtcProgressUpdateResponse dtcProgress)
        {
            // Only sets the flag. The receive loop reads it and resets it after each pass that it
            // repeats.
            clearDtcsProgressRecvd = true;
        }

        protected override int ReceiveServiceResponse()
        {
            bool checkForCommResp = true;                                       //For cymerio there are two responses coming back one is the the checksum progress update

            while (checkForCommResp)                                            //The other is the dtc status response, so we need to handle this
            {                                                                   //by checking for a "get_dtc_status_all" and not reporting a comm error
                base.ReceiveServiceResponse();                                  //at a "check_sum_progress" message

                // Example: a pass ends DIAGNOSTIC_ACTIVE after a progress update, so the flag is
                // cleared and another receive runs. A DIAGNOSTIC_ACTIVE pass with no update since
                // then ends the loop, and that result is returned.
                if (Result == (int)JsonServiceResponse.DIAGNOSTIC_ACTIVE && clearDtcsProgressRecvd)          //Comm Time out                
                {
                    Result = (int)JsonServiceResponse.DIAGNOSTIC_ACTIVE;
                    clearDtcsProgressRecvd = false;
                    continue;
                }
                break;
            }
            // From here on, progress updates no longer set the flag for this service.
            aeClient.OnDtcProgressUpdate -= ClearDtcsProgressUpdate;
            return Result;
        }
    }
}
