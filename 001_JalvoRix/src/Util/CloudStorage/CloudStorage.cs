using System;
using System.IO;
using System.Net.Http;
using System.Text;
using Newtonsoft.Json;
using JalvoRix.Model;
using VehicleDiagnostics;
using Xamarin.Essentials;

namespace JalvoRix.Util.CloudStorage
{
    /**
     * Keeps what is to go to the cloud (session logs, VCI log files) in the pending uploads directory and uploads it
     * (PUT <cloud url>/<file name>) when the network is there; an uploaded file leaves the directory. The code names
     * no cloud host: the Preferences key URL_KEY gives it, and without it the uploads stay pending.
     */
    public class CloudStorage : ICloudStorage
    {
        /// <summary>
        /// A file stays in this directory until a PUT of it succeeds, so a failed upload is tried
        /// again on the next CheckForPendingUploads.
        /// </summary>
        public const string PENDING_UPLOADS_DIRECTORY = "PendingUploads";
        public const string URL_KEY = "cloud_storage_url";

        static readonly HttpClient client = new HttpClient();

        public static CloudStorage Instance { get; } = new CloudStorage();

        public void CheckForPendingUploads()
        {
            // Each file is tried once per call. Files that fail stay for a later call.
            foreach (string path in Directory.GetFiles(PendingUploadsDirectory))
            {
                Upload(path);
            }
        }

        public Boolean StoreVCILogFiles(JsonRetrieveLogFilesResponse logFiles, string userId, string vin)
        {
            try
            {
                if (logFiles == null)
                    return false;
                // The payload goes to disk before the upload is tried, so it survives a missing
                // URL or network. True means stored, not uploaded.
                Upload(StorePendingUpload("vci_log_", new { userId, vin, logFiles }));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void StoreSessionLog(SessionLogRecord sessionLogRecord)
        {
            Upload(StorePendingUpload("session_log_", sessionLogRecord));
        }

        string PendingUploadsDirectory
        {
            // CreateDirectory also returns an existing directory, so the directory exists after
            // every read of this property.
            get { return Directory.CreateDirectory(Path.Combine(FileSystem.AppDataDirectory, PENDING_UPLOADS_DIRECTORY)).FullName; }
        }

        string StorePendingUpload(string fileNamePrefix, object upload)
        {
            // The Guid keeps names unique, e.g. "vci_log_<guid>.json". The file name is also the
            // last segment of the upload URL.
            string path = Path.Combine(PendingUploadsDirectory, fileNamePrefix + Guid.NewGuid() + ".json");
            File.WriteAllText(path, JsonConvert.SerializeObject(upload));
            return path;
        }

        // Uploads a pending file and removes it; tells whether it is uploaded (false: it stays pending).
        bool Upload(string path)
        {
            string url = Preferences.Get(URL_KEY, string.Empty);
            if (url == string.Empty || Connectivity.NetworkAccess != NetworkAccess.Internet)
                return false;

            lock (this)
            {
                // Another caller may already have uploaded and deleted the file while this one
                // waited for the lock. That counts as uploaded.
                if (!File.Exists(path))
                    return true;
                try
                {
                    var content = new StringContent(File.ReadAllText(path), Encoding.UTF8, "application/json");
                    // Trailing slashes are trimmed so exactly one separates the parts: "base/" +
                    // "a.json" gives "base/a.json". .Result blocks until the PUT ends.
                    if (!client.PutAsync(url.TrimEnd('/') + "/" + Path.GetFileName(path), content).Result.IsSuccessStatusCode)
                        return false;
                    // The file is deleted only after a success status.
                    File.Delete(path);
                    return true;
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
    }
}
