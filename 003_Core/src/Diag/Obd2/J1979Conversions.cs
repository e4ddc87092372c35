using System;
using System.Buffers.Binary;
using System.Globalization;
using JalvoRix.Shared.Util;

namespace VehicleDiagnostics.Diag.Obd2
{
    /// <summary>
    /// OBD2 conversion types from http://www.national-instruments.com/nidays/edd12/Howdy/OBDII/files/manual/OBDII%20PID%20Conversion%20Library.pdf
    /// </summary>
    public static class J1979Conversions
    {
        #region Mode $01 Sensor value calculations ==========================================================================

        /// <summary>
        /// Converts byte version fuel system status to the string representation
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static String ParseFuelSystemStatusSEV(byte data)
        {
            // Each known status is a single bit, so zero or a byte with several bits set matches
            // no case and is reported as reserved.
            switch (data)
            {
                case 0x01:
                    return "Open Loop - Conditions not Satisfied";
                case 0x02:
                    return "Closed Loop - O2 Sensor Feedback";
                case 0x04:
                    return "Open Loop - Driving Conditions";
                case 0x08:
                    return "Open Loop - System Fault";
                case 0x10:
                    return "Closed Loop - O2 Sensor Fault";
                default:
                    return "ISO/SAE reserved";
            }
        }

        /// <summary>
        /// Convert CaclulatedEngineLoad, Throttle Position, Commanded EGR, Commanded EGR Error, Commanded Evaporative Purge, Fuel Level Input, Relative Throttle Position, Absolute Throttle Position B, Absolute Throttle Position C, Commanded Throttle Position
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static float ParsePercent100(byte data)
        {
            return Conversion.ParseOneByteScaledLinear(data, 100f, 255f, 0);
        }

        /// <summary>
        /// Parses the according to equations A-40 for Coolant Temperature, Intake Air Temperature, Ambient Air Temperature
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static float ParseTemperature(byte data)
        {
            // Offset of 40 at one degree per count: 0 gives -40 C and 255 gives 215 C. The offset
            // is applied in Celsius before any Fahrenheit conversion.
            float parsedValue = (data - 40);

            // IsMetricUnits is a shared static flag read on every call, so the result's unit
            // depends on its value at call time, not when the data arrived.
            if (J1979Parameters.IsMetricUnits == false)
                parsedValue = Conversion.GetImperialTemperatureFromCToF(parsedValue);

            return parsedValue;
        }

        /// <summary>
        /// Convert ShortTermFuelTrimBank1, LongTermFuelTrimBank1, Knock Sensor thresholds, Knock Sensor values, Knock Sensor offset, ShortTermFuelTrimBank2, LongTermFuelTrimBank2, Diesel access pedal deprec, Diesel intake air-flow control,
        ///   DieselEGRValve percentage open, CommandedPurgeFlowRate, Compressor inlet pressure, AmbientAirPressure, Turbocharger compressor inlet pressure, Volumetric efficiency desired for torque, Estimated peak air flow per cylinder,
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static float ParsePercentNegative100To100(byte data)
        {
            return Conversion.ParseOneByteScaledLinear(data, 100f, 128f, -100);
        }

        /// <summary>
        /// Convert the Fuel rail gauge pressure(relative to the manifold vacuum).
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static float ParseRailPressureGauge(byte data)
        {
            // 3 kPa per count, so 255 gives 765 kPa before any PSI conversion.
            float parsedValue = data*3f;

            if (J1979Parameters.IsMetricUnits == false)
                parsedValue = Conversion.GetImperialPressureFromkPaToPSI(parsedValue);

            return parsedValue;
        }

        /// <summary>
        /// Parses the intake manifold absolute pressure.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static float ParseIntakeManifoldAbsPressure(byte data)
        {
            // The per-count scale is read from J1979Parameters, so the kPa result changes with
            // that setting.
            float parsedValue = data*J1979Parameters.IntakeManifoldAbsolutePressueScaling;

            if (J1979Parameters.IsMetricUnits == false)
                parsedValue = Conversion.GetImperialPressureFromkPaToPSI(parsedValue);

            return parsedValue;
        }

        /// <summary>
        /// Parses the barometric pressure.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static float ParseBarometricPressure(byte data)
        {
            // One kPa per count, so 101 gives 101 kPa.
            float parsedValue = data;

            if (J1979Parameters.IsMetricUnits == false)
                parsedValue = Conversion.GetImperialPressureFromkPaToPSI(parsedValue);

            return parsedValue;
        }

