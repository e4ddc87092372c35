/*
 * Reads the vehicle identification number with a mode 09 request and joins the data bytes of every
 * response into one string.
 */
using System;
using System.Text;
using VehicleDiagnostics.Diag.Obd2;
using JalvoRix.Shared;
using static JalvoRix.Shared.Util.Conversion;
using static VehicleDiagnostics.Diag.Obd2.J1979Conversions;
using static VehicleDiagnostics.Diag.Obd2.J1979Parameters;

namespace VehicleDiagnostics.Services.DiagServices.Obd
{
    /// <summary>
    /// Read OBD service for vin
    /// </summary>
    public class ReadObdVinService : BaseObdParameterService<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ReadObdVinService"/> class.
        /// </summary>
        /// <param name="logger">generic log</param>
        public ReadObdVinService(ILogger logger = null)
            : base(Constants.Mode09, Constants.PID_VIN, null, logger, 6000)
        {
            // This text stays only until ConvertResponse runs; after that it is replaced even when
            // nothing was read.
            this.ConvertedResponse = "Not Reported";
        }

        /// <summary>
        /// Converts the response.
        /// </summary>
        protected override void ConvertResponse()
        {
            // The offset is fixed at 3 and is not taken from _startDataIndex, which is 2 here
            // because no sub function is sent, so three bytes are skipped at the start of each
            // response.
            int index = 3;
            var vinString = new StringBuilder();

            foreach (var vresponse in this.VcommResponses)
            {
                for (int i = index; i < vresponse.DataBytes.Length; i++)
                {
                    // Zero bytes are dropped wherever they occur instead of ending the string.
                    if (vresponse.DataBytes[i] == 0)
                    {
                        continue;
                    }

                    // Each remaining byte becomes the character with the same code.
                    vinString.Append(Convert.ToChar(vresponse.DataBytes[i]));
                }
            }

            // With no responses, or only zero bytes, the result is an empty string rather than
            // "Not Reported".
            this.ConvertedResponse = vinString.ToString();
        }
    }
}
