/*
 * Checks two conversions that need no running app: how JavaScriptHandle.GetResponseString writes a
 * JsonResponse for the page, and how Export.BuildScanReportHtml turns a serialized scan record and
 * a user profile into report HTML.
 */
using System.Collections.Generic;
using JalvoRix.JSCOM;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalvoRix.Tests
{
    public class AppModelTests
    {
        [Fact]
        public void ResponseString_SendsJsonDataAsJson_AndOtherDataAsString()
        {
            // A response built from a JSON string keeps its Data as a nested object, so its fields
            // can be read as ["Data"]["vin"]; a response whose Data is set to plain text gets it
            // back as a JSON string.
            var withJson = JObject.Parse(JavaScriptHandle.GetResponseString(new JsonResponse("{\"vin\":\"1FTFW1ET5DFC10312\"}")));
            var withText = JObject.Parse(JavaScriptHandle.GetResponseString(new JsonResponse(0) { Data = "VIN not read" }));

            Assert.True((bool)withJson["Result"]);
            Assert.Equal("1FTFW1ET5DFC10312", (string)withJson["Data"]["vin"]);
            Assert.Equal("VIN not read", (string)withText["Data"]);
        }

        [Fact]
        public void ScanReportHtml_ShowsTheScanDateAndTime()
        {
            var record = new JsonTroubleCodeScanRecord { eventTime = "14/03/2024 09:30:00", scanType = "Vehicle Wide" };

            // The report takes all of its inputs as strings by key: "codes" is the record
            // serialized to JSON, "userProfile" is JSON text, and "showFF" is the text "false".
            string html = Export.BuildScanReportHtml(new Dictionary<string, string>
            {
                ["codes"] = JsonConvert.SerializeObject(record), ["userProfile"] = "{\"shopName\":\"Main Street Garage\"}", ["showFF"] = "false"
            });

            Assert.Contains("14/03/2024 09:30:00", html);
        }
    }
}
