using static VehicleDiagnostics.Diag.Obd2.J1979Conversions;
using VehicleDiagnostics.Diag.Obd2;

namespace VehicleDiagnostics.Services.DiagServices.Obd
{
    using JalvoRix.Shared;

    /// <summary>
    /// Read OBD Mode 01 service
    /// </summary>
    public class ObdReadParameterService : BaseObdParameterService<VcommResponse>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdReadParameterService"/> class.
        /// </summary>
        /// <param name="mode">OBD Mode Byte</param>
        /// <param name="pidNumber">OBD Pid Number</param>
        /// <param name="subFunction">subfunction for sub pids</param>
        /// <param name="logger">Generic log</param>
        public ObdReadParameterService(byte mode, byte pidNumber, byte? subFunction = null, ILogger logger = null)
            : base(mode, pidNumber, subFunction, logger)
        {
        }

        #region Overridden Methods

        /// <summary>
        /// Converts the response.
        /// </summary>
        protected override void ConvertResponse()
        {
            // Only the first response is kept, unparsed, and later ones are ignored. With no
            // responses, ConvertedResponse is left unchanged.
            if (this.VcommResponses.Count > 0)
            {
                // VcommResponse is a class, so this hands on the same instance the base collected,
                // not a copy.
                this.ConvertedResponse = this.VcommResponses[0];
            }
        }

        #endregion
    }
}
