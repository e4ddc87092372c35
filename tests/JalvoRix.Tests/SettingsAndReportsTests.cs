/*
 * Exercises the settings handlers, the stored DTC scan records, the session log records and the
 * PDF scan reports through the page calls the host dispatches, plus direct calls into DataMngr and
 * PdfScanReport. Persistence is checked by building a new DataMngr and reading back what the
 * handlers wrote. The stored-record tests use the DataMngr registered with DependencyService.
 * Reports are made by sending the create event and then taking the file path from the line the
 * host prints when the viewer is given a file; later tests display, open, return or delete that
 * path. Scans and session logs come from a demo device connected under a stored account.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JalvoRix.JSCOM;
using JalvoRix.Model;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace JalvoRix.Tests
{
    // Settings, stored scan records, session logs and PDF scan reports, through the host as the page asks for them.
    [Collection("App")]
    public class SettingsAndReportsTests
    {
        /// <summary>
        /// Account the demo connections sign in with; the session log test expects its userId
        /// u-1001 in the posted log.
        /// </summary>
        private const string Account = "{\"shopName\":\"Main Street Garage\",\"userId\":\"u-1001\",\"siteId\":\"s-17\"}";
        /// <summary>
        /// Shop profile set before each report; the restart test reads its siteName back.
        /// </summary>
        private const string Profile = "{\"userSiteDetails\":{\"siteName\":\"Main Street Garage\",\"addressLine1\":\"1 Main St\",\"city\":\"Springfield\",\"stateCd\":\"IL\",\"zipCode\":\"62701\"}}";
        /// <summary>
        /// Start of the line the host prints when a file goes to the viewer; the trailing space is
        /// part of it, so Substring of its length leaves just the path.
        /// </summary>
        private const string FilePrinted = "file application/pdf ";

        private readonly AppFixture app;

        public SettingsAndReportsTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Resolved from DependencyService on each use; the new DataMngr() calls elsewhere are
        /// separate instances that read the stored data the way the app does after a restart.
        /// </summary>
        private static DataMngr DataMngr => DependencyService.Get<DataMngr>();

        [Fact]
        public async Task AccountInfo_SetIsAnswered_AndReadAgainAfterARestartForTheSessionLog()
        {
            await Call("settings", "mod_set_account_info", Account);

            Assert.Equal("u-1001", (string)(await Call("settings", "mod_get_account_info"))["Data"]["userId"]);
            // A fresh DataMngr has to load the account first before InitializeSessionLogRecord can
            // copy the shop name into a new session log.
            var restarted = new DataMngr();
            await restarted.GetAccountInformationJsonAsync();
            Assert.Equal("Main Street Garage", restarted.InitializeSessionLogRecord().sessionLog.shopname);
        }

        [Fact]
        public async Task ClearAccountInfo_LeavesNoAccount()
        {
            await Call("settings", "mod_set_account_info", Account);

            await Call("settings", "mod_clear_account_info");

            // After clearing, Data is a JSON null, not a missing or empty value.
            Assert.Equal(JTokenType.Null, (await Call("settings", "mod_get_account_info"))["Data"].Type);
        }

        [Fact]
        public async Task UserProfile_SetIsAnswered_AndKeptAfterARestart()
        {
            await Call("settings", "mod_set_user_profile", Profile);

            Assert.Equal("Springfield", (string)(await Call("settings", "mod_get_user_profile"))["Data"]["userSiteDetails"]["city"]);
            var restarted = new DataMngr();
            // The fresh instance loads the stored profile before UserProfile is read, which shows
            // the profile was persisted.
            await restarted.GetUserProfileJsonAsync();
            Assert.Equal("Main Street Garage", restarted.UserProfile.userSiteDetails.siteName);
        }

        [Fact]
        public async Task GetUserProfile_WhenNoneIsStored_AnswersNoData()
        {
            // Setting a null profile leaves none stored, so the get that follows answers a JSON
            // null.
            await Call("settings", "mod_set_user_profile", null);

            Assert.Equal(JTokenType.Null, (await Call("settings", "mod_get_user_profile"))["Data"].Type);
        }

        [Fact]
        public async Task PreviousVehicleList_SetIsAnswered()
        {
            await Call("settings", "mod_set_previous_vehicle_list", "[{\"vin\":\"1FTFW1ET5DFC10312\"}]");

            // The list comes back as the JSON array that was set, so element 0 holds the VIN.
            Assert.Equal("1FTFW1ET5DFC10312", (string)(await Call("settings", "mod_get_previous_vehicle_list"))["Data"][0]["vin"]);
        }

        [Fact]
        public async Task DiagnosticsSettings_SetAndConnectionMode_AreAnsweredAndKept()
        {
            // The finally puts back English units with demo devices shown, so tests that follow
            // see the usual settings.
            try
            {
                await Call("settings", "mod_set_diagnostics_settings", "{\"showDemoDevices\":true,\"parameterUnits\":\"Metric\"}");
                // This call also carries parameterUnits English, yet Metric is read back below:
                // only isManualScanEnabled is taken from the connection mode.
                await Call("settings", "mod_set_diagnostics_connection_mode", "{\"isManualScanEnabled\":true,\"parameterUnits\":\"English\"}");

                JToken settings = (await Call("settings", "mod_get_diagnostics_settings"))["Data"];
                Assert.Equal("Metric", (string)settings["parameterUnits"]);
                Assert.True((bool)settings["isManualScanEnabled"]);
                // A new DataMngr reads Metric, so the units were persisted.
                Assert.Equal("Metric", new DataMngr().DiagnosticSettings.parameterUnits);
            }
            finally
            {
                await Call("settings", "mod_set_diagnostics_settings", "{\"showDemoDevices\":true,\"parameterUnits\":\"English\"}");
            }
        }

        [Fact]
        public async Task ReadCodesAndMil_StoresTheScan_PostedAndRemovedById()
        {
            await ConnectDemoVehicle();
            // Vehicle-wide codes, then the MIL. The stored count is taken after both, so removing
            // one record must lower it by exactly one.
            await Call("vcomm", "vcomm_read_dtc_information", "{\"isVehicleWideScan\":true}");
            await Call("vcomm", "vcomm_read_mil_information");
            int stored = (int)(await Call("settings", "mod_get_num_stored_dtc_records"))["Data"];

            // The answer comes back under vcomm_post_saved_dtc_scan_record_event, so that event
            // name is what the call waits for; its Data is the record that was posted.
            JToken record = (await Call("settings", "mod_post_stored_dtc_records", "", "vcomm_post_saved_dtc_scan_record_event"))["Data"];
            await app.Send("settings", "mod_remove_stored_dtc_record", (string)record["scanId"]);

            Assert.Equal("read codes", (string)record["eventName"]);
            Assert.Equal("1FTFW1ET5DFC10312", (string)record["vin"]);
            // P0420 is among the codes the demo vehicle reports.
            Assert.Contains("P0420", record["systems"][0]["troubleCodes"].Select(code => (string)code["troubleCode"]["code"]));
            Assert.Equal(stored - 1, (int)(await Call("settings", "mod_get_num_stored_dtc_records"))["Data"]);
        }

        [Fact]
        public async Task ClearCodes_StoresAClearCodesScan()
        {
            await ConnectDemoVehicle();
            // The clear request carries the JSON literal null as its data.
            await Call("vcomm", "vcomm_clear_dtc_information", "null");

            JToken record = (await Call("settings", "mod_post_stored_dtc_records", "", "vcomm_post_saved_dtc_scan_record_event"))["Data"];

            Assert.Equal("clear codes", (string)record["eventName"]);
            Assert.Equal("Vehicle Wide", (string)record["scanType"]);
            // Removed after the checks, so a failing assertion leaves this record stored.
            await app.Send("settings", "mod_remove_stored_dtc_record", (string)record["scanId"]);
        }

        [Fact]
        public async Task StoredRecord_IsReadBackAsTheKindItsEventNameNames_AndRemovedOnlyByItsOwnId()
        {
            // 12 is a prefix of 1234. Removing 12 counts one record and 1234 is still peeked after
            // it, which shows ids are matched whole.
            var codes = new JsonTroubleCodeScanRecord { scanId = 1234, vin = "V" };
            var clear = new JsonClearCodesScanRecord { scanId = 12, vin = "V" };
            await DataMngr.AddDtcScanRecord(codes);
            await DataMngr.AddDtcScanRecord(clear);

            // The record added last is peeked first and comes back as the clear-codes type.
            Assert.IsType<JsonClearCodesScanRecord>(DataMngr.PeakNextDtcScanRecord());
            // RemoveDtcScanRecordByScanId answers how many records it removed.
            Assert.Equal(1, await DataMngr.RemoveDtcScanRecordByScanId(12));
            Assert.IsType<JsonTroubleCodeScanRecord>(DataMngr.PeakNextDtcScanRecord());
            Assert.Equal(1, await DataMngr.RemoveDtcScanRecordByScanId(1234));
        }

        [Fact]
        public async Task PeekNextStoredRecord_WhenNoneIsStored_GivesNone()
        {
            // Drains the store: each peeked record is removed by its id until peek gives something
            // that is not a JsonScanRecord.
            while (DataMngr.PeakNextDtcScanRecord() is JsonScanRecord record)
            {
                await DataMngr.RemoveDtcScanRecordByScanId(record.scanId);
            }

            Assert.Null(DataMngr.PeakNextDtcScanRecord());
        }

        [Fact]
        public async Task SessionLogs_AConnectionStoresOne_RemovingOnePostsTheNext()
        {
            // Two connect and disconnect rounds leave at least two session logs, one to remove and
            // one to be posted next.
            for (int i = 0; i < 2; i++)
            {
                await ConnectDemo();
                await app.Send("device_and_connection", "conn_disconnect_device", string.Empty);
            }
            // The two newest records, by index from the end.
            SessionLogRecord first = DataMngr.SessionLogRecords[^2], last = DataMngr.SessionLogRecords[^1];

            // Removing the older log answers under vcomm_post_session_log_event with the record
            // that is now posted, which is expected to be the newer one.
            JToken posted = (await Call("settings", "mod_remove_stored_session_log_record", first.sessionLogId.ToString(), "vcomm_post_session_log_event"))["Data"];

            Assert.Equal(last.sessionLogId, (long)posted["sessionLogId"]);
            Assert.Equal("u-1001", (string)posted["sessionLog"]["userId"]);
            Assert.DoesNotContain(first, DataMngr.SessionLogRecords);
        }

        [Fact]
        public async Task CreatePdfScanReport_SavesAPdfToDtcScanReports_AndHandsItToTheViewer()
        {
            string path = await CreateReport("Created");

            // The name is the vehicle description, the title and the event time as year-month-day
            // with underscores for colons: 25/12/2023 14:30:00 becomes 2023-12-25 14_30_00.
            Assert.Equal("2023 Test Vehicle Created 2023-12-25 14_30_00.pdf", Path.GetFileName(path));
            Assert.Equal("DtcScanReports", Path.GetFileName(Path.GetDirectoryName(path)));
            // Files written as PDFs start with the %PDF header.
            Assert.StartsWith("%PDF", File.ReadAllText(path));
        }

        [Fact]
        public async Task GetPdfScanReport_AnswersItsNameAndBytes_WithoutDataShowsTheErrorOnly()
        {
            JToken pdf = (await Call("settings", "mod_get_pdf_scan_report", Report("Got", 1)))["Data"];

            Assert.Equal("2023 Test Vehicle Got 2023-12-25 14_30_00.pdf", (string)pdf["fileName"]);
            // fileData is the report's bytes in base64, decoded here to check the header.
            Assert.StartsWith("%PDF", System.Text.Encoding.ASCII.GetString(Convert.FromBase64String((string)pdf["fileData"])));

            // The count is taken first: an empty request must show a message box titled Error
            // Creating Scan Report without adding to app.Errors.
            int errors = app.Errors.Count;
            await app.Send("settings", "mod_get_pdf_scan_report", string.Empty);
            Assert.Equal("Error Creating Scan Report", (string)JObject.Parse(await app.WaitFor("vcomm_message_box_event"))["Data"]["title"]);
            Assert.Equal(errors, app.Errors.Count);
        }

        [Fact]
        public async Task GetPdfScanReport_OnAPhoneWithAnotherCalendar_ReadsTheEventTimeAsWritten()
        {
            CultureInfo culture = CultureInfo.CurrentCulture;
            // The default calendar for ar-SA is not Gregorian, so a culture-dependent parse of the
            // day-first time would give another date; the expected name shows the time is read as
            // written.
            CultureInfo.CurrentCulture = new CultureInfo("ar-SA");
            try
            {
                Assert.Equal("2023 Test Vehicle Hijri 2023-12-25 14_30_00.pdf", (string)(await Call("settings", "mod_get_pdf_scan_report", Report("Hijri", 1)))["Data"]["fileName"]);
            }
            finally
            {
                // Restored even if the call fails, so later tests run under the original culture.
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public async Task ReturnPdfScanReportInfo_ListsTheSavedReports()
        {
            string path = await CreateReport("Listed");

            // The listing answers an array of saved report paths; the new report's path must be
            // among them.
            Assert.Contains(path, (await Call("data_manager", "mod_return_pdf_scan_report_info"))["Data"].Values<string>());
        }

        [Fact]
        public async Task DisplayPdfScanReport_OpensTheListedReportInTheViewer()
        {
            string path = await CreateReport("Displayed");
            // Counting the printed lines first lets the check look only at lines printed after
            // this call.
            int printed = app.Lines.Count;

            Assert.True((bool)(await Call("data_manager", "mod_display_pdf_scan_report", path))["Result"]);
            Assert.Contains(FilePrinted + path, app.Lines.Skip(printed));
        }

        [Fact]
        public async Task OpenPdfScanReport_OpensTheReportByItsName()
        {
            string path = await CreateReport("Opened");
            int printed = app.Lines.Count;

            // Only the file name is sent; the printed line shows the host found the report and
            // gave the viewer its full path.
            await app.Send("settings", "mod_open_pdf_scan_report", Path.GetFileName(path));

            Assert.Contains(FilePrinted + path, app.Lines.Skip(printed));
        }

        [Fact]
        public async Task AReportSavedUnderANameWithoutItsExtension_OpensByThatName()
        {
            IResources resources = DependencyService.Get<IResources>();
            // Saved without the .pdf extension; the printed path below shows the file is Unnamed
            // report.pdf under DtcScanReports, found again by the bare name.
            await resources.SaveAsync("Unnamed report", "application/pdf", new MemoryStream(System.Text.Encoding.ASCII.GetBytes("%PDF-1.4")));
            int printed = app.Lines.Count;

            await resources.OpenAsync("Unnamed report", "application/pdf");

            Assert.Contains(app.Lines.Skip(printed), line => line.StartsWith(FilePrinted) && line.EndsWith(Path.Combine("DtcScanReports", "Unnamed report.pdf")));
        }

        [Fact]
        public async Task ReturnPdfScanReport_AnswersItAsBase64()
        {
            string path = await CreateReport("Returned");

            JObject answer = await Call("data_manager", "mod_return_pdf_scan_report", path);

            // The base64 answer decodes to exactly the bytes on disk.
            Assert.Equal(File.ReadAllBytes(path), Convert.FromBase64String((string)answer["Data"]));
        }

        [Fact]
        public async Task DeletePdfScanReport_DeletesIt()
        {
            string path = await CreateReport("Deleted");

            Assert.True((bool)(await Call("data_manager", "mod_delete_pdf_scan_report", path))["Result"]);
            // The call answers Result true and the file is gone from disk.
            Assert.False(File.Exists(path));
        }

        [Fact]
        public async Task DisplayOrDelete_AReportThatDoesNotExist_AnswersTheError()
        {
            // A file name in the real reports folder that no report was saved under.
            string path = Path.Combine(Path.GetDirectoryName(await CreateReport("Missing")), "none.pdf");

            JObject display = await Call("data_manager", "mod_display_pdf_scan_report", path);
            JObject delete = await Call("data_manager", "mod_delete_pdf_scan_report", path);

            // The two handlers word the error differently: display gives the file name with File
            // does not exist, while delete gives File not found with the full path and Result
            // false.
            Assert.Equal("none.pdf: File does not exist", (string)display["ErrorMessage"]);
            Assert.Equal("File not found " + path, (string)delete["ErrorMessage"]);
            Assert.False((bool)delete["Result"]);
        }

        [Fact]
        public async Task OpenPdfScanReport_AReportThatDoesNotExist_ShowsTheError()
        {
            // twice: before and after the read permission is granted
            for (int i = 0; i < 2; i++)
            {
                await app.Send("settings", "mod_open_pdf_scan_report", "none.pdf");
                // Both rounds must show the same message box text.
                Assert.Equal("none.pdf: File does not exist", (string)JObject.Parse(await app.WaitFor("vcomm_message_box_event"))["Data"]["message"]);
            }
        }

        [Fact]
        public void ScanReportEventTime_FormattedForTheReport_IsNormalizedBackForThePage()
        {
            // Day-first input comes out year-month-day, 25/12/2023 14:30:00 becoming 2023-12-25
            // 14:30:00, and NormalizeScanReportEventTime turns it back, so the two round-trip.
            string formatted = PdfScanReport.FormatScanReportEventTime("25/12/2023 14:30:00");

            Assert.Equal("2023-12-25 14:30:00", formatted);
            Assert.Equal("25/12/2023 14:30:00", PdfScanReport.NormalizeScanReportEventTime(formatted));
        }

        // A scan as the page sends it for a report: systems with a code and its freeze frame each, notes, freeze frames shown.
        private static string Report(string title, int systems)
        {
            // One freeze frame with two parameters, shared by every code.
            var freezeFrame = new JObject { ["title"] = "Freeze Frame", ["parameterList"] = new JArray(new JObject { ["name"] = "Engine RPM", ["value"] = "850 rpm" }, new JObject { ["name"] = "Coolant Temperature", ["value"] = "90 C" }) };
            // The same code is put into each system three times, so every system lists P0420
            // thrice with its freeze frame.
            var code = new JObject { ["troubleCode"] = new JObject { ["code"] = "P0420", ["description"] = "Catalyst System Efficiency Below Threshold (Bank 1)", ["status"] = "Stored" }, ["freezeFrames"] = new JArray(freezeFrame) };
            // The eventTime is day-first as the page sends it; systems sets how many entries named
            // System 0, System 1 and so on are built.
            return new JObject
            {
                ["eventName"] = "read codes", ["eventTime"] = "25/12/2023 14:30:00", ["vin"] = "1FTFW1ET5DFC10312", ["title"] = title, ["vehicleDescription"] = "2023 Test Vehicle",
                ["notes"] = "Light on after refuelling.", ["showFF"] = true, ["milValues"] = new JObject { ["milStatus"] = "On", ["milInformation"] = new JArray() },
                ["systems"] = new JArray(Enumerable.Range(0, systems).Select(i => new JObject { ["systemName"] = "System " + i, ["troubleCodes"] = new JArray(code, code, code) })),
            }.ToString();
        }

        // Creates the report as the page does (the shop's profile set) and returns the file the app handed to the viewer.
        private async Task<string> CreateReport(string title)
        {
            await Call("settings", "mod_set_user_profile", Profile);
            await app.Send("settings", "mod_create_pdf_scan_report", Report(title, 1));
            // Takes the last printed viewer line that contains the title. The titles differ across
            // these tests, so the path of another test's report is not picked.
            return app.Lines.Last(line => line.StartsWith(FilePrinted, StringComparison.Ordinal) && line.Contains(title)).Substring(FilePrinted.Length);
        }

        private async Task ConnectDemo()
        {
            await Call("settings", "mod_set_account_info", Account);
            await Call("settings", "mod_set_diagnostics_settings", "{\"showDemoDevices\":true,\"parameterUnits\":\"English\"}");
            // Connects the first demo device JavaScriptHandle lists, sent as its JSON.
            await Call("device_and_connection", "conn_connect_device", JavaScriptHandle.GetDemoDevices()[0].ToJson());
        }

        private async Task ConnectDemoVehicle()
        {
            await ConnectDemo();
            // The make is selected and then the VIN set, so scans have a vehicle to read.
            await Call("vehicle_identification", "vcomm_select_make", "Generic OBD-II");
            await Call("vehicle_identification", "vcomm_set_vin", "1FTFW1ET5DFC10312");
        }

        private async Task<JObject> Call(string eventType, string eventName, string data = "", string answerEventName = null)
        {
            // answerEventName, when given, names the event the answer comes back under instead of
            // the request's own.
            return JObject.Parse(await app.Call(eventType, eventName, data, answerEventName));
        }
    }
}
