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
    }
}
