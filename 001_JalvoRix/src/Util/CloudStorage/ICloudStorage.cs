using System;
using JalvoRix.Model;
using VehicleDiagnostics;

namespace JalvoRix.Util.CloudStorage
{
    /// <summary>
    /// The store methods may defer their uploads, and CheckForPendingUploads is named for picking
    /// up what is still waiting.
    /// </summary>
    public interface ICloudStorage
    {

        /**
         *  When the app initially tries to connect to the cloud.
         */
        void CheckForPendingUploads();


        /**
         * Always returns with success in mind.
         * Stores if necessary.
         * Uploads if necessary.
         */
        Boolean StoreVCILogFiles(JsonRetrieveLogFilesResponse logFiles, string userId, string vin);

        /**
         * Always returns with success in mind.
         * Stores if necessary.
         * Uploads if necessary.
         */
        void StoreSessionLog(SessionLogRecord sessionLogRecord);

    }
}
