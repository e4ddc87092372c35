/*
 * Checks OBD-II conversion rules, bus settings, request mode bytes, parameter metadata and two
 * response parsers by calling the library directly with fixed inputs. The only shared state is the
 * static ObdPid1DSupported flag, which one test sets and then puts back.
 */
using System.Linq;
using VehicleDiagnostics.Diag;
using VehicleDiagnostics.Diag.Obd2;
using VehicleDiagnostics.Services.DiagServices.Obd;
using Xunit;

namespace JalvoRix.Tests
{
    public class CoreRulesTests
    {
        /// <summary>
        /// Each case expects the top two bits of the first hex digit to choose the letter and its
        /// low two bits to become the first digit. For example, "9" is 1001: 10 gives B and 01
        /// gives 1, so the result is B1A01.
        /// </summary>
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
        public void J1979_TwoAndFourByteValues_AreReadHighByteFirst()
        {
            // Read high byte first, bytes 0-1 (0x01,0x00) give 256 and bytes 2-3 (0x00,0x50) give
            // 80, while bytes 0-3 together give 0x01000050, which is 16777296.
            var data = new byte[] { 0x01, 0x00, 0x00, 0x50, 0x00, 0x00, 0x00, 0x00 };

            Assert.Equal(new[] { "256", "80" }, J1979Conversions.ParseNOxSensor(0x03, data));
            Assert.Equal(new[] { "3.2", "1" }, J1979Conversions.ParseParticularMatter(0x03, data));
            Assert.Equal(new[] { "16777296", "0" }, J1979Conversions.ParseTimeSet(0x03, data, 2));
        }

        [Fact]
        public void J1850_PwmRuns41600BaudOnPins2And10_VpwRuns10400OnPin2()
        {
            Assert.Equal((BusProtocol.BaudRate.BR_41600, BusProtocol.BusPin.J1962_PINS_2_10), (BusProtocol.J1850_PWM.Baud, BusProtocol.J1850_PWM.Pins));
            Assert.Equal((BusProtocol.BaudRate.BR_10400, BusProtocol.BusPin.J1962_PIN_2), (BusProtocol.J1850_VPW.Baud, BusProtocol.J1850_VPW.Pins));
        }

        [Fact]
        public void PermanentCodesRequest_IsMode0A()
        {
            var request = new PermanentCodesCommand();

            Assert.Equal(("0a", "4a"), (request.CommandJson, request.Command));
        }

        [Fact]
        public void GetParamInfo_KeepsTheParametersNameRangeAndGraphScaling()
        {
            ParameterInfo rpm = J1979Parameters.GetParamInfo(0x0C);

            Assert.Equal(("Engine RPM", 0.0, 8500.0, 1000.0), (rpm.FullName, rpm.MinValue, rpm.MaxValue, rpm.GraphScaling));
        }

        [Theory]
        [InlineData(0x06)]
        [InlineData(0x55)]
        public void FuelTrim_OneDataByteWithPid1DSupported_ReadsItAndAnswersTheOtherBankNotSupported(byte pid)
        {
            bool pid1DSupported = J1979Parameters.ObdPid1DSupported;
            // The one data byte 0xA0 is 160, and (160 - 128) * 100 / 128 gives 25. The static flag
            // is restored before the assertion so that later tests see its old value.
            var service = new ReadCurrentPowertrainDataService(0x01, pid) { Response = "41" + pid.ToString("X2") + "A0" };
            J1979Parameters.ObdPid1DSupported = true;

            service.ProcessResponse();

            J1979Parameters.ObdPid1DSupported = pid1DSupported;

            Assert.Equal(new[] { "25", "Not Supported" }, service.ConvertedResponse.Select(value => value.text));
        }

        [Fact]
        public void SupportedIds_AControlUnitAnsweringNegativelyFirst_KeepsTheOthersIds()
        {
            // The colon separates two answers: a negative 7F reply, then 0x88 (10001000), whose
            // set bits stand for ids 1 and 5.
            var service = new ReadObdSupportedIdsService(0x01, 0x00) { Response = "7F0112:410088000000" };

            service.ProcessResponse();

            Assert.Equal(new ushort[] { 1, 5 }, service.ConvertedResponse.OrderBy(id => id));
        }
    }
}