        /// <summary>
        /// Parses the engine RPM.
        /// </summary>
        /// <param name="a">The data high.</param>
        /// <param name="b">The data low.</param>
        /// <returns></returns>
        public static float ParseEngineRpm(byte a, byte b)
        {
            // Quarter rpm per count: a=0x1A, b=0xF8 gives 6904 / 4 = 1726 rpm. The float divisor
            // keeps the fraction, and the maximum is 16383.75.
            return (((a * 256) + b) / 4f);
        }

        /// <summary>
        /// Parses the vehicle speed.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static float ParseVehicleSpeed(byte data)
        {
            // One km/h per count, 0 to 255, converted to miles only in imperial mode.
            float parsedValue = data;

            if (J1979Parameters.IsMetricUnits == false)
                parsedValue = Conversion.GetKMToMiles(parsedValue);

            return parsedValue;
        }

        /// <summary>
        /// Parses equation A.3.2.3 b
        /// </summary>
        /// <param name="a">a byte (signed)</param>
        /// <param name="b">b byte (unsigned)</param>
        /// <returns></returns>
        public static float ParseMassAirFlowNumber(byte a, byte b)
        {
            // Both bytes are combined as unsigned values here, so the raw number runs from 0 to
            // 65535 before scaling.
            float parsedValue = (a * 256) + b;
            parsedValue *= J1979Parameters.MassAirflowSensorScaling;
            // 0.132277 is 60 seconds per minute over about 453.6 g per pound, so 1 g/s becomes
            // about 0.1323 lb/min.
            if (!J1979Parameters.IsMetricUnits)
            {
                //convert g/s to lb/min
                parsedValue *= 0.132277f;
            }

            return parsedValue;
        }

        /// <summary>
        /// Converts byte version secondary air status to the string representation
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static String ParseCommandedAirStatusSEV(byte data)
        {
            // Each known value is one bit, as in the fuel system status, so zero or a combination
            // of bits falls to reserved.
            switch (data)
            {
                case 0x01:
                    return "Upstream of First Catalytic Converter";
                case 0x02:
                    return "Downstream of First Catalytic Converter";
                case 0x04:
                    return "Atmosphere / Off";
                case 0x08:
                    return "Pump Commanded On for Diagnostics";
                default:
                    return "ISO/SAE reserved";
            }
        }

        /// <summary>
        /// Parses A.3.3.5's b
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        public static float ParseO2SShortVoltage(byte data)
        {
            // 5 mV per count, so 255 gives 1.275 V.
            return data*0.005f;
        }

        /// <summary>
        /// Converts the certified type byte to string representation
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static String ParseCertifiedObdSEV(byte data)
        {
            switch (data)
            {
                case 0x01:
                    return "OBD II (California ARB)";
                case 0x02:
                    return "OBD (US Federal EPA)";
                case 0x03:
                    return "OBD and OBD II (US 50 State Certified)";
                case 0x04:
                    return "OBD I (California OBD I)";
                case 0x05:
                    return "Not OBD compliant";
                case 0x06:
                    return "EOBD (Euro OBD)";
                case 0x07:
                    return "EOBD and OBD II";
                case 0x08:
                    return "EOBD and OBD";
                case 0x09:
                    return "EOBD, OBD, and OBD II";
                case 0x0A:
                    return "JOBD";
                case 0x0B:
                    return "JOBD and OBD II";
                case 0x0C:
                    return "JOBD and EOBD";
                case 0x0D:
                    return "JOBD, EOBD, and OBD II";
                case 0x11:
                    return "EMD (Engine Manufacturing Diagnostics)";
                case 0x12:
                    return "EMD+ (Engine Manufacturing Diagnostics Enhanced)";
                case 0x13:
                    return "HD OBD-C";
                case 0x14:
                    return "HD OBD";
                case 0x15:
                    return "WWH OBD";
                case 0x16:
                    return "SAE/ISO reserved";
                case 0x17:
                    return "HD EOBD-I";
                case 0x18:
                    return "HD EOBD-I N";
                case 0x19:
                    return "HD EOBD-II";
                case 0x1A:
                    return "HD EOBD-II N";
                case 0x1C:
                    return "OBDBr-1";
                case 0x1D:
                    return "OBDBr-2";
                default:
                    // Bytes with no case (0x00, 0x0E to 0x10, 0x1B and 0x1E to 0xFA) are reserved.
                    // 0xFB to 0xFF get the J1939 special meaning.
                    if (data >= 0xFB)
                        return "SAE J1939 special meaning";

                    return "ISO/SAE reserved";
            }
        }

