/*
 * Sends a retrieve-DTCs command and turns the JSON reply into a list of per-system trouble code
 * records, each with a parsed code, description, status, symptom, info parameters and freeze
 * frames. While the service waits, its subscriptions to the client's DTC progress and freeze-frame
 * notifications set a flag. That flag makes ReceiveServiceResponse keep reading past
 * DIAGNOSTIC_ACTIVE progress replies instead of stopping on them. Both handlers are detached only
 * when ReceiveServiceResponse finishes; until then the client holds references to this service.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using JalvoRix.Shared;
using VehicleDiagnostics.BelroVio;
using System.Text.RegularExpressions;

namespace VehicleDiagnostics.Services.AE_Services
{
    //Read Trouble codes Diagnostic Service
    public class AE_ReadTroubleCodesService : AE_BaseService<RetrieveDtcResponse>
    {
        /// <summary>
        /// Rebuilt as a new, empty list on every ConvertResponse call, and left empty when the
        /// reply reports failure or has no systems.
        /// </summary>
        public List<JsonSystemTroubleCodes> JsonSystemTroubleCodeList;

        /// <summary>
        /// Set by either notification handler and cleared by the read loop; it marks that the last
        /// DIAGNOSTIC_ACTIVE reply was a progress update.
        /// </summary>
        private bool dtcProgressRecved;
        private AE_Client aeClient;

        public AE_ReadTroubleCodesService(ScanningOptions scanningOptions, AE_Client _interface, ILogger logger = null)
            : base(new RetrieveDtcsCommand(scanningOptions), _interface, logger) //send and receive service
        {
            aeClient = _interface;
            // Subscribed here and removed at the end of ReceiveServiceResponse.
            _interface.OnDtcProgressUpdate += new AE_Client.DtcProgressUpdate(DtcProgressUpdate);
            _interface.OnFreezeFrameNotify += new EventHandler<NotifyUpdate>(EnhancedFFProgressUpdate);
        }

        /// <summary>
        /// Convert Json reponse to serviceResponse object
        /// </summary>
        protected override void ConvertResponse()
        {
            //create list of fault codes
            JsonSystemTroubleCodeList = new List<JsonSystemTroubleCodes>();

            ConvertedResponse = JsonConvert.DeserializeObject<RetrieveDtcResponse>(Response);

            // Case-sensitive comparison with the text "true"; any other result value sets Result
            // to -1 in the else branch.
            if (ConvertedResponse.result.Equals("true"))
            {
                if(ConvertedResponse.systems == null)
                    return;
                foreach (var resultValue in ConvertedResponse.systems)
                {
                    // A system counts as successful when its status is missing, empty or reads "no
                    // diagnostic codes retrieved" in any letter case; the status itself is stored
                    // with null turned into an empty string.
                    JsonSystemTroubleCodes systemFaults = new JsonSystemTroubleCodes() {
                        result = (String.IsNullOrEmpty(resultValue.system_status) || resultValue.system_status.ToLower().Equals("no diagnostic codes retrieved")) ? true : false, systemName = resultValue.system_name, status = resultValue.system_status ?? string.Empty };
                    
                    foreach (ResponseDtc faultCodeseValue in resultValue.dtc_list)
                    {
                        JsonTroubleCodeRecord jsonTroubleCodeRecord = new JsonTroubleCodeRecord();
                        string[] titleValue;
                        bool isHexFormat = false;
                        jsonTroubleCodeRecord.troubleCode.symptomByte = string.Empty;
                        jsonTroubleCodeRecord.troubleCode.status = string.Empty;

                        // Titles are split three ways. A leading "CODE" (any case, at least five
                        // characters) splits on colons. A leading P, B, C or U is treated as hex
                        // and split on runs of two or more whitespace characters. Anything else
                        // tries colons and falls back to that whitespace split when no colon is
                        // found.
                        if (faultCodeseValue.title.Length >= 5 && faultCodeseValue.title.Substring(0, 4).ToUpper().Equals("CODE"))
                        {
                            titleValue = faultCodeseValue.title.Split(':');
                        }

                        else
                        {
                            //hex DTC format, delimited by spaces
                            if (faultCodeseValue.title.Length >= 5 && (faultCodeseValue.title.Substring(0, 1).ToUpper().Equals("P") ||
                                                                  faultCodeseValue.title.Substring(0, 1).ToUpper().Equals("B") ||
                                                                  faultCodeseValue.title.Substring(0, 1).ToUpper().Equals("C") ||
                                                                  faultCodeseValue.title.Substring(0, 1).ToUpper().Equals("U")))
                            {
                                isHexFormat = true;
                                // Example: "U012300  Lost communication" splits into "U012300" and
                                // "Lost communication"; single spaces inside the description stay
                                // intact.
                                titleValue = Regex.Split(faultCodeseValue.title, @"\s{2,}");
                            }
                            else
                            {
                                titleValue = faultCodeseValue.title.Split(':');
                                if (titleValue.Length < 2)
                                {
                                    titleValue = Regex.Split(faultCodeseValue.title, @"\s{2,}");
                                }
                            }
                        }

                        if (titleValue.Length >= 2)
                        {
                            jsonTroubleCodeRecord.troubleCode.dtcNumber = titleValue[0];
                            jsonTroubleCodeRecord.troubleCode.code = jsonTroubleCodeRecord.troubleCode.dtcNumber;
                            // For hex codes of seven or more characters, the first five become
                            // dtcNumber and the last two the symptom byte. For example, "U012300"
                            // gives "U0123", "00" and code "U0123 - 00"; any characters between
                            // them are dropped.
                            if (isHexFormat && titleValue[0].Length >= 7)
                            {
                                jsonTroubleCodeRecord.troubleCode.dtcNumber = titleValue[0].Substring(0, 5);
                                jsonTroubleCodeRecord.troubleCode.symptomByte = titleValue[0].Substring(titleValue[0].Length - 2);
                                jsonTroubleCodeRecord.troubleCode.code = jsonTroubleCodeRecord.troubleCode.dtcNumber + " - " + jsonTroubleCodeRecord.troubleCode.symptomByte;
                            }
                            // Only the second part becomes the description, trimmed; further parts
                            // from extra separators are ignored.
                            jsonTroubleCodeRecord.troubleCode.description = titleValue[1].Trim();
                        }
                        else if (titleValue.Length == 1)
                        {
                            // A title with no separator keeps its whole text as the description
                            // and uses "NA" for both codes.
                            jsonTroubleCodeRecord.troubleCode.dtcNumber = "NA";
                            jsonTroubleCodeRecord.troubleCode.code = "NA";
                            jsonTroubleCodeRecord.troubleCode.description = titleValue[0];
                        }
                        else
                        {
                            jsonTroubleCodeRecord.troubleCode.code = "Unknown DTC Format";
                            jsonTroubleCodeRecord.troubleCode.dtcNumber = "Unknown DTC Format";
                            jsonTroubleCodeRecord.troubleCode.description = "Description Unavailable";
                        }

                        foreach (var infoNode in faultCodeseValue.information_list)
                        {
                            // Splits on the first colon only and drops empty pieces, so
                            // "Status:Pending" gives name "Status" and value "Pending", and an
                            // entry without a colon gets an empty value. Values are not trimmed.
                            var nodeArr = infoNode.Split(new char[] { ':' }, 2, StringSplitOptions.RemoveEmptyEntries);

                            JsonDtcInfoParam paramInfo = new JsonDtcInfoParam() { name = nodeArr[0], value = nodeArr.Length > 1 ? nodeArr[1] : string.Empty };
                            if (paramInfo.name.ToLower().Equals("status"))
                            {
                                jsonTroubleCodeRecord.troubleCode.status = paramInfo.value;
                            }

                            else if (paramInfo.name.ToLower().Equals("symptom"))
                            {
                                // A symptom entry keeps at most its first two characters and
                                // rebuilds code with a bare hyphen, overriding any code set from
                                // the title.
                                jsonTroubleCodeRecord.troubleCode.symptomByte = paramInfo.value.Length > 2 ? paramInfo.value.Substring(0, 2) : paramInfo.value;
                                //hex DTC format, update code
                                jsonTroubleCodeRecord.troubleCode.code = jsonTroubleCodeRecord.troubleCode.dtcNumber + "-" + jsonTroubleCodeRecord.troubleCode.symptomByte;
                            }

                            jsonTroubleCodeRecord.infoList.Add(paramInfo);
                        }

                        int jsonTroubleCodeRecordNumber = 0;
                        foreach (var freezeFrameResponseValue in faultCodeseValue.freeze_frame_list)
                        {
                            // Freeze frames are numbered from 0 in the order they appear under
                            // each DTC.
                            JsonFreezeFrameRecord jsonFreezeFrameRecord = new JsonFreezeFrameRecord() { title = freezeFrameResponseValue.title, number = jsonTroubleCodeRecordNumber++ };
                            foreach (var parameterResponseValue in freezeFrameResponseValue.sensor_list)
                            {
                                // Unlike the info entries, empty pieces are kept here, so a sensor
                                // line starting with a colon gets an empty name.
                                var paramArr = parameterResponseValue.Split(new char[] { ':' }, 2);
                                jsonFreezeFrameRecord.parameterList.Add(new JsonFreezeFrameParam() { name = paramArr[0], value = paramArr.Length > 1 ? paramArr[1] : string.Empty });
                            }
                            jsonTroubleCodeRecord.freezeFrames.Add(jsonFreezeFrameRecord);
                        }

                        systemFaults.troubleCodes.Add(jsonTroubleCodeRecord);
                    }

                    JsonSystemTroubleCodeList.Add(systemFaults);
                }
            }
                
            else
            {
                Result = -1;
            }
        }

        protected override int ReceiveServiceResponse()
        {
            bool doRead = true;
            // Reads until a reply other than DIAGNOSTIC_ACTIVE arrives, or until a
            // DIAGNOSTIC_ACTIVE arrives with no progress notification since the previous read; in
            // that second case DIAGNOSTIC_ACTIVE is returned as the result.
            while (doRead)
            {
                // first check the response - is this the DTC response, or a progress update?
                base.ReceiveServiceResponse();

                // break out of loop if no progress update response has been registered
                if (Result != (int)JsonServiceResponse.DIAGNOSTIC_ACTIVE)
                    break;

                // Here, the current response string is a progress update
                // it will be converted by the "progress callback" and registered
                // There may be a number of progress updates and so we need to set a flag "dtcProgressRecved" which will mark this as the DTC reponse
                // This thread will then detect this flag on the next loop iteration and skip (ignore) the DIAGNOSTIC_ACTIVE response
                if (dtcProgressRecved)
                {
                    dtcProgressRecved = false;
                    continue;
                }

                // handle the DIAGNOSTIC_ACTIVE responses which are not progress updates - have timed-out
                Result = (int)JsonServiceResponse.DIAGNOSTIC_ACTIVE;
                break;
            }

            // Handlers are detached on every exit from the loop, so later notifications from the
            // client no longer touch this service.
            aeClient.OnDtcProgressUpdate -= DtcProgressUpdate;
            aeClient.OnFreezeFrameNotify -= EnhancedFFProgressUpdate;
            return Result;
        }
        protected void DtcProgressUpdate(DtcProgressUpdateResponse dtcProgress)
        {
            dtcProgressRecved = true;
        }

        protected void EnhancedFFProgressUpdate(object sender, NotifyUpdate ffNotifyUpdate)
        {
            dtcProgressRecved = true;
            
            // A display_window of "1" raises Command.Timeout to 600000, and any other value sets
            // 20000; the last notification received decides the value.
            if (ffNotifyUpdate.display_window.Equals("1"))
            {
                Command.Timeout = 600000;
            }

            else
            {
                Command.Timeout = 20000;
            }
        }
    }

}
