/*
 * Parses emission-related DTCs from OBD responses. ConvertResponse drops responses that begin with
 * the EDC sequence value. On CAN it skips responses whose first DTC byte is zero. It then cuts
 * each remaining response string into 4-character codes after the header. Each code goes through
 * J2012Conversions.ParseDtcNumber into a fresh list on every call.
 */
using JalvoRix.Shared;
using System.Collections.Generic;
using VehicleDiagnostics.Diag.Obd2;

namespace VehicleDiagnostics.Services.DiagServices.Obd
{
    public class ReadEmissionRelatedDiagnosticDtcsService : BaseObdService<List<string>>
    {
        bool _isCanProtocol;
        public ReadEmissionRelatedDiagnosticDtcsService(byte mode, bool isCan, ILogger logger) : base(mode, logger, 6000)
        {
            Mode = mode;
            // The number of leading data bytes before the first DTC. The CAN check below reads the
            // byte just before it, DataBytes[1].
            _startDataIndex = isCan ? 2 : 1;
            _isCanProtocol = isCan;
        }

        protected override void ConvertResponse()
        {
            // A new list on each call, so an empty or fully filtered set of responses returns an
            // empty list.
            ConvertedResponse = new List<string>();
            List<string> dtcList = new List<string>();

            if (VcommResponses.Count == 0)
                return;

            // Responses whose first data byte equals the EDC sequence value carry no codes and are
            // removed. If that leaves none, the list stays empty.
            if (VcommResponses.Exists(resp => resp.DataBytes[0] == (byte)ObdCommand.EObdProccessingSequence.EDC))
            {
                VcommResponses.RemoveAll(resp => resp.DataBytes[0] == (byte)ObdCommand.EObdProccessingSequence.EDC);
                if (VcommResponses.Count == 0)
                    return;
            }
            int index = _startDataIndex;

            foreach(VcommResponse resp in VcommResponses)
            {
                //if this is a CAN protocol and ECU May Respond To functional Messages
                //     First DTC Byte is 00 This indicates the response is not for us
                if(_isCanProtocol && resp.DataBytes[index - 1] == 0x00)
                {                   
                    continue;
                }

                string respStr = resp.Response;
                // Starts at character 2*index, which skips index bytes when each is written as two
                // characters. Example with index 1: "43010301130000" gives "0103" and "0113", then
                // "0000" stops.
                for (int i = 2 * index; i < respStr.Length; i += 4)
                {
                    //parse dtc code
                    if (respStr.Substring(i).Length < 4)
                        break;

                    var dtc = respStr.Substring(i, 4);
                    // A "0000" group ends this response only. Later responses are still read.
                    if (dtc.Equals("0000"))
                        break;

                    dtcList.Add(dtc);
                }
            }

            foreach (string dtcNum in dtcList)
            {
                ConvertedResponse.Add(J2012Conversions.ParseDtcNumber(dtcNum));
            }
        }
    }
}