        #endregion ====================================================================================================================

        #region Mode $01 4.2.2 A.4 Header Information ==================================================================================

        /// <summary>
        /// Converts the bit value of PTO status and returns a verbose string
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ParsePtoSEV(byte data)
        {
            // Only bit 0 is tested, and the other bits of the byte do not affect the result.
            if ((data & 0x01) == 0x01)
                return "PTO Active (ON)";
            return "PTO Not Active (OFF)";
        }

        /// <summary>
        /// Parses the fuel rail pressure and converts to imperial as needed
        /// </summary>
        /// <param name="a">MSB</param>
        /// <param name="b">LSB</param>
        /// <returns></returns>
        public static float ParseFuelRailPressure(byte a, byte b)
        {
            float parsedValue = Conversion.ParseTwoByteScaledLinear(a, b, 5178f, 65535f, 0);

            if (J1979Parameters.IsMetricUnits == false)
                parsedValue = Conversion.GetImperialPressureFromkPaToPSI(parsedValue);

            return parsedValue;
        }

        /// <summary>
        /// Parses the fuel rail pressure on a 10 kPA per bit scale and converts to imperial as needed
        /// </summary>
        /// <param name="a">MSB</param>
        /// <param name="b">LSB</param>
        /// <returns></returns>
        public static float ParseFuelRailPressure10kPaPerBitScaling(byte a, byte b)
        {
            // 10 kPa per raw count, so a raw value of 256 gives 2560 kPa.
            var parsedValue = 10f*Conversion.ConvertBytesToUnsignedShort(a, b);

            if (J1979Parameters.IsMetricUnits == false)
                parsedValue = Conversion.GetImperialPressureFromkPaToPSI(parsedValue);

            return parsedValue;
        }

        /// <summary>
        /// Parses equivalence ratio to a value from 0 - 2
        /// </summary>
        /// <param name="a">MSB</param>
        /// <param name="b">LSB</param>
        /// <returns></returns>
        public static float ParseEquivalenceRatio(byte a, byte b)
        {
            var maxValue = J1979Parameters.EquivalenceRatioMaxValue;  // SAE indicates max value as 1.999, but log files always show "2" ... 
            return Conversion.ParseTwoByteScaledLinear(a ,b, maxValue, 65535f, 0);
        }

        /// <summary>
        /// Parses A.3.3.5's a/b/c/d
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static float ParseO2WideVoltage(byte a, byte b)
        {
            return Conversion.ParseTwoByteScaledLinear(a, b, J1979Parameters.WideRangeO2SensorVoltageScaling, 1f, 0);
        }

        /// <summary>
        /// Parses exhaust gas recirculation pressure catalyst E, F and G with the scale provided
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <param name="scale"></param>
        /// <returns></returns>
        public static float ParseEvapPressure(byte a, byte b, float scale)
        {
            // This rebuilds a signed 16-bit value. The low 15 bits form the number and a set top
            // bit subtracts 32768, so 0xFF 0xFF gives -1 and 0x80 0x00 gives -32768.
            float parsedValue = ((a & 0x7F) * 256) + b;

            // use signed if negative 
            if ((a & 0x80) == 0x80)
            {
                parsedValue -= 32768.0f;
            }

            // Scale is applied after the sign is restored, so a negative raw value stays negative
            // after scaling.
            parsedValue *= scale;

            if (J1979Parameters.IsMetricUnits == false)
                parsedValue = Conversion.GetPaToInchesInWater(parsedValue);

            return parsedValue;
        }

        /// <summary>
        /// Parse/Convert the 16 bit number to a signed current value
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static float ParseO2WideCurrentNumber(byte a, byte b)
        {
            // Raw 32768 (0x80 0x00) maps to 0 mA. Raw 0 maps to minus the configured maximum, and
            // 65535 to one count short of plus the maximum.
            return ((a * 256) + b - 32768) * (J1979Parameters.MaxWideRangeO2SensorCurrentmA / 32768f);
        }

        /// <summary>
        /// Parses the temperature of a catalyst
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static float ParseTemperatureLargeRange(byte a, byte b)
        {
            // 0.1 C offset -40 would allow - 3276.7 to 3276.7 degrees C
            var temp = Conversion.ParseTwoByteScaledLinear(a, b, 1f, 10f, -40);
            
            // Fahrenheit conversion runs on the Celsius value after the -40 offset.
            if( J1979Parameters.IsMetricUnits == false )
                temp = Conversion.GetImperialTemperatureFromCToF(temp);

            return temp;
        }

