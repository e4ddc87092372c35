using System.Collections.Generic;
using VehicleDiagnostics.Diag.Obd2;
using VehicleDiagnostics.Services.DiagServices.Obd;
using static VehicleDiagnostics.Diag.Obd2.J1979Parameters;

namespace VehicleDiagnostics.Services.DiagServices.Obd
{
    using JalvoRix.Shared;

    /// <summary>
    /// Read OBD paramter service pre json rendering
    /// </summary>
    public class ObdReadParameterServiceRaw : BaseObdParameterService<List<string>>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdReadParameterServiceRaw"/> class.
        /// </summary>
        /// <param name="mode">OBD Mode Byte</param>
        /// <param name="pidNumber">OBD Pid Number</param>
        /// <param name="subFunction">nullable subfunction for request</param>
        /// <param name="logger">generic log</param>
        public ObdReadParameterServiceRaw(byte mode, byte pidNumber, byte? subFunction = null, ILogger logger = null)
            : base(mode, pidNumber, subFunction, logger)
        {
            // Created here because ProcessResponse only appends to it. It is never cleared, so
            // processing twice accumulates both results.
            this.ConvertedResponse = new List<string>();
        }

        #region Overridden Methods

        /// <summary>
        /// Processes the response.
        /// </summary>
        public override void ProcessResponse()
        {
            // This override does not call the base ProcessResponse, and it leaves VcommResponses
            // empty.
            this.VcommResponses = new List<VcommResponse>();

            // Empty segments are kept, e.g. "A\r\rB:C" yields "A", "", "B", "C". A null Response
            // throws here.
            foreach (var value in this.Response.Split(new char[] { '\r', ':' }))
            {
                this.ConvertedResponse.Add(value);
            }
        }

        #endregion
    }
}
