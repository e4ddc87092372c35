using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

using Newtonsoft.Json;

namespace VehicleDiagnostics.DemoDevice.LiveData
{
    /// <summary>
    /// Frame of demo data representative of data received from a 
    /// vehicle's sensors while performing a data recording
    /// </summary>
    [JsonObject]
    public class JsonLiveDataDemoFrame
    {
        /// <summary>
        /// Elapsed time in milliseconds between frames
        /// </summary>
        public double timestamp { get; set; }
        /// <summary>
        /// Sensors in a given frame and their values
        /// </summary>
        public List<JsonSensorUpdate> parameters { get; set; }
        /// <summary>
        /// Flag used to indicate if the current frame is a bookmark
        /// </summary>
        public bool isBookmarkFrame { get; set; }

        /// <summary>
        /// Initializes default structure
        /// </summary>
        public JsonLiveDataDemoFrame()
        {
            // The parameters list is not created here, so a frame whose JSON has no "parameters"
            // entry keeps it null.
            isBookmarkFrame = false;
        }

        /// <summary>
        /// Initialize structure
        /// </summary>
        /// <param name="_timestamp">Number of milliseconds since the recording started</param>
        public JsonLiveDataDemoFrame(long _timestamp)
        {
            // Converting long to double is exact up to 2^53 milliseconds. This constructor also
            // leaves parameters null, and isBookmarkFrame false.
            this.timestamp = (double)_timestamp;
        }
    }
} /* end namespace DemoDevice.LiveData */
