/*
 * Static helpers that turn raw byte values into numbers, format numbers as culture-independent
 * strings, and convert metric readings to imperial or other units by fixed factors. The methods
 * share no state and can be called in any order.
 */
using System;
using System.Globalization;

namespace JalvoRix.Shared.Util
{
    public static class Conversion
    {
        /// <summary>
        /// Treats the first byte as the high-order byte, for example 0x12 and 0x34 give 0x1234 =
        /// 4660; the largest result, 255*256+255 = 65535, fits in ushort.
        /// </summary>
        public static UInt16 ConvertBytesToUnsignedShort(byte highByte, byte lowByte)
        {
            return (ushort)(highByte * 256 + lowByte);
        }

        /// <summary>
        /// Math.Round uses banker's rounding by default, so 2.5 with 0 digits gives "2". The
        /// invariant culture always writes '.' as the decimal separator.
        /// </summary>
        public static string ConvertNumberToStringRounded(double data, int digits)
        {
            return Math.Round(data, digits).ToString(CultureInfo.InvariantCulture);
        }

        public static string ConvertNumberToString(double data)
        {
            return data.ToString(CultureInfo.InvariantCulture);
        }

        public static float GetKMToMiles(float inKMValue)
        {
            return inKMValue * 0.6213712f;
        }

        /// <summary>
        /// Example: 100 °C gives 100*1.8+32 = 212 °F.
        /// </summary>
        public static float GetImperialTemperatureFromCToF(float value)
        {
            return ((value * 1.8f) + 32.0f);
        }

        public static float GetImperialPressureFromkPaToPSI(float value)
        {
            return value * 0.14503774f;
        }

        public static float GetImperialVolumeFromLitersToGallons(float value)
        {
            return value * 0.264172f;
        }

        public static float GetImperialTorqueFromNewtonMetersToFootPounds(float value)
        {
            // 0.73756 FOOT POUNDS PER NEWTON METER
            return value * 0.73756f;
        }

        public static float GetImperialPressurePaToMilliBars(float value)
        {
            return value * 0.01f; // 0.01 is the factor to go from pa to millibars
        }

        public static float GetPaToInchesInWater(float value)
        {
            // 1 Pascal equals 0.00401865 inches of water.
            return (value * 0.00401865f);
        }

        public static float GetkPaToInchesInWater(float value)
        {
            // 1 kPa equals 4.01865 inches of water.
            return (value * 4.01865f);
        }

        public static float GetInchesInWaterToMillibars(float value)
        {
            return (value * 2.4884f);
        }

        public static float ParseOneByteScaledLinear(int value, float multiplier, float divisor, int b)
        {
            return ((value * multiplier) / divisor) + b;
        }

        /// <summary>
        /// Integer division truncates before b is added, so value 5, multiplier 1, divisor 2, b 0
        /// gives 2, not 2.5.
        /// </summary>
        public static int ParseOneByteScaledLinearInt(int value, int multiplier, int divisor, int b)
        {
            return ((value * multiplier) / divisor) + b;
        }

        /// <summary>
        /// Combines the bytes with byte1 as the high byte, then scales. Example: 0x01 and 0x2C give
        /// 300, and with multiplier 1, divisor 10 and b 0 the result is 30.
        /// </summary>
        public static float ParseTwoByteScaledLinear(int byte1, int byte2, float multiplier, float divisor, int b)
        {
            return (float)(byte1 * 256 + byte2) * multiplier / divisor + b;
        }
    }
}
