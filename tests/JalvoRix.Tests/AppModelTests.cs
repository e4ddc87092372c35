using JalvoRix.JSCOM;
using Newtonsoft.Json.Linq;
using Xunit;

namespace JalvoRix.Tests
{
    public class AppModelTests
    {
        [Fact]
        public void ResponseString_SendsJsonDataAsJson_AndOtherDataAsString()
        {
            var withJson = JObject.Parse(JavaScriptHandle.GetResponseString(new JsonResponse("{\"vin\":\"1FTFW1ET5DFC10312\"}")));
            var withText = JObject.Parse(JavaScriptHandle.GetResponseString(new JsonResponse(0) { Data = "VIN not read" }));

            Assert.True((bool)withJson["Result"]);
            Assert.Equal("1FTFW1ET5DFC10312", (string)withJson["Data"]["vin"]);
            Assert.Equal("VIN not read", (string)withText["Data"]);
        }
    }
}
