namespace VehicleDiagnostics.Services.DiagServices.Obd
{
    /// <summary>
    /// Obd generic mode query service
    /// </summary>
    public class ObdService : BaseObdService<string>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ObdService"/> class.
        /// </summary>
        /// <param name="mode">Obd Mode Byte</param>
        public ObdService(byte mode)
            : base(mode, null, 6000)
        {
            // Assigned again after the base call, which also receives the mode.
            this.Mode = mode;
        }

        #region Overridden Methods

        /// <summary>
        /// Converts the response.
        /// </summary>
        protected override void ConvertResponse()
        {
            // The raw response text is passed through with no parsing.
            this.ConvertedResponse = this.Response;
        }

        #endregion
    }
}