        /// <summary>
        /// Parses A.3.4.5's calculation
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static float ParseControlModuleVoltage(byte a, byte b)
        {
            return Conversion.ParseTwoByteScaledLinear(a, b, 1f, 1000f, 0);
        }

        /// <summary>
        /// Parses absolute load percent 
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static float ParseAbsoluteLoadPercent(byte a, byte b)
        {
            return Conversion.ParseTwoByteScaledLinear(a, b, 100f, 255f, 0);
        }

        /// <summary>
        /// Converts the fuel type indicator to a string
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ParseFuelTypeSEV(byte data)
        {
            switch (data)
            {
                case 0x01:
                    return "Gasoline/petrol";
                case 0x02:
                    return "Methanol";
                case 0x03:
                    return "Ethanol";
                case 0x04:
                    return "Diesel";
                case 0x05:
                    return "Liquefied Petroleum Gas";
                case 0x06:
                    return "Compressed Natural Gas";
                case 0x07:
                    return "Propane";
                case 0x08:
                    return "Battery/electric";
                case 0x09:
                    return "Bi-fuel using gasoline";
                case 0x0A:
                    return "Bi-fuel using methanol";
                case 0x0B:
                    return "Bi-fuel using ethanol";
                case 0x0C:
                    return "Bi-fuel using LPG";
                case 0x0D:
                    return "Bi-fuel using CNG";
                case 0x0E:
                    return "Bi-fuel using propane";
                case 0x0F:
                    return "Bi-fuel using battery";
                case 0x10:
                    return "Bi-fuel using battery and combustion engine";
                case 0x11:
                    return "Hybrid using gasoline engine";
                case 0x12:
                    return "Hybrid using gasoline engine on ethanol";
                case 0x13:
                    return "Hybrid using diesel engine";
                case 0x14:
                    return "Hybrid using battery";
                case 0x15:
                    return "Hybrid using battery and combustion engine";
                case 0x16:
                    return "Hybrid in regeneration mode";
                default:
                    return "ISO/SAE reserved";
            }
        }

        /// <summary>
        /// Parses absolute fuel tank pressure
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static float ParseAbsoluteEvapSystemVaporPressure(byte a, byte b)
        {
            var ret = Conversion.ParseTwoByteScaledLinear(a, b, 1f, 200f, 0);

            if (J1979Parameters.IsMetricUnits == false)
                ret = Conversion.GetkPaToInchesInWater(ret);

            return ret;
        }

        /// <summary>
        /// Parses the fuel injection timing
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static float ParseFuelInjectionTiming(byte a, byte b)
        {
            return Conversion.ParseTwoByteScaledLinear(a, b, 1f, 128f, -210);
        }

        /// <summary>
        /// Parses gah/h or lph
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static float ParseEngineFuelRate(byte a, byte b)
        {
            // 0.05 per count: raw 1000 gives 50, and the largest raw value 65535 gives 3276.75
            // before any gallon conversion.
            var ret = ((a * 256) + b)*0.05f;

            if (J1979Parameters.IsMetricUnits == false)
                ret = Conversion.GetImperialVolumeFromLitersToGallons(ret);

            return ret;
        }

        /// <summary>
        ///  Emission Requirements vehicle was designed for
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string ParseEmissionRequriements(byte data)
        {
            switch (data)
            {
                // Only these three codes are named, and every other byte, including 0, is reported
                // as reserved.
                case 0xE:
                    return "EURO IV B1";
                case 0xF:
                    return "EURO V B2";
                case 0x10:
                    return "EURO C";
                default:
                    return "ISO/SAE reserved";
            }
        }

        /// <summary>
        /// Converts the data to a percentage from -125% to 130%
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public static float ParsePercent130(byte data)
        {
            // One percent per count with a 125 offset: 0 gives -125, 125 gives 0 and 255 gives
            // 130.
            return (data - 125);
        }


