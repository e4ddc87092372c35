/*
 * Reads Mode 06 on-board test results for one monitor id and turns each record into an
 * OnboardTestResult with text fields. ConvertResponse validates first, then picks the CAN or
 * non-CAN layout. The CAN layout packs 9-byte records after one leading byte, with described ids
 * and limits. The non-CAN layout holds one record per response, with a flag bit choosing whether
 * its limit is a minimum or a maximum. Results are appended to the list created in the
 * constructor.
 */
using System.Collections.Generic;
using JalvoRix.Shared;
using VehicleDiagnostics.Diag.Obd2;

namespace VehicleDiagnostics.Services.DiagServices.Obd
{
    public class ReadOnboardTestInformationService : BaseObdParameterService<List<OnboardTestResult>>
    {
        private bool _isCanProtocol;
        public ReadOnboardTestInformationService(byte mtId, bool isCanProtocol = true,
            ILogger logger = null) : base(Constants.Mode06, mtId, null, logger, 500)
        {
            ConvertedResponse = new List<OnboardTestResult>();
            _isCanProtocol = isCanProtocol;
        }

        protected override void ConvertResponse()
        {
            // Validation runs here, and any result other than NO_ERROR returns before parsing,
            // leaving the list as it was.
            ValidateResponse();
            if (Result != (int)NegativeResult.NO_ERROR)
                return;

            if(_isCanProtocol)
                ParseMode06RespCAN();
            else
                ParseMode06RespNonCAN();

            Logger?.Log("Parsed Mode06 data", LogType.VCI);
        }

        protected void ParseMode06RespNonCAN()
        {
            foreach (var vcomResp in VcommResponses)
            {
                // A response shorter than 7 data bytes cannot hold the test id, component, value
                // and limit, so it is skipped.
                if (vcomResp.DataBytes.Length < 7)
                    continue;

                var onboardTestResult = new OnboardTestResult();

                onboardTestResult.TestId = string.Format("(${0:X2}) Manufacturer Defined", vcomResp.DataBytes[1]);
                // Bit 7 is masked out of the component id because it is used below as the min/max
                // selector. For example, 0x8A shows as "($0A) Manufacturer Defined".
                onboardTestResult.ComponentId = string.Format("(${0:X2}) Manufacturer Defined", (vcomResp.DataBytes[2] & 0x7F));
                onboardTestResult.Units = "";                                                   //No units provided anywhere
                // Big-endian 16-bit value: bytes 0x01 and 0x2C give 300.
                onboardTestResult.Value = ((vcomResp.DataBytes[3] * 256) + vcomResp.DataBytes[4]).ToString();

                var min_max = ((vcomResp.DataBytes[5] * 256) + vcomResp.DataBytes[6]).ToString();
                // With bit 7 set, the single limit is a minimum; otherwise it is a maximum. The
                // other limit reads "NA".
                if ((vcomResp.DataBytes[2] & 0x80) == 0x80)
                {
                    onboardTestResult.Min = min_max;
                    onboardTestResult.Max = "NA";
                }
                else
                {
                    onboardTestResult.Max = min_max;
                    onboardTestResult.Min = "NA";
                }

                ConvertedResponse.Add(onboardTestResult);
            }
        }

        protected void ParseMode06RespCAN()
        {
            foreach (var vcomResp in VcommResponses)
            {
                // 10 bytes is one leading byte plus one full 9-byte record.
                if (vcomResp.DataBytes.Length < 10)
                    continue;

                // Integer division drops any partial trailing record. For example, 19 data bytes
                // give 2 records, starting at indexes 1 and 10.
                int numRecords = (vcomResp.DataBytes.Length - 1) / 9;
                for (int i = 0; i < numRecords; i++)
                {
                    int startIndex = i * 9 + 1;
                    if ((vcomResp.DataBytes.Length - startIndex) < 9)   //make sure there are enough bytes for a 9 byte record
                        break;

                    var onboardTestResult = new OnboardTestResult();
                    onboardTestResult.ComponentId = J1979Parameters.GetMode06TestIdDescription(vcomResp.DataBytes[startIndex + 1]);       //(TID)
                    onboardTestResult.TestId = J1979Parameters.GetObdMonitorIdName(vcomResp.DataBytes[startIndex]);                        //(OBDMID)
                    // The unit id is kept as a hex code, for example 0x0B becomes "$0B", not
                    // converted to a unit name.
                    onboardTestResult.Units = "$" + vcomResp.DataBytes[startIndex + 2].ToString("X2");                                     //(UASID)
                    onboardTestResult.Value = ((vcomResp.DataBytes[startIndex + 3] * 256) + vcomResp.DataBytes[startIndex + 4]).ToString();        //(TestValue hi & TestValue low)
                    onboardTestResult.Min = ((vcomResp.DataBytes[startIndex + 5] * 256) + vcomResp.DataBytes[startIndex + 6]).ToString();  //(LimitTYP min hi & LimitTYP min lo)
                    onboardTestResult.Max = ((vcomResp.DataBytes[startIndex + 7] * 256) + vcomResp.DataBytes[startIndex + 8]).ToString();  //(LimitTYP max hi & LimitTYP max lo)

                    ConvertedResponse.Add(onboardTestResult);
                }
            }
        }
    }
}
