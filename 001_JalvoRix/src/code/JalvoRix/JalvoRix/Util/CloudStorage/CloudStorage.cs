using System;
using System.IO;
using Newtonsoft.Json;
using JalvoRix.Model;
using VehicleDiagnostics;
using Xamarin.Essentials;

namespace JalvoRix.Util.CloudStorage
{
    /**
     * Keeps what is to go to the cloud (session logs, VCI log files) in the pending uploads directory.
     */
    public class CloudStorage : ICloudStorage
    {
        public const string PENDING_UPLOADS_DIRECTORY = "PendingUploads";

        public static CloudStorage Instance { get; } = new CloudStorage();

        public void CheckForPendingUploads()
        {
            // Uploading the pending files comes with the cloud endpoint.
        }

        public Boolean StoreVCILogFiles(JsonRetrieveLogFilesResponse logFiles, string userId, string vin)
        {
            try
            {
                StorePendingUpload("vci_log_", new { userId, vin, logFiles });
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void StoreSessionLog(SessionLogRecord sessionLogRecord)
        {
            StorePendingUpload("session_log_", sessionLogRecord);
        }

        void StorePendingUpload(string fileNamePrefix, object upload)
        {
            string directoryPath = Path.Combine(FileSystem.CacheDirectory, PENDING_UPLOADS_DIRECTORY);
            Directory.CreateDirectory(directoryPath);
            File.WriteAllText(Path.Combine(directoryPath, fileNamePrefix + Guid.NewGuid() + ".json"), JsonConvert.SerializeObject(upload));
        }
    }
}
