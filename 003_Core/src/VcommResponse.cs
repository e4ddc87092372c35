/*
 * Holds one response from the vehicle communications module both as a hex string and as bytes,
 * converting from whichever form the constructor receives. Setting NegativeResponseCode also fills
 * ErrorMessage with readable text. A static helper merges one byte position across several
 * responses.
 */
using System;
using System.Collections.Generic;

namespace VehicleDiagnostics
{
    public class VcommResponse
    {
        byte _negativeResponseCode;

        public string Response { get; set; }
        public byte[] DataBytes { get; set; }
        public ResponseType ResponseType { get; set; }
        public string ErrorMessage { get; protected set; }
        /// <summary>
        /// Each set rewrites ErrorMessage; for example 0x78 gives "Response Pending 0x78" and an
        /// unlisted 0x33 gives "Negative Response Code 0x33". The constructors leave ErrorMessage
        /// null.
        /// </summary>
        public byte NegativeResponseCode { get { return _negativeResponseCode; } set { _negativeResponseCode = value; setNegativeResponseCode(); } }

        public VcommResponse()
        {
        }

        public VcommResponse(byte[] data)
        {
            DataBytes = data;
            // Produces uppercase hex with no separators; for example bytes 0x1A and 0x02 become
            // "1A02".
            Response = BitConverter.ToString(DataBytes).Replace("-", " ").Replace(" ", "");
        }

        public VcommResponse(string dataString)
        {
            Response = dataString?.Replace("\r", "") ?? string.Empty;
            // Two characters make one byte once carriage returns are removed; a null string leaves
            // an empty Response and no bytes.
            DataBytes = new byte[Response.Length / 2];
            try
            {
                for (int i = 0; i < Response.Length; i += 2)
                {
                    DataBytes[i / 2] = Convert.ToByte(Response.Substring(i, 2), 16);
                }
            }
            catch (Exception)
            {
                // Any invalid pair, or an odd length whose last lone digit makes Substring throw,
                // leaves no bytes at all while Response keeps the text.
                DataBytes = new byte[0];
            }
        }

        void setNegativeResponseCode()
        {
            switch (_negativeResponseCode)
            {
                case 0x10:
                    ErrorMessage = string.Format("General Reject 0x{0:x2}", _negativeResponseCode);
                    break;
                case 0x11:
                    ErrorMessage = string.Format("Service Not Supported 0x{0:x2}", _negativeResponseCode);
                    break;
                case 0x12:
                    ErrorMessage = string.Format("Subfunction Not Supported 0x{0:x2}", _negativeResponseCode);
                    break;
                case 0x21:
                    ErrorMessage = string.Format("Busy Repeat Request 0x{0:x2}", _negativeResponseCode);
                    break;
                case 0x22:
                    ErrorMessage = string.Format("Conditions Not Correct 0x{0:x2}", _negativeResponseCode);
                    break;
                case 0x78:
                    ErrorMessage = string.Format("Response Pending 0x{0:x2}", _negativeResponseCode);
                    break;
                default:
                    ErrorMessage = string.Format("Negative Response Code 0x{0:x2}", _negativeResponseCode);
                    break;
            }
        }

        public static byte AggregateByteFromAllResponses(List<VcommResponse> vcommRespones, int index)
        {
            byte bits = 0x00;
            try
            {
                foreach (VcommResponse res in vcommRespones)
                {
                    // ORs the same byte position from every response; for example 0x01 and 0x04
                    // give 0x05. If any response is too short the result is 0, and an empty list
                    // also gives 0.
                    bits |= res.DataBytes[index];
                }
            }
            catch (System.IndexOutOfRangeException)
            {
                bits = 0x00;
            }
            catch (Exception)
            {
                bits = 0x00;
            }
            return bits;
        }
    }
}
