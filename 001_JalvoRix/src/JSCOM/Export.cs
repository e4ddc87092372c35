/*
 * Builds one self-contained HTML page that describes a single trouble-code scan, by filling %Name%
 * placeholders in constant HTML templates through string replacement. BuildScanReportHtml
 * deserializes three JSON strings from the input dictionary: the scan record, the account profile
 * and a freeze-frame flag. It then renders the MIL status lines, one block per vehicle system and
 * one row per trouble code. When the flag is set, each code row calls BuildFFData for a
 * freeze-frame fragment. Fragments are built innermost first (property rows, code rows, system
 * blocks), and each finished fragment is substituted into its parent template, ending in the page
 * template; data values are HTML-encoded as they are inserted, while fragments already built as
 * HTML are inserted as they are.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace JalvoRix.JSCOM
{
    /// <summary>
    /// Both methods work only on their arguments and the constant templates, so calls share no
    /// state and need no particular order.
    /// </summary>
    public static class Export
    {
        #region HTML templates
        /// <summary>
        /// The primary template for the export, including the html tags.
        /// </summary>
        const string scanReportPrimaryHtmlTemplate =
        @"<html>
            <head>
                <link rel='stylesheet' href='https://maxcdn.bootstrapcdn.com/bootstrap/3.3.7/css/bootstrap.min.css'>        
                <script src = 'https://ajax.googleapis.com/ajax/libs/jquery/3.3.1/jquery.min.js'></script>
                <script src='https://maxcdn.bootstrapcdn.com/bootstrap/3.3.7/js/bootstrap.min.js'></script>
            </head>
            <body>
                <div class='container-fluid'>
                    <div class='row'>
                        <div class='col-xs-offset-3 col-xs-9'>
                            <div class='row'>
                                <div class='col-xs-7'>
                                    <span style = 'font-weight: bold'>%ShopName%</span>
                                    <br />
                                    %ShopAddress1%
                                    <br />
                                    %ShopAddress2%
                                    %ShopCityStateZip%
                                    <br />
                                    %ShopPhone%
                                    <br />
                                    %ShopEmail%
                                </div>
                                <div class='col-xs-5'>
                                    <div style = 'text-align: right'>
                                        <span style='font-weight: bold; font-size:larger'>%ScanType%</span>
                                        <br />
                                        <span style = 'font-size:smaller'>%ScanDateTime%</span>
                                    </div>
                                </div>
                            </div>
                        </div>
                    </div>
                    <div class='row'>
                        <br />
                    </div>
                    <div class='row'>
                        <div class='col-xs-3'>
                            <div style = 'text-align: right;'>
                                    <span style='font-weight:bold;'>Vehicle</span>
                            </div>
                        </div>
                        <div class='col-xs-9'>
                            <span style = 'font-weight:bold;'>%VehicleYMME%</span>
                            <br />
                            VIN: %VehicleVin%
                        </div>
                    </div>
                    <div class='row'>
                        <br />
                    </div>
                    <div class='row'>
                        <div class='col-xs-3'>
                                <div style = 'text-align: right;'>
                                    <span style='font-weight:bold'>MIL Status</span>
                                 </div>
                        </div>
                        <div class='col-xs-9'>
                            %MILInformation%
                        </div>
                    </div>
                    <div class='row'>
                        <br />
                    </div>
                    
                    <div class='row'>
                        <div class='col-xs-3'>
                                <div style = 'text-align: right;'>
                                    <span style='font-weight:bold'>Vehicle Systems & Codes Found</span>
                                 </div>
                        </div>
                        <div class='col-xs-9'>
                            %Systems%
                        </div>
                    </div>
                </body>
            </html>
        ";

        /// <summary>
        /// The template for systems from which trouble codes were retrieved during the scan.
        /// </summary>
        const string scanReportSystemWithDTCHtmlTemplate =
        @"
            <div class='row'>
                <div class='col-xs-9'>
                    <div class='row'>
                        <span style='background:lightgray;font-weight:bold;margin-left:12px;padding-left:12px;padding-right:12px'>%SystemName%</span>
                    </div>
                    <div class='row' style='padding-left:12px'>
                        <div class='col-xs-2'>
                            <span style='font-size:x-small'>DTC Found</span>
                        </div>
                        <div class='col-xs-10'>
                            <span style='font-size:x-small'>Description</span>
                        </div>
                    </div>
                    %DTCCodes%
                </div>
            </div>
        ";

        /// <summary>
        /// The template for individual trouble codes that were retrieved during the scan.
        /// </summary>
        const string scanReportCodeHtmlTemplate =
        @"
                    <div class='row' style='padding-left:12px'>
                        <div class='col-xs-2'>
                            <span style='font-weight:bold'>%DTCCode%</span>
                            <br />
                            <span style='font-size:x-small'>%DTCStatus%</span>
                        </div>
                        <div class='col-xs-10'>
                            <span style='font-weight:bold'>%DTCDescription%</span>
                            %FFData%
                        </div>
                    </div>
        ";


        /// <summary>
        /// The template for systems from which trouble codes were NOT retrieved during the scan.
        /// (This template communicates a reason from not retrieving the codes.)
        /// </summary>
        const string scanReportSystemWithoutDTCHtmlTemplate =
        @"
            <div class='row'>
                <div class='col-xs-9'>
                    <div class='row' style='padding-left:12px'>
                        <span style='background:lightgray;font-weight:bold;padding-left:12px;padding-right:12px'>%SystemName%</span>
                    </div>
                    <div class='row' style='padding-left:10px'>
                        <div class='col-xs-12'>
                            %ErrorMessage%
                        </div>
                     </div>
                </div>
            </div>
        ";

        /// <summary>
        /// The template to separate the outputs of two separate vehicle systems. Unnecessary but contributes to clarity in recordkeeping.
        /// </summary>
        const string scanReportSystemSeparatorHtmlTemplate =
        @"
            <div>
                &nbsp;
            </div>
        ";
        #endregion

        #region More HTML templates
        /// <summary>
        /// The template for the Freeze Frame section, positioned beneath a DTC (trouble code) that has associated Freeze Frame data.
        /// </summary>
        const string ffHtmlTemplate =
        @"
            <div class='row'>
                <div class='col-xs-12'>
                    <span style='font-style:italic;font-weight:bold'>Freeze Frame Data</span>
                </div>
            </div>
            %FFProperties%
        ";

        /// <summary>
        /// The template for individual Freeze Frame properties.
        /// </summary>
        const string ffPropertyTemplate =
        @"
            <div class='row'>
                <div class='col-xs-7'>
                    <span>%FFPropertyName%</span>
                </div>
                <div class='col-xs-5'>
                    <span style='font-weight:bold'>%FFPropertyValue% %FFPropertyUOM%</span>
                </div>
            </div>
        ";
        #endregion

        #region Methods
        /// <summary>
        /// Returns the complete HTML page for one scan. The dictionary must hold the keys "codes",
        /// "userProfile" and "showFF", each a JSON string; a missing key makes the indexer throw
        /// KeyNotFoundException before any HTML is built.
        /// </summary>
        public static string BuildScanReportHtml(Dictionary<string, string> exportedInformation)
        {
            // The scan record supplies the MIL values, the per-system codes, the scan type, the
            // event time and the VIN used further down.
            JsonTroubleCodeScanRecord codesPulledFromAttribute = JsonConvert.DeserializeObject<JsonTroubleCodeScanRecord>(exportedInformation["codes"]);

            // Only shopName is read from the profile; the address lines in the page are filled
            // with fixed text at the end.
            JsonAccountInfo myDetails = JsonConvert.DeserializeObject<JsonAccountInfo>(exportedInformation["userProfile"]);
            // showFF is read as a JSON boolean literal such as true or false. It only decides
            // whether freeze-frame rows are rendered, not whether the -FF suffix appears on codes.
            bool showFF = JsonConvert.DeserializeObject<bool>(exportedInformation["showFF"]);

            // Build MIL data:
            VehicleDiagnostics.JsonMilInformation milInfo = codesPulledFromAttribute.milValues;
            // The encoded MIL status opens the string, so when it is non-empty every following
            // entry gets a line break in front of it.
            string milStr = WebUtility.HtmlEncode(milInfo.milStatus);
            // Each entry becomes one encoded line of the form "name: value unit". For example,
            // status ON plus one entry named Distance with value 12 and unit km gives ON<br
            // />Distance: 12 km.
            foreach (VehicleDiagnostics.JsonNVUInformation jsonNVUInformation in milInfo.milInformation)
            {
                // The check uses the accumulated length rather than a counter, so an empty status
                // lets the first entry start without a leading break.
                if (milStr.Length > 0)
                    // Only apply separation between different entries, not at the start.
                    milStr += "<br />";

                // The whole line is encoded after formatting, so markup characters in the name,
                // value or unit show as text. An empty unit still leaves a trailing space.
                string toAdd = WebUtility.HtmlEncode($"{jsonNVUInformation.name}: {jsonNVUInformation.value} {jsonNVUInformation.unit}");
                milStr += toAdd;
            }

            // Now assemble the vehicle systems in the response
            string systemsHtmlTotal = "";
            // Each system yields either a status-message block or a code-list block, and a
            // separator is appended after every system, including the last.
            foreach (VehicleDiagnostics.JsonSystemTroubleCodes systemTroubleCodeContainer in codesPulledFromAttribute.systems)
            {
                // A system with no codes is rendered with its status text in place of codes, which
                // the template uses to tell why none were retrieved.
                if (systemTroubleCodeContainer.troubleCodes.Count == 0)
                {
                    // Write as system without trouble codes found
                    string currentSystem = new string(scanReportSystemWithoutDTCHtmlTemplate.ToCharArray())
                        .Replace("%SystemName%", WebUtility.HtmlEncode(systemTroubleCodeContainer.systemName))
                        .Replace("%ErrorMessage%", WebUtility.HtmlEncode(systemTroubleCodeContainer.status));

                    // Replace returns a new string, so the constant template is left unchanged for
                    // the next system.
                    systemsHtmlTotal += currentSystem;
                }
                else
                {
                    // Write as system WITH trouble codes found

                    // Build the list of DTCs for this system
                    string dtcProcessedString = "";
                    // Code rows are concatenated in list order and inserted into the system block
                    // as one HTML fragment.
                    foreach (VehicleDiagnostics.JsonTroubleCodeRecord trouble in systemTroubleCodeContainer.troubleCodes)
                    {
                        // A code with at least one freeze frame gets "-FF" appended (P0300 becomes
                        // P0300-FF), whether or not freeze-frame details are shown. A null status
                        // becomes an empty string, and the freeze-frame slot is emptied when
                        // showFF is false.
                        string currentDtc = new string(scanReportCodeHtmlTemplate.ToCharArray())
                            .Replace("%DTCCode%", WebUtility.HtmlEncode(trouble.troubleCode.code + ((trouble.freezeFrames != null && trouble.freezeFrames.Count > 0) ? "-FF" : "")))
                            .Replace("%DTCStatus%", WebUtility.HtmlEncode(trouble.troubleCode.status ?? string.Empty))
                            .Replace("%DTCDescription%", WebUtility.HtmlEncode(trouble.troubleCode.description))
                            .Replace("%FFData%", (showFF == true) ? BuildFFData(trouble.freezeFrames) : "");

                        // The accumulated rows are plain HTML and must not be encoded again when
                        // they go into the system template.
                        dtcProcessedString += currentDtc;
                    }

                    // And then build the system itself
                    string currentSystem = new string(scanReportSystemWithDTCHtmlTemplate.ToCharArray())
                        .Replace("%SystemName%", WebUtility.HtmlEncode(systemTroubleCodeContainer.systemName))
                            .Replace("%DTCCodes%", dtcProcessedString);


                    // The code rows are inserted without encoding, because every value inside them
                    // was already encoded when each row was built.
                    systemsHtmlTotal += currentSystem;
                }

                // After each run, add a systemSeparator object.
                systemsHtmlTotal += scanReportSystemSeparatorHtmlTemplate;
            }

            // And finally, assemble the HTML.
            string htmlProcessing = new string(scanReportPrimaryHtmlTemplate.ToCharArray());


            // Shop name, scan type, event time and VIN come from the input and are encoded. The
            // address lines and the vehicle description are fixed strings in the code. The MIL
            // text and the system blocks are already HTML and are inserted as they are.
            return htmlProcessing.Replace("%ShopName%", WebUtility.HtmlEncode(myDetails.shopName))
            .Replace("%ShopAddress1%", "100 Sample Street")
            .Replace("%ShopAddress2%", "" + "<br \\>")
            .Replace("%ShopCityStateZip%", $"{"Sampletown"} {"Stateland"} {"00000"}")
            .Replace("%ScanType%", WebUtility.HtmlEncode(codesPulledFromAttribute.scanType))
            .Replace("%ScanDateTime%", WebUtility.HtmlEncode(codesPulledFromAttribute.eventTime))
                .Replace("%VehicleYMME%", "Vehicle Description")
                .Replace("%VehicleVin%", WebUtility.HtmlEncode(codesPulledFromAttribute.vin))
                .Replace("%MILInformation%", milStr)
                .Replace("%Systems%", systemsHtmlTotal);


        }

        /// <summary>
        /// Renders the freeze-frame section for one code. It returns an empty string for a null or
        /// empty list, so the caller can insert the result without checking.
        /// </summary>
        public static string BuildFFData(List<VehicleDiagnostics.JsonFreezeFrameRecord> ffData)
        {
            // Property rows accumulate here and end up in the %FFProperties% slot of the section
            // template.
            string ffProcessedString = "";
            
            // without freeze frame records no freeze frame section is printed
            if (ffData == null || ffData.Count == 0) return "";

            // Only the first freeze-frame record is rendered; any further records in the list do
            // not appear in the page.
            foreach (VehicleDiagnostics.JsonFreezeFrameParam freezeFrameParameter in ffData[0].parameterList)
            {
                // Name and value are encoded. The unit placeholder is always replaced with an
                // empty string, so each row shows the value followed by a single space.
                string toAdd = (ffPropertyTemplate.Replace("%FFPropertyName%", WebUtility.HtmlEncode(freezeFrameParameter.name))
                    .Replace("%FFPropertyValue%", WebUtility.HtmlEncode(freezeFrameParameter.value))
                    .Replace("%FFPropertyUOM%", ""));

                // Rows keep the order of the parameter list.
                ffProcessedString += toAdd;
            }

            // The property rows go under the section heading as one fragment, which
            // BuildScanReportHtml puts into the %FFData% slot of the code row.
            return ffHtmlTemplate.Replace("%FFProperties%", ffProcessedString);
        }
        #endregion
    }
}