        /// <summary>
        /// Parses the engine reference torque
        /// </summary>
        /// <param name="dataA"></param>
        /// <param name="dataB"></param>
        /// <returns></returns>
        public static float ParseEngineReferenceTorque(byte dataA, byte dataB)
        {
            // One Nm per count, unsigned, 0 to 65535, before any foot-pound conversion.
            float torque = (dataA * 256) + dataB;

            //value is Nm by default
            if (J1979Parameters.IsMetricUnits == false)
                torque = Conversion.GetImperialTorqueFromNewtonMetersToFootPounds(torque);

            return torque;
        }


        /// <summary>
        /// Parses the Aux IO.  parsed array 0 = pto, 1 = park/forward, 2=4 wheel drive, 3=glow plugs
        /// </summary>
        /// <param name="supportByte"></param>
        /// <param name="dataByte"></param>
        /// <returns></returns>
        public static String[] ParseAuxIO(byte supportByte, byte dataByte)
        {
            // Always four entries in fixed order. An entry reads NO DATA whenever its support bit
            // is clear, whatever the matching data bit holds.
            var parsedData = new string[4];

            //power take off
            if ((supportByte & 0x01) == 0x01)
            {
                if ((dataByte & 0x01) == 0x01)
                {
                    parsedData[0] = "PTO Active";
                }
                else
                {
                    parsedData[0] = "PTO Not Active";
                }
            }
            else
            {
                parsedData[0] = "NO DATA";
            }

            //auto trans gear
            if ((supportByte & 0x02) == 0x02)
            {
                if ((dataByte & 0x02) == 0x02)
                {
                    parsedData[1] = "Auto Trans in Forward/Reverse Gear";
                }
                else
                {
                    parsedData[1] = "Auto Trans in Park/Neutral";
                }
            }
            else
            {
                parsedData[1] = "NO DATA";
            }

            //manual trans gear
            if ((supportByte & 0x04) == 0x04)
            {
                if ((dataByte & 0x04) == 0x04)
                {
                    parsedData[2] = "Manual Trans in Gear";
                }
                else
                {
                    parsedData[2] = "Manual Trans in Neutral and/or clutch depressed";
                }
            }
            else
            {
                parsedData[2] = "NO DATA";
            }

            //glow plugs
            if ((supportByte & 0x08) == 0x08)
            {
                if ((dataByte & 0x08) == 0x08)
                {
                    parsedData[3] = "Glow Plug Lamp On";
                }
                else
                {
                    parsedData[3] = "Glow Plug Lamp Off";
                }
            }
            else
            {
                parsedData[3] = "NO DATA";
            }
            return parsedData;
        }

        #endregion ====================================================================================================================

        #region Mode $01 4.3.2 Extra Sensor Information ==================================================================================

        /// <summary>
        /// Parses a 2 byte distance
        /// </summary>
        /// <param name="dataByteA"></param>
        /// <param name="dataByteB"></param>
        /// <returns></returns>
        public static float ParseTwoByteDistance(byte dataByteA, byte dataByteB)
        {
            float parsedValue = Conversion.ConvertBytesToUnsignedShort(dataByteA, dataByteB);

            if (J1979Parameters.IsMetricUnits == false)
                parsedValue = Conversion.GetKMToMiles(parsedValue);

            return parsedValue;
        }


        /// <summary>
        /// Parses A.4.3.1.b
        /// </summary>
        /// <param name="supportByte"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static String[] ParseMassAirFlowAB(byte supportByte, byte[] data)
        {
            var returnValue = new string[2];

            // Value A needs data[0] and data[1], and value B needs data[2] and data[3]. A shorter
            // array yields NO DATA instead of an index error.
            if ((supportByte & 0x01) == 0x01 && data.Length > 1)
            {
                returnValue[0] = Conversion.ConvertNumberToString(ParseMassAirFlowNumber(data[0], data[1]));
            }
            else
            {
                returnValue[0] = "NO DATA";
            }

            if ((supportByte & 0x02) == 0x02 && data.Length > 3)
            {
                returnValue[1] = Conversion.ConvertNumberToString(ParseMassAirFlowNumber(data[2], data[3]));
            }
            else
            {
                returnValue[1] = "NO DATA";
            }
            return returnValue;
        }

        /// <summary>
        /// Parses A.4.3.1.c
        /// </summary>
        /// <param name="supportByte"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static String ParseControlAreaStatus(byte supportByte, byte data)
        {
            string returnValue;
            // Each status is a single-bit value, so zero or a combination of bits gives N/A.
            switch (data)
            {
                case 1:
                    returnValue = "Inside Control Area";
                    break;
                case 2:
                    returnValue = "Outside Control Area";
                    break;
                case 4:
                    returnValue = "Inside Manufacturer Carve-Out Area";
                    break;
                case 8:
                    returnValue = "Deficiency for Active Area";
                    break;
                default:
                    returnValue = "N/A";
                    break;
            }
            return returnValue;
        }

