using System.Linq;
using VehicleDiagnostics;
using VehicleDiagnostics.DemoDevice;
using VehicleDiagnostics.Diag.Obd2;
using Xunit;

namespace JalvoRix.Tests
{
    public class CoreRulesTests
    {
        [Theory]
        [InlineData("0420", "P0420")]
        [InlineData("4035", "C0035")]
        [InlineData("C100", "U0100")]
        [InlineData("9A01", "B1A01")]
        public void J2012_DtcNumber_GetsItsSystemLetter(string raw, string expected)
        {
            Assert.Equal(expected, J2012Conversions.ParseDtcNumber(raw));
        }

        [Fact]
        public void DemoVehicle_VehicleWideScan_ListsEachSystem_AndClearAllEmptiesThem()
        {
            var chevy = new DemoChevyVehicle();
            chevy.SetSystemDiagInfo(DemoVehicleData.GENERIC_POWERTRAIN);

            var systemCodes = chevy.GetTroubleCodeInformation(new ScanningOptions { isVehicleWideScan = false });
            var allCodes = chevy.GetTroubleCodeInformation(new ScanningOptions { isVehicleWideScan = true });

            Assert.Single(systemCodes);
            Assert.Equal(2, systemCodes[0].troubleCodes.Count);
            Assert.Contains(allCodes, s => s.systemName == "Electronic Brake Control Module" && s.troubleCodes.Count == 2);

            chevy.ClearTroubleCodes(true);
            Assert.All(chevy.GetTroubleCodeInformation(new ScanningOptions { isVehicleWideScan = true }), s => Assert.Empty(s.troubleCodes));
        }
    }
}
