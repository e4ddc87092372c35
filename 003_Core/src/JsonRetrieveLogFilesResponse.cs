/*
 * Turns a retrieved log file into a filename plus raw bytes by parsing each string of the source's
 * filedata as one hexadecimal byte.
 */
using System.Collections.Generic;
using VehicleDiagnostics.BelroVio;

namespace VehicleDiagnostics
{
    public class JsonRetrieveLogFilesResponse
    {
        public string filename;
        public List<byte> filedata;

        public JsonRetrieveLogFilesResponse(RetrieveLogFileResponse aeLogFileResponse)
        {
            byte filedataByte = 0x00;
            filename = aeLogFileResponse.filename;
            filedata = new List<byte>();
            foreach (string filedataString in aeLogFileResponse.filedata)
            {
                try
                {
                    filedataByte = byte.Parse(filedataString, System.Globalization.NumberStyles.HexNumber);
                    filedata.Add(filedataByte);
                }
                catch (System.Exception)
                {
                    // Parsing stops at the first entry that is not a valid hex byte and keeps the
                    // bytes already added; for example "1F","G0","02" gives only 0x1F.
                    break;
                }
            }
        }
        public JsonRetrieveLogFilesResponse()
        {
            filename = string.Empty;
            filedata = new List<byte>();
        }
    }
}