        /// <summary>
        /// Using calculation from parsing method A.4.3.5 from SAE J1979
        /// </summary>
        /// <param name="supportByte"></param>
        /// <param name="data"></param>
        /// <param name="size"></param>
        /// <returns></returns>
        public static String[] ParseTimeSet(byte supportByte, byte[] data, UInt16 size)
        {
            // Entry i uses bit i of supportByte and the four bytes from data[i*4], read
            // big-endian, so 00 00 01 2C gives 300. The array length is size however much data
            // arrived.
            var returnData = new string[size];

            for (int i = 0; i < size; i++)
            {
                // For i from 8 to 31 the mask lies above a byte's bits, so those entries are NO
                // DATA. The length test ensures four bytes remain from i*4.
                if (((supportByte & (1 << i)) != 0) && data.Length > ((i * 4) + 3))
                {
                    returnData[i] = BinaryPrimitives.ReadUInt32BigEndian(data.AsSpan(i * 4)).ToString(CultureInfo.InvariantCulture);
                }
                else
                {
                    returnData[i] = "NO DATA";
                }
            }
            return returnData;
        }

        /// <summary>
        /// Using calculation from parsing method A.4.3.6 from SAE J1979
        /// </summary>
        /// <param name="supportByte"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static String[] ParseNOxSensor(byte supportByte, byte[] data)
        {
            var returnValue = new string[2];

            if ((supportByte & 0x01) == 0x01 && data.Length > 1)
            {
                // Invariant culture keeps the text independent of the thread's culture.
                returnValue[0] = Conversion.ConvertBytesToUnsignedShort(data[0], data[1]).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                returnValue[0] = "NO DATA";
            }

            if ((supportByte & 0x02) == 0x02 && data.Length > 3)
            {
                returnValue[1] = Conversion.ConvertBytesToUnsignedShort(data[2], data[3]).ToString(CultureInfo.InvariantCulture);
            }
            else
            {
                returnValue[1] = "NO DATA";
            }

            return returnValue;
        }

        /// <summary>
        /// Using calculation from parsing method A.4.3.7 from SAE J1979
        /// </summary>
        /// <param name="supportByte"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static String[] ParseParticularMatter(byte supportByte, byte[] data)
        {
            var returnValue = new string[2];

            if ((supportByte & 0x01) == 0x01 && data.Length > 1)
            {
                // 0.0125 per count: raw 80 gives 1, and 65535 gives 819.1875.
                returnValue[0] = (Conversion.ConvertBytesToUnsignedShort(data[0], data[1]) * 0.0125f).ToString(
                    CultureInfo.InvariantCulture.NumberFormat);
            }
            else
            {
                returnValue[0] = "NO DATA";
            }

            if ((supportByte & 0x02) == 0x02 && data.Length > 3)
            {
                returnValue[1] = (Conversion.ConvertBytesToUnsignedShort(data[2], data[3])*0.0125f).ToString(
                    CultureInfo.InvariantCulture.NumberFormat);
            }
            else
            {
                returnValue[1] = "NO DATA";
            }

            return returnValue;
        }

        /// <summary>
        /// Parses A.4.3.8
        /// </summary>
        /// <param name="supportByte"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static String[] ParseIntakeManifoldAbsolutePressure(byte supportByte, byte[] data)
        {
            var returnValue = new string[2];

            if ((supportByte & 0x01) == 0x01 && data.Length > 1)
            {
                //scaled as 0.03125 * value
                var transformedValue = (((data[0] * 256) + data[1])*0.03125f);
                // 0x0C 0x80 is 3200 counts, giving 100. ToString() here uses the current culture,
                // so the decimal separator can differ from the invariant formatting of the methods
                // above.
                returnValue[0] = transformedValue.ToString();
            }
            else
            {
                returnValue[0] = "NO DATA";
            }

            if ((supportByte & 0x02) == 0x02 && data.Length > 3)
            {
                //scaled as 0.03125 * value
                var transformedValue = (((data[2] * 256) + data[3])*0.03125f);
                returnValue[1] = transformedValue.ToString();
            }
            else
            {
                returnValue[1] = "NO DATA";
            }

            return returnValue;
        }

        #endregion ====================================================================================================================
    }
}
