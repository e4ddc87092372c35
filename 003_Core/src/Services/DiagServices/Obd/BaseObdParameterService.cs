/*
 * Builds an OBD request from a mode byte, a PID and an optional sub function byte, sorts the reply
 * into positive, negative or invalid, and turns the data bytes of a reply into sensor update
 * entries. Both constructors store the identifiers, work out where data starts in the reply and
 * build the ObdCommand from the same values. ValidateVcommResponse chooses a stricter check when a
 * sub function was sent. ParseObdParameter is a helper for derived classes: it switches on the
 * PID, reads bytes from the data start index and passes them to the J1979Conversions helpers,
 * adding extra entries keyed PID plus multiples of 0x100 when one PID carries several values.
 */
using System.Collections.Generic;
using System.Globalization;
using VehicleDiagnostics.Diag.Obd2;
using static VehicleDiagnostics.Diag.Obd2.J1979Conversions;
using static JalvoRix.Shared.Util.Conversion;

namespace VehicleDiagnostics.Services.DiagServices.Obd
{
    using System;
    using JalvoRix.Shared;

    /// <summary>
    /// Obd Request base parameter service class
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class BaseObdParameterService<T> : BaseObdService<T> where T : class
    {
        /// <summary>
        /// Gets  the OBD PID number for this parameter service
        /// </summary>
        public byte PidNumber { get; protected set; }

        /// <summary>
        /// Gets  current sub function for OBD request
        /// </summary>
        public byte? SubFunction { get; protected set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseObdParameterService{T}"/> class.
        /// </summary>
        /// <param name="mode">OBD Mode Byte</param>
        /// <param name="pidNumber">OBD Pid Number</param>
        /// <param name="subFunction">nullable sub function for request</param>
        /// <param name="logger">generic log</param>
        public BaseObdParameterService(byte mode, byte pidNumber, byte? subFunction, ILogger logger = null)
        {
            this.PidNumber = pidNumber;
            // Mode is assigned here because this overload passes nothing to the base constructor;
            // the timeout overload hands the mode to the base call instead.
            this.Mode = mode;
            this.SubFunction = subFunction;

            // A reply echoes the mode (with the DDC flag) in byte 0 and the PID in byte 1,
            // followed by the sub function in byte 2 when one was sent, so data starts at index 2
            // without a sub function and at index 3 with one.
            this._startDataIndex = subFunction == null ? 2 : 3;

            Logger = logger;

            // Built last so the command uses the same mode, PID and sub function that validation
            // and parsing later compare against.
            this.Command = new ObdCommand(mode, this.PidNumber, subFunction);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BaseObdParameterService{T}"/> class.
        /// </summary>
        /// <param name="mode">OBD Mode Byte</param>
        /// <param name="pidNumber">OBD Pid Number</param>
        /// <param name="subFunction">nullable sub function for request</param>
        /// <param name="logger">generic log</param>
        /// <param name="timeout">request timeout</param>
        public BaseObdParameterService(byte mode, byte pidNumber, byte? subFunction, ILogger logger, int timeout = 6000)
            : base(mode, null, timeout)
        {
            // Called with four arguments, C# picks the other overload, because it needs no default
            // filled in; this one is reached only when a timeout is passed explicitly, as
            // ReadObdSupportedIdsService and ReadObdVinService do with 6000.
            this.PidNumber = pidNumber;
            this.SubFunction = subFunction;
            this.Logger = logger;
            // Same rule as the other overload: 2 without a sub function, 3 with one.
            this._startDataIndex = subFunction == null ? 2 : 3;
            
            this.Command = new ObdCommand(mode, this.PidNumber, subFunction);
        }

        #region Overridden Methods

        /// <summary>
        /// Validates the vcomm response.
        /// </summary>
        /// <param name="vcommResponse">vcomm response</param>
        protected override void ValidateVcommResponse(VcommResponse vcommResponse)
        {
            // A request without a sub function is matched on mode and PID only; with one, the
            // echoed sub function byte must match too.
            if (this.SubFunction == null)
            {
                this.ValidateVcommParameterResponse(vcommResponse);
                return;
            }

            this.ValidateVcommParameterResponseWithSubfunction(vcommResponse);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Basic Vcomm response validation logic
        /// </summary>
        /// <param name="vcommResponse">vcomm response</param>
        private void ValidateVcommParameterResponse(VcommResponse vcommResponse)
        {
            // Positive when byte 0 equals the DDC flag OR'd with the request mode and byte 1
            // equals the PID. A two-byte reply passes this test while carrying no data, so the
            // parsing code, which reads from index 2 onward, finds nothing there.
            if (vcommResponse.DataBytes.Length >= 2 && vcommResponse.DataBytes[0] == ((byte)ObdCommand.EObdProccessingSequence.DDC | this.Mode) && vcommResponse.DataBytes[1] == this.PidNumber)
            {
                vcommResponse.ResponseType = ResponseType.PositiveResponse;
            }
            else if (vcommResponse.DataBytes.Length >= 3 && vcommResponse.DataBytes[0] == (byte)ObdCommand.EObdProccessingSequence.EDC && vcommResponse.DataBytes[1] == this.Mode)
            {
                // A negative reply needs three bytes: the EDC marker, the echoed request mode
                // (without the DDC flag) and the negative response code.
                vcommResponse.ResponseType = ResponseType.NegativeResponse;
                // The third byte is kept so callers can see why the request was refused.
                vcommResponse.NegativeResponseCode = vcommResponse.DataBytes[2];
            }
            else
            {
                // Any other reply, including an empty one or one whose mode or PID echo does not
                // match, is marked invalid.
                vcommResponse.ResponseType = ResponseType.InvalidResponse;
            }
        }

        /// <summary>
        /// Parameter response validation logic with partial find support
        /// </summary>
        /// <param name="vcommResponse">vcomm response</param>
        private void ValidateVcommParameterResponseWithSubfunction(VcommResponse vcommResponse)
        {
            // Same header test as the plain case, but at least three bytes are required because
            // byte 2 must echo the sub function.
            if (vcommResponse.DataBytes.Length >= 3 && vcommResponse.DataBytes[0] == ((byte)ObdCommand.EObdProccessingSequence.DDC | this.Mode) && vcommResponse.DataBytes[1] == this.PidNumber)
            {
                // If the header matches but the sub function differs, the method does not return
                // here and falls through to the negative check below, where byte 0 is not the EDC
                // marker, so the reply ends up invalid.
                if (vcommResponse.DataBytes[2] == this.SubFunction.Value)
                {
                    vcommResponse.ResponseType = ResponseType.PositiveResponse;
                    return;
                }
            }

            // Reached both for replies that never matched the positive header and for those with
            // the wrong sub function.
            if (vcommResponse.DataBytes.Length >= 3 && vcommResponse.DataBytes[0] == (byte)ObdCommand.EObdProccessingSequence.EDC && vcommResponse.DataBytes[1] == this.Mode)
            {
                vcommResponse.ResponseType = ResponseType.NegativeResponse;
                vcommResponse.NegativeResponseCode = vcommResponse.DataBytes[2];
            }
            else
            {
                vcommResponse.ResponseType = ResponseType.InvalidResponse;
            }
        }

        /// <summary>
        /// Converts the vcomm response.
        /// </summary>
        protected override void ConvertResponse()
        {
        }

        /// <summary>
        /// Converts the vcomm response.
        /// </summary>
        protected List<JsonSensorUpdate> ParseObdParameter(VcommResponse vcommResponse)
        {
            // The list starts empty and is returned as it stands when parsing throws, so callers
            // get whatever entries were added before the failure.
            var jsonSensorUpdates = new List<JsonSensorUpdate>();

            // Every case indexes DataBytes directly with no length check, so a short reply throws
            // IndexOutOfRangeException, which the empty catch below absorbs.
            try
            {
                // Each case reads its data from _startDataIndex; number holds the numeric value
                // and text a display string, usually the same number formatted.
                switch (this.PidNumber)
                {
                    case 0x01:
                        // The raw first data byte is kept as the number, and its top bit alone
                        // sets the text: 0x83 has bit 0x80 set and gives "MIL On", while 0x03
                        // gives "MIL Off".
                        jsonSensorUpdates.Add(new JsonSensorUpdate((ushort)this.PidNumber)
                        {
                            number = (double)vcommResponse.DataBytes[this._startDataIndex],
                            text = ((vcommResponse.DataBytes[this._startDataIndex] & 0x80) == 0x80) ? "MIL On" : "MIL Off"
                        });
                        break;

                    case 0x02:
                        var update = new JsonSensorUpdate((ushort)this.PidNumber);
                        // Unlike the other cases this reads the hex Response string, taking each
                        // byte as two characters, so the byte index is doubled; with data at index
                        // 2 the four characters from offset 4 cover the two data bytes.
                        string dataString = vcommResponse.Response.Substring(this._startDataIndex * 2, 4);

                        update.text = J2012Conversions.ParseDtcNumber(dataString);
                        // The number is those same four hex digits read as an integer, so "0133"
                        // gives 307.
                        update.number = int.Parse(dataString, NumberStyles.HexNumber);

                        jsonSensorUpdates.Add(update);
                        break;

                    case 0x03:
                        var jValue = new JsonSensorUpdate((ushort)this.PidNumber);
                        // The second data byte goes into a separate entry keyed PID + 0x100, here
                        // 0x103, both decoded by the same fuel system status helper.
                        var sevValueA = new JsonSensorUpdate((ushort)(this.PidNumber + 0x100));

                        jValue.text = J1979Conversions.ParseFuelSystemStatusSEV(vcommResponse.DataBytes[this._startDataIndex]);
                        jValue.number = (double)vcommResponse.DataBytes[this._startDataIndex];

                        sevValueA.text = J1979Conversions.ParseFuelSystemStatusSEV(vcommResponse.DataBytes[this._startDataIndex + 1]);
                        sevValueA.number = (double)vcommResponse.DataBytes[this._startDataIndex + 1];

                        jsonSensorUpdates.Add(jValue);
                        jsonSensorUpdates.Add(sevValueA);
                        break;

                    // All PIDs in this group decode a single data byte with the same percent
                    // conversion.
                    case 0x04:
                    case 0x11:

                    case 0x2C:
                    case 0x2E:
                    case 0x2F:
                    case 0x45:
                    case 0x47:
                    case 0x48:
                    case 0x49:
                    case 0x4A:
                    case 0x4B:
                    case 0x4C:
                    case 0x52:
                    case 0x5A:
                    case 0x5B:

                        var jsonValueUpdate = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Rounded to two decimals before the text is built, so number and text
                        // agree.
                        jsonValueUpdate.number = Math.Round((double)J1979Conversions.ParsePercent100(vcommResponse.DataBytes[this._startDataIndex]), 2);
                        // InvariantCulture keeps '.' as the decimal separator whatever the machine
                        // locale is; most other cases go through ConvertNumberToString instead.
                        jsonValueUpdate.text = jsonValueUpdate.number.ToString(CultureInfo.InvariantCulture);
                        jsonSensorUpdates.Add(jsonValueUpdate);
                        break;

                    case 0x05:
                    case 0x0F:
                    case 0x46:
                    case 0x5C:
                    case 0x84:

                        var tempValueUpdate = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Single-byte temperature PIDs share one conversion and are rounded to two
                        // decimals.
                        tempValueUpdate.number = Math.Round((double)J1979Conversions.ParseTemperature(vcommResponse.DataBytes[this._startDataIndex]), 2);
                        tempValueUpdate.text = ConvertNumberToString(tempValueUpdate.number);
                        jsonSensorUpdates.Add(tempValueUpdate);
                        break;

                    case 0x06:
                    case 0x07:
                    case 0x08:
                    case 0x09:

                        var shortFuelTrimValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // The first data byte is decoded as a signed percentage in the range -100
                        // to 100.
                        shortFuelTrimValue.number = Math.Round((double)J1979Conversions.ParsePercentNegative100To100(vcommResponse.DataBytes[this._startDataIndex]), 2);
                        shortFuelTrimValue.text = ConvertNumberToString(shortFuelTrimValue.number);

                        // The second value is keyed PID + 0x100, so PID 0x06 yields entries 0x06
                        // and 0x106.
                        var altShortFuelTrimValue = new JsonSensorUpdate((ushort)(this.PidNumber + 0x100));

                        // The second byte is decoded only when J1979Parameters reports PID 0x1D
                        // support and the reply holds two data bytes, which with data at index 2
                        // means at least four bytes; otherwise the entry is still added, marked
                        // "Not Supported" with 0.
                        if (J1979Parameters.ObdPid1DSupported && vcommResponse.DataBytes.Length >= this._startDataIndex + 2)
                        {
                            altShortFuelTrimValue.number = Math.Round((double)J1979Conversions.ParsePercentNegative100To100(vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                            altShortFuelTrimValue.text = ConvertNumberToString(altShortFuelTrimValue.number);
                        }
                        else
                        {
                            altShortFuelTrimValue.text = "Not Supported";
                            altShortFuelTrimValue.number = 0.0;
                        }

                        jsonSensorUpdates.Add(shortFuelTrimValue);
                        jsonSensorUpdates.Add(altShortFuelTrimValue);
                        break;

                    case 0x2D:

                        var evapJsonTrimValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Same signed percentage conversion as the fuel trims, but PID 0x2D
                        // produces one entry only.
                        evapJsonTrimValue.number = Math.Round((double)J1979Conversions.ParsePercentNegative100To100(vcommResponse.DataBytes[this._startDataIndex]), 2);
                        evapJsonTrimValue.text = ConvertNumberToString(evapJsonTrimValue.number);
                        jsonSensorUpdates.Add(evapJsonTrimValue);
                        break;

                    case 0x0A:
                        var fuelPressureValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Single-byte fuel pressure conversion, rounded to two decimals.
                        fuelPressureValue.number = Math.Round((double)J1979Conversions.ParseRailPressureGauge(vcommResponse.DataBytes[this._startDataIndex]), 2);
                        fuelPressureValue.text = ConvertNumberToString(fuelPressureValue.number);
                        jsonSensorUpdates.Add(fuelPressureValue);
                        break;

                    case 0x0B:
                        var manifoldPressureValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Single-byte intake manifold absolute pressure, rounded to two decimals.
                        manifoldPressureValue.number = Math.Round((double)J1979Conversions.ParseIntakeManifoldAbsPressure(vcommResponse.DataBytes[this._startDataIndex]), 2);
                        manifoldPressureValue.text = ConvertNumberToString(manifoldPressureValue.number);

                        jsonSensorUpdates.Add(manifoldPressureValue);
                        break;

                    case 0x33:
                        var barometricValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Barometric pressure comes from one data byte through its own conversion
                        // helper.
                        barometricValue.number = Math.Round((double)J1979Conversions.ParseBarometricPressure(vcommResponse.DataBytes[this._startDataIndex]), 2);
                        barometricValue.text = ConvertNumberToString(barometricValue.number);

                        jsonSensorUpdates.Add(barometricValue);
                        break;

                    case 0x0C:

                        var engineSpeedValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // The first two data bytes are passed in reply order; the helper combines
                        // them into the engine speed.
                        engineSpeedValue.number = Math.Round((double)J1979Conversions.ParseEngineRpm(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                        engineSpeedValue.text = ConvertNumberToString(engineSpeedValue.number);
                        jsonSensorUpdates.Add(engineSpeedValue);
                        break;

                    case 0x0D:

                        var vehicleSpeedValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Vehicle speed uses a single data byte.
                        vehicleSpeedValue.number = Math.Round((double)J1979Conversions.ParseVehicleSpeed(vcommResponse.DataBytes[this._startDataIndex]), 2);
                        vehicleSpeedValue.text = ConvertNumberToString(vehicleSpeedValue.number);

                        jsonSensorUpdates.Add(vehicleSpeedValue);
                        break;

                    case 0x0E:

                        var timingValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Unlike its neighbours, this case calls the generic
                        // ParseOneByteScaledLinear through a static import, with the scaling
                        // arguments written inline instead of a PID-specific helper.
                        timingValue.number = Math.Round((double)ParseOneByteScaledLinear(vcommResponse.DataBytes[this._startDataIndex], 1f, 2f, -64), 2);
                        timingValue.text = ConvertNumberToString(timingValue.number);

                        jsonSensorUpdates.Add(timingValue);
                        break;

                    case 0x10:

                        var massAirFlowValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Two data bytes in reply order, decoded by the mass air flow helper.
                        massAirFlowValue.number = Math.Round((double)J1979Conversions.ParseMassAirFlowNumber(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                        massAirFlowValue.text = ConvertNumberToString(massAirFlowValue.number);

                        jsonSensorUpdates.Add(massAirFlowValue);
                        break;

                    case 0x12:

                        var airStatusValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // The raw byte is kept as the number, while the text comes from the
                        // commanded air status lookup.
                        airStatusValue.number = (double)vcommResponse.DataBytes[this._startDataIndex];
                        airStatusValue.text = J1979Conversions.ParseCommandedAirStatusSEV(vcommResponse.DataBytes[this._startDataIndex]);

                        jsonSensorUpdates.Add(airStatusValue);
                        break;

                    case 0x13:
                    case 0x1D:
                        var o2SensorValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // J1979Parameters.O2SensorConfig of 0 selects the two-bank wording;
                        // anything else selects four-bank. The byte is appended as two uppercase
                        // hex digits after a literal '$', so 0x33 ends the text with "$33".
                        o2SensorValue.text = J1979Parameters.O2SensorConfig == 0 ? $"O2 Sensor Two Bank Configuration ${vcommResponse.DataBytes[this._startDataIndex]:X2}" : $"O2 Sensor Four Bank Configuration ${vcommResponse.DataBytes[this._startDataIndex]:X2}";
                        o2SensorValue.number = (double)vcommResponse.DataBytes[this._startDataIndex];
                        jsonSensorUpdates.Add(o2SensorValue);
                        break;

                    case 0x14:
                    case 0x15:
                    case 0x16:
                    case 0x17:
                    case 0x18:
                    case 0x19:
                    case 0x1A:
                    case 0x1B:

                        // The voltage stays under the PID and the short term trim goes under PID +
                        // 0x100.
                        var o2SensorVoltageValue = new JsonSensorUpdate((ushort)this.PidNumber);
                        var o2SensorShortTrim = new JsonSensorUpdate((ushort)(this.PidNumber + 0x100));

                        // Voltage is rounded to three decimals, one more than most values here.
                        o2SensorVoltageValue.number = Math.Round((double)J1979Conversions.ParseO2SShortVoltage(vcommResponse.DataBytes[this._startDataIndex]), 3);
                        o2SensorVoltageValue.text = ConvertNumberToString(o2SensorVoltageValue.number);

                        // A second byte of 0xFF is a marker rather than a trim value: the entry
                        // gets number 255 and the text "Not used in calculation" instead of a
                        // percentage.
                        if (vcommResponse.DataBytes[this._startDataIndex + 1] != 0xff)
                        {
                            o2SensorShortTrim.number = Math.Round((double)J1979Conversions.ParsePercentNegative100To100(vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                            o2SensorShortTrim.text = ConvertNumberToString(o2SensorShortTrim.number);
                        }
                        else
                        {
                            o2SensorShortTrim.number = 0xff;
                            o2SensorShortTrim.text = "Not used in calculation";
                        }

                        jsonSensorUpdates.Add(o2SensorVoltageValue);
                        jsonSensorUpdates.Add(o2SensorShortTrim);
                        break;

                    case 0x1C:
                        var emissionValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        emissionValue.number = (double)vcommResponse.DataBytes[this._startDataIndex];
                        // The raw byte is kept as the number and the text comes from the certified
                        // OBD lookup.
                        emissionValue.text = J1979Conversions.ParseCertifiedObdSEV(vcommResponse.DataBytes[this._startDataIndex]);

                        jsonSensorUpdates.Add(emissionValue);
                        break;

                    case 0x1E:
                        var ptoValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        ptoValue.number = (double)vcommResponse.DataBytes[this._startDataIndex];
                        // The PTO status byte is kept raw, with text from its lookup.
                        ptoValue.text = J1979Conversions.ParsePtoSEV(vcommResponse.DataBytes[this._startDataIndex]);

                        jsonSensorUpdates.Add(ptoValue);
                        break;

                    case 0x1F:
                    case 0x4D:
                    case 0x4E:

                        var intValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // The two data bytes are combined into an unsigned 16-bit count with no
                        // scaling or rounding.
                        intValue.number = (double)ConvertBytesToUnsignedShort(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]);
                        intValue.text = ConvertNumberToString(intValue.number);

                        jsonSensorUpdates.Add(intValue);
                        break;

                    case 0x21:
                    case 0x31:

                        var distanceValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Two-byte distance, with invariant culture text like the percent group.
                        distanceValue.number = Math.Round((double)J1979Conversions.ParseTwoByteDistance(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                        distanceValue.text = distanceValue.number.ToString(CultureInfo.InvariantCulture);

                        jsonSensorUpdates.Add(distanceValue);
                        break;

                    case 0x22:
                        var fuelPressure = new JsonSensorUpdate((ushort)this.PidNumber);

                        // PIDs 0x22 and 0x23/0x59 read the same two bytes but use different
                        // pressure helpers.
                        fuelPressure.number = Math.Round((double)J1979Conversions.ParseFuelRailPressure(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                        fuelPressure.text = ConvertNumberToString(fuelPressure.number);
                        jsonSensorUpdates.Add(fuelPressure);
                        break;

                    case 0x23:
                    case 0x59:

                        var railPressure = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Shared by 0x23 and 0x59 through the 10 kPa per bit helper.
                        railPressure.number = Math.Round((double)J1979Conversions.ParseFuelRailPressure10kPaPerBitScaling(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                        railPressure.text = ConvertNumberToString(railPressure.number);

                        jsonSensorUpdates.Add(railPressure);
                        break;

                    case 0x24:
                    case 0x25:
                    case 0x26:
                    case 0x27:
                    case 0x28:
                    case 0x29:
                    case 0x2A:
                    case 0x2B:

                        var o2SensorVoltageValue1 = new JsonSensorUpdate((ushort)this.PidNumber);
                        var o2SensorCurrentValue1 = new JsonSensorUpdate((ushort)(this.PidNumber + 0x100));

                        // These replies carry four data bytes: the equivalence ratio in the first
                        // two and the voltage in the next two.
                        o2SensorVoltageValue1.number = Math.Round((double)J1979Conversions.ParseO2WideVoltage(vcommResponse.DataBytes[this._startDataIndex + 2], vcommResponse.DataBytes[this._startDataIndex + 3]), 3);
                        o2SensorVoltageValue1.text = ConvertNumberToString(o2SensorVoltageValue1.number);

                        o2SensorCurrentValue1.number = Math.Round((double)J1979Conversions.ParseEquivalenceRatio(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 3);
                        o2SensorCurrentValue1.text = ConvertNumberToString(o2SensorCurrentValue1.number);

                        // The ratio entry (PID + 0x100) is added before the voltage entry (PID),
                        // so list order does not follow key order.
                        jsonSensorUpdates.Add(o2SensorCurrentValue1);
                        jsonSensorUpdates.Add(o2SensorVoltageValue1);
                        break;

                    case 0x30:
                        var warmUpsValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Warm-up count is the raw byte with no conversion.
                        warmUpsValue.number = (double)vcommResponse.DataBytes[this._startDataIndex];
                        warmUpsValue.text = ConvertNumberToString(warmUpsValue.number);
                        jsonSensorUpdates.Add(warmUpsValue);
                        break;

                    case 0x32:

                        // Two decimals in metric units and three otherwise, read when each
                        // response is parsed.
                        int decimals = J1979Parameters.IsMetricUnits ? 2 : 3;
                        var evapValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // 0x32 and 0x54 share ParseEvapPressure and differ only in this last
                        // argument, 0.25f here and 1f there.
                        evapValue.number = Math.Round((double)J1979Conversions.ParseEvapPressure(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1], 0.25f), decimals);
                        evapValue.text = ConvertNumberToString(evapValue.number);
                        jsonSensorUpdates.Add(evapValue);
                        break;

                    case 0x34:
                    case 0x35:
                    case 0x36:
                    case 0x37:
                    case 0x38:
                    case 0x39:
                    case 0x3A:
                    case 0x3B:

                        var o2SensorShortTrim2 = new JsonSensorUpdate((ushort)this.PidNumber);
                        var o2SensorCurrentValue2 = new JsonSensorUpdate((ushort)(this.PidNumber + 0x100));

                        // o2SensorShortTrim2 holds the wide-range current from data bytes 3 and 4,
                        // while the ratio comes from bytes 1 and 2, mirroring the 0x24 group.
                        o2SensorShortTrim2.number = Math.Round((double)J1979Conversions.ParseO2WideCurrentNumber(vcommResponse.DataBytes[this._startDataIndex + 2], vcommResponse.DataBytes[this._startDataIndex + 3]), 3);
                        o2SensorShortTrim2.text = ConvertNumberToString(o2SensorShortTrim2.number);

                        o2SensorCurrentValue2.number = Math.Round((double)J1979Conversions.ParseEquivalenceRatio(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 3);
                        o2SensorCurrentValue2.text = ConvertNumberToString(o2SensorCurrentValue2.number);
                        // As in the 0x24 group, the PID + 0x100 entry goes into the list first.
                        jsonSensorUpdates.Add(o2SensorCurrentValue2);
                        jsonSensorUpdates.Add(o2SensorShortTrim2);
                        break;

                    case 0x3C:
                    case 0x3D:
                    case 0x3E:
                    case 0x3F:

                        var catalystTemp = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Catalyst temperatures use the two-byte large range conversion.
                        catalystTemp.number = Math.Round((double)J1979Conversions.ParseTemperatureLargeRange(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                        catalystTemp.text = catalystTemp.number.ToString(CultureInfo.InvariantCulture);
                        jsonSensorUpdates.Add(catalystTemp);
                        break;

                    case 0x42:
                        var voltageValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Control module voltage comes from two data bytes and is rounded to two
                        // decimals.
                        voltageValue.number = Math.Round((double)J1979Conversions.ParseControlModuleVoltage(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                        voltageValue.text = voltageValue.number.ToString(CultureInfo.InvariantCulture);
                        jsonSensorUpdates.Add(voltageValue);
                        break;

                    case 0x43:
                        var absValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Absolute load also comes from two bytes.
                        absValue.number = Math.Round((double)J1979Conversions.ParseAbsoluteLoadPercent(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                        absValue.text = absValue.number.ToString(CultureInfo.InvariantCulture);
                        jsonSensorUpdates.Add(absValue);
                        break;

                    case 0x44:
                        var ratioValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Same equivalence ratio helper as the O2 groups, rounded to three
                        // decimals.
                        ratioValue.number = Math.Round((double)J1979Conversions.ParseEquivalenceRatio(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 3);
                        ratioValue.text = ConvertNumberToString(ratioValue.number);
                        jsonSensorUpdates.Add(ratioValue);
                        break;

                    case 0x51:

                        var fuelValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Fuel type keeps the raw byte and a lookup text.
                        fuelValue.text = J1979Conversions.ParseFuelTypeSEV(vcommResponse.DataBytes[this._startDataIndex]);
                        fuelValue.number = (double)vcommResponse.DataBytes[this._startDataIndex];
                        jsonSensorUpdates.Add(fuelValue);
                        break;

                    case 0x53:

                        int decimals1 = J1979Parameters.IsMetricUnits ? 2 : 3;
                        var pressureValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Same unit-dependent rounding as PID 0x32, but through the absolute vapor
                        // pressure helper.
                        pressureValue.number = Math.Round((double)J1979Conversions.ParseAbsoluteEvapSystemVaporPressure(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), decimals1);
                        pressureValue.text = pressureValue.number.ToString(CultureInfo.InvariantCulture);
                        jsonSensorUpdates.Add(pressureValue);
                        break;

                    case 0x54:
                        int decimals2 = J1979Parameters.IsMetricUnits ? 2 : 3;
                        var evapValue2 = new JsonSensorUpdate((ushort)this.PidNumber);

                        evapValue2.number = Math.Round((double)J1979Conversions.ParseEvapPressure(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1], 1f), decimals2);
                        evapValue2.text = ConvertNumberToString(evapValue2.number);
                        jsonSensorUpdates.Add(evapValue2);
                        break;

                    case 0x55:
                    case 0x56:
                    case 0x57:
                    case 0x58:

                        var shortTermO2FuelTrimValue = new JsonSensorUpdate((ushort)this.PidNumber);
                        var shortTermO2FuelTrimValue2 = new JsonSensorUpdate((ushort)(this.PidNumber + 0x100));

                        shortTermO2FuelTrimValue.number = Math.Round((double)J1979Conversions.ParsePercentNegative100To100(vcommResponse.DataBytes[this._startDataIndex]), 2);
                        shortTermO2FuelTrimValue.text = ConvertNumberToString(shortTermO2FuelTrimValue.number);

                        // Same gate as the 0x06 group: the second bank value needs PID 0x1D
                        // support and a second data byte.
                        if (J1979Parameters.ObdPid1DSupported && vcommResponse.DataBytes.Length >= this._startDataIndex + 2)
                        {
                            shortTermO2FuelTrimValue2.number = Math.Round((double)J1979Conversions.ParsePercentNegative100To100(vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                            shortTermO2FuelTrimValue2.text = ConvertNumberToString(shortTermO2FuelTrimValue2.number);
                        }
                        else
                        {
                            shortTermO2FuelTrimValue2.text = "Not Supported";
                            shortTermO2FuelTrimValue2.number = 0.0;
                        }

                        jsonSensorUpdates.Add(shortTermO2FuelTrimValue);
                        jsonSensorUpdates.Add(shortTermO2FuelTrimValue2);
                        break;

                    case 0x5D:
                        var injectionTimingValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Injection timing comes from two bytes in reply order.
                        injectionTimingValue.number = Math.Round((double)J1979Conversions.ParseFuelInjectionTiming(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                        injectionTimingValue.text = ConvertNumberToString(injectionTimingValue.number);
                        jsonSensorUpdates.Add(injectionTimingValue);
                        break;

                    case 0x5E:
                        var engineFuelRateValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Engine fuel rate comes from two bytes.
                        engineFuelRateValue.number = Math.Round((double)J1979Conversions.ParseEngineFuelRate(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                        engineFuelRateValue.text = ConvertNumberToString(engineFuelRateValue.number);
                        jsonSensorUpdates.Add(engineFuelRateValue);
                        break;

                    case 0x5F:

                        var emissionReqValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        emissionReqValue.number = (double)vcommResponse.DataBytes[this._startDataIndex];
                        // Emission requirements keep the raw byte and a lookup text.
                        emissionReqValue.text = J1979Conversions.ParseEmissionRequriements(vcommResponse.DataBytes[this._startDataIndex]);
                        jsonSensorUpdates.Add(emissionReqValue);
                        break;

                    case 0x61:
                    case 0x62:

                        var percent130Value = new JsonSensorUpdate((ushort)this.PidNumber);

                        // These torque percentages are not rounded, unlike most cases.
                        percent130Value.number = (double)J1979Conversions.ParsePercent130(vcommResponse.DataBytes[this._startDataIndex]);
                        percent130Value.text = ConvertNumberToString(percent130Value.number);
                        jsonSensorUpdates.Add(percent130Value);
                        break;

                    case 0x63:
                        var torqueValue = new JsonSensorUpdate((ushort)this.PidNumber);

                        // Reference torque comes from two bytes, rounded to two decimals.
                        torqueValue.number = Math.Round((double)J1979Conversions.ParseEngineReferenceTorque(vcommResponse.DataBytes[this._startDataIndex], vcommResponse.DataBytes[this._startDataIndex + 1]), 2);
                        torqueValue.text = ConvertNumberToString(torqueValue.number);
                        jsonSensorUpdates.Add(torqueValue);
                        break;

                    case 0x64:
                        // Five consecutive data bytes give five entries keyed PID + i * 0x100:
                        // 0x64, 0x164, 0x264, 0x364 and 0x464. A reply with fewer bytes throws
                        // partway, and the entries already added are kept.
                        for (int i = 0; i < 5; i++)
                        {
                            var currentValue = new JsonSensorUpdate((ushort)(this.PidNumber + i * 0x100));

                            currentValue.number = (double)J1979Conversions.ParsePercent130(vcommResponse.DataBytes[this._startDataIndex + i]);
                            currentValue.text = ConvertNumberToString(currentValue.number);
                            jsonSensorUpdates.Add(currentValue);
                        }

                        break;

                    case 0x65:
                    case 0x66:
                    case 0x67:
                    case 0x68:
                    case 0x69:

                        // PIDs 0x65 to 0x69 add nothing, so their result is an empty list.
                        break;

                    default:
                        // Any PID without a case gets one entry holding the whole raw Response
                        // string as text and 0 as its number.
                        var valueDefault = new JsonSensorUpdate((ushort)this.PidNumber);

                        valueDefault.text = vcommResponse.Response;
                        valueDefault.number = 0.0;
                        jsonSensorUpdates.Add(valueDefault);
                        break;
                }
            }
            catch
            {
            }

            // No exception leaves this method; callers tell a failure only by a missing or short
            // list.
            return jsonSensorUpdates;
        }

        #endregion
    }
}
