/*
 * Splits an OBD reply into VcommResponse pieces and marks each one positive, negative or invalid
 * by comparing its leading bytes with the service Mode. ProcessResponse drops the invalid pieces
 * and then runs base validation, which sets Result and ResultMessage from the pieces that remain.
 * Conversion is left empty.
 */
using System;
using System.Collections.Generic;
using VehicleDiagnostics.Defines;
using VehicleDiagnostics.Diag.Obd2;
using JalvoRix.Shared;

namespace VehicleDiagnostics.Services.DiagServices.Obd
{
    public class BaseObdService<T> : BaseDiagService<T> where T : class
    {

        public byte Mode { get; protected set; }
        protected int _startDataIndex;

        /// <summary>
        /// Builds the ObdCommand from the mode and timeout, 6000 by default, and always uses
        /// SEND_RECEIVE.
        /// </summary>
        public BaseObdService(byte mode, ILogger logger = null,int timeout = 6000): 
            base(new ObdCommand(mode){Timeout = timeout}, ServiceType.SEND_RECEIVE)
        {
            Mode = mode;
            _startDataIndex = 1;
            Logger = logger;
        }

        public BaseObdService()
        {
        }




        public override void ProcessResponse()
        {

            // Rebuilt on every reply, so pieces from earlier reads never carry over.
            VcommResponses = new List<VcommResponse>();

            // separate the response into vcommresponses based the obd line feed marker
            foreach (var strResp in Response.Split('\r',':'))
            {
                var vcommResp = new VcommResponse(strResp);
                ValidateVcommResponse(vcommResp);

                // on receiving invalid response while sending a whole bunch of commands (such as 0902) from scantool, we don't want to add that to the command responses
                if (vcommResp.ResponseType != ResponseType.InvalidResponse)
                    VcommResponses.Add(vcommResp);
            }

            base.ProcessResponse();
        }

        // Methodthat specific services must implement that validates response; 
        // concrete class can perform any protocol specific validation based on business requirements in this method
        protected override void ValidateResponse()
        {

            Result = (int)ErrorCode.VCI_RESPONSE_ERROR;
            // One positive piece anywhere outranks negative ones; when there are only negative
            // pieces, the last negative piece decides ResultMessage and Result.
            if (VcommResponses.Exists( x => x.ResponseType == ResponseType.PositiveResponse))
            {
                Result = (int)ErrorCode.VCI_SUCCESS;
            }

            else if (VcommResponses.Exists(x => x.ResponseType == ResponseType.NegativeResponse))
            {
                Result = (int)ErrorCode.VCI_RESPONSE_NEGATIVE;
                foreach ( var resp in VcommResponses)
                {
                    if( resp.ResponseType == ResponseType.NegativeResponse)
                    {
                        ResultMessage = resp.ErrorMessage;

                        // Code byte 0x78 maps to
                        // VCI_RESPONSE_NEGATIVE_SERVICE_NOT_SUPPORTED_IN_ACTIVE_SESSION and every
                        // other code to VCI_RESPONSE_NEGATIVE.
                        Result = (resp.NegativeResponseCode == 0x78) ?
                            (int)ErrorCode.VCI_RESPONSE_NEGATIVE_SERVICE_NOT_SUPPORTED_IN_ACTIVE_SESSION : (int)ErrorCode.VCI_RESPONSE_NEGATIVE;

                    }
                }
            }
        }

        protected virtual void ValidateVcommResponse(VcommResponse vcommResponse)
        {
            // Positive when byte 0 equals DDC OR'd with Mode; negative needs at least three bytes,
            // with EDC, then Mode, then the negative code in byte 2.
            if( vcommResponse.DataBytes[0] == ((byte)ObdCommand.EObdProccessingSequence.DDC  | Mode))
            {
                vcommResponse.ResponseType = ResponseType.PositiveResponse;
            }
            else if( (vcommResponse.DataBytes.Length >=3) &&  vcommResponse.DataBytes[0] == (byte)ObdCommand.EObdProccessingSequence.EDC && vcommResponse.DataBytes[1] == Mode)
            {
                vcommResponse.ResponseType = ResponseType.NegativeResponse;
                vcommResponse.NegativeResponseCode = vcommResponse.DataBytes[2];
            }
            else
            {
                vcommResponse.ResponseType = ResponseType.InvalidResponse;
            }
        }

        protected override void ConvertResponse()
        {

        }
    }
}
