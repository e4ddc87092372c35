/*
 * Stores the app's local data: account, user profile and previous-vehicle JSON go in
 * SecureStorage, diagnostic settings go in Preferences, DTC scan records and session logs go in
 * cache-directory files, and PDF scan reports sit in an app-data directory. The constructor
 * fetches the Connection and IResources services, tracks network status through the
 * OnNetworkChanged event, loads the DTC scan record list from its cache file and starts an empty
 * in-memory session log list. Each record list has its own lock object. Add and remove methods
 * change a list under its lock, serialize a snapshot, and then rewrite the whole cache file
 * outside the lock. General helpers build paths under the cache, documents and app-data folders,
 * and read or write JSON, text and bytes, choosing FileMode.Truncate or FileMode.CreateNew by
 * whether the file already exists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading.Tasks;
//
using JalvoRix.JSCOM;
using JalvoRix.Util;
using JalvoRix.Util.CloudStorage;
//
using Newtonsoft.Json;
using VehicleDiagnostics.Defines;
using Xamarin.Essentials;
using Xamarin.Forms;

[assembly: Dependency(typeof(JalvoRix.Model.DataMngr))]
namespace JalvoRix.Model
{
	public class DataMngr
	{
		/// <summary>
		/// Cache-root file holding a JSON array of DTC scan record strings; it is read at
		/// construction and rewritten after every add or successful remove.
		/// </summary>
		public const string DTC_RECORDS_FILE = "dtc_scan_records";
		/// <summary>
		/// Sub-directory name that GetPdfScanReportNameInfo passes to
		/// IResources.MapDirectoryToLocal when listing PDF scan reports.
		/// </summary>
		public const string PDF_SCAN_REPORTS_DIRECTORY = "DtcScanReports";
		/// <summary>
		/// Cache-root file for session logs; the constructor deletes it, and
		/// RemoveSessionLogRecordById writes the current list back to it.
		/// </summary>
		public const string SESSION_LOG_RECORDS_FILE = "session_log_records";

		//
		//  This file was supposed to be deleted when there old data format was used but
		//  this was overlooked.   We need to verify that this file has been deleted before
		//  using the new dtc file.
		public const string DTC_RECORDS_FILE_OLD = "dtc_scans_";

		/// <summary>
		/// Seeded from the Connection service in the constructor and replaced by OnNetworkChanged
		/// each time the service raises its event.
		/// </summary>
		public InternetChangedArgs NetworkStatus;

		/// <summary>
		/// Global IResources instance, used to map the PDF directory and to open report files.
		/// </summary>
		IResources fileResource;

		Connection _connection;

		//
		//  Session Log Records
		protected List<SessionLogRecord> _sessionLogRecords;
		/// <summary>
		/// Returns the list reference itself rather than a copy; the lock covers only the read of
		/// the field.
		/// </summary>
		public List<SessionLogRecord> SessionLogRecords
		{
			get
			{
				lock(_sessionLogRecordsLock)
				{
					return _sessionLogRecords;
				}
			}
		}
        /// <summary>
        /// Guards _sessionLogRecords; it is created at the end of the constructor, so the members
        /// that lock on it need construction to have finished.
        /// </summary>
        protected object _sessionLogRecordsLock;

        //
        //  DTC Scan Records
        protected List<string> _dtcScanRecordList;
        /// <summary>
        /// Guards _dtcScanRecordList during add, remove, indexed read, count and serialization.
        /// </summary>
        protected object _dtcScanRecordsLock;

		/// <summary>
		/// Serializes the reads in ReadJsonObjectFromFile and ReadFileAsString for this instance;
		/// the write methods do not take it.
		/// </summary>
		protected object _readFileLock = new object();

		private object settingsLock = new object();

		/// <summary>
		/// Cached parse of the stored account JSON, refreshed by the account get and set methods;
		/// InitializeSessionLogRecord reads its fields.
		/// </summary>
		public JsonAccountInfo AccountInfo { get; set; }
		/// <summary>
		/// Cached parse of the stored profile JSON, refreshed by the profile get and set methods.
		/// </summary>
		public JsonUserProfile UserProfile { get; set; }

        JsonDiagnosticSettings _diagnosticSettings;
		/// <summary>
		/// Loaded lazily on first read from the "diag_settings" Preferences key. A missing key
		/// returns the empty-string default, so defaults are built and stored at once and later
		/// reads get the same values. The setter writes through to Preferences and needs a non-null
		/// value because it calls value.ToJson().
		/// </summary>
		public JsonDiagnosticSettings DiagnosticSettings
		{
			get
			{
				if (_diagnosticSettings == null)
				{
					string settingsJson = Preferences.Get("diag_settings", string.Empty);
					if(!settingsJson.Equals(String.Empty))
					{
						_diagnosticSettings = JsonConvert.DeserializeObject<JsonDiagnosticSettings>(settingsJson);
					}
					else
					{
						_diagnosticSettings = JsonDiagnosticSettings.GetDefaultDiagnosticSettings();
						Preferences.Set("diag_settings" , _diagnosticSettings.ToJson());
					}
				}

				return _diagnosticSettings;
			}
			set
			{
				_diagnosticSettings = value;
				Preferences.Set("diag_settings" , value.ToJson());
			}
		}

		/// <summary>
		/// Order matters here: the services are fetched before use, the initial network status is
		/// read before the handler is attached, the DTC list is loaded from disk, and the session
		/// log list always starts empty.
		/// </summary>
		public DataMngr()
		{
			//
			//  Connection service...
            _connection = DependencyService.Get<Connection>(DependencyFetchTarget.GlobalInstance);

            //
            //  The fileResource service is used for determining the data directory on the device.
            fileResource = DependencyService.Get<IResources>(DependencyFetchTarget.GlobalInstance);

            NetworkStatus = _connection.GetNetworkStatus();
            _connection.OnNetworkChanged += OnNetworkChanged;

            // GetDtcScanRecords first deletes the legacy DTC_RECORDS_FILE_OLD file. A missing or
            // unparsable current file gives an empty list.
            _dtcScanRecordList = GetDtcScanRecords();
            _dtcScanRecordsLock = new object();

            //  Delete the old session log records file in the 2.0 deployment.   Now the session log
            //  records are stored along with the dtce records.
            ClearLocalStorageRecords(SESSION_LOG_RECORDS_FILE);            
            // Session logs are not reloaded from disk, so each construction starts with an empty
            // in-memory list after the old file is removed.
            _sessionLogRecords = new List<SessionLogRecord>();
            _sessionLogRecordsLock = new object();
        }

        /// <summary>
        /// Removes only the stored Preferences key; the cached _diagnosticSettings field is left as
        /// it is.
        /// </summary>
        public void ClearDiagnosticSettings()
        {
			Preferences.Remove("diag_settings");
        }

		/// <summary>
		/// Attached to Connection.OnNetworkChanged in the constructor; it only stores the newest
		/// event args.
		/// </summary>
		private void OnNetworkChanged(object sender, InternetChangedArgs e)
		{
			NetworkStatus = e;
		}

		//
		//  AccountInformation       
		public async Task SetAccountInformationJsonAsync(string accountInfoJson)
		{
			// AccountInfo is cleared first. The JSON is saved to SecureStorage before it is
			// parsed, so if parsing throws, the stored value stays and AccountInfo remains null.
			AccountInfo = null;

			if (accountInfoJson != null)
			{
				await SecureStorage.SetAsync("login_info", accountInfoJson);
				AccountInfo = JsonConvert.DeserializeObject<JsonAccountInfo>(accountInfoJson);
			}
			else
			{
				// A null argument deletes the stored entry and leaves AccountInfo null.
				SecureStorage.Remove("login_info");
			}
		}

		public async Task<string> GetAccountInformationJsonAsync()
		{
			// A missing key yields null, which also clears AccountInfo. ConfigureAwait(false)
			// means the assignment may run off the caller's synchronization context.
			var result = await SecureStorage.GetAsync("login_info").ConfigureAwait(false);
			AccountInfo = (result != null) ? JsonConvert.DeserializeObject<JsonAccountInfo>(result) : null;
			return result;
		}

		public async Task SetUserProfileJsonAsync(String jsonString)
		{
			// Same pattern as the account methods: clear, store, then parse, with a null argument
			// deleting the "user_profile" entry.
			UserProfile = null;

			if(jsonString != null )
			{
				await SecureStorage.SetAsync("user_profile", jsonString);
				UserProfile = JsonConvert.DeserializeObject<JsonUserProfile>(jsonString);
			}
			else
			{
				SecureStorage.Remove("user_profile");
				UserProfile = null;
			}
		}
		public async Task <string> GetUserProfileJsonAsync()
		{
			// A missing key returns null and clears UserProfile; the continuation may run off the
			// caller's context.
			var result = await SecureStorage.GetAsync("user_profile").ConfigureAwait(false);
			UserProfile = (result != null) ? JsonConvert.DeserializeObject<JsonUserProfile>(result) : null;
			return result;
		}

        public async Task SetPreviousVehiclesListJsonAsync(string previousVehicleJson)
        {
            // Nothing is parsed here: the JSON is stored exactly as given, and null deletes the
            // "previous_vehicles_list" entry.
            if (previousVehicleJson != null)
            {
                await SecureStorage.SetAsync("previous_vehicles_list", previousVehicleJson);
            }
            else
            {
                SecureStorage.Remove("previous_vehicles_list");
            }
        }			

		public async Task<string> GetPreviousVehiclesListJsonAsync()
		{
			// Returns null when nothing has been stored.
			return await SecureStorage.GetAsync("previous_vehicles_list").ConfigureAwait(false);
		}

        //  
        //  Session Log Records
        public SessionLogRecord InitializeSessionLogRecord()
        {
            // Requires AccountInfo to be loaded; reading its fields throws NullReferenceException
            // when it is null. The new record is only returned, not added to the list;
            // AddSessionLogRecord does that.
            SessionLog sessionLog = new SessionLog
            {
                shopname = AccountInfo.shopName,
                userId = AccountInfo.userId,
                siteId = AccountInfo.siteId,
                appVersion = AppInfo.VersionString,
                clientInfo = HardwareInfo.Instance.Description,
                vin = string.Empty
            };
            return new SessionLogRecord { sessionLog = sessionLog };
        }

        /// <summary>
        /// The list is serialized into a string under the lock, and the file write happens after
        /// the lock is released, so file I/O never holds _sessionLogRecordsLock.
        /// </summary>
        async Task UpdateSessionLogRecordsAsync()
        {
            string sessionLogRecords = string.Empty;
            lock (_sessionLogRecordsLock)
            {
                sessionLogRecords = JsonConvert.SerializeObject(_sessionLogRecords);
            }
            await UpdateCacheDataRecordFileAsync(SESSION_LOG_RECORDS_FILE, sessionLogRecords);
        }

        /// <summary>
        /// recordName is relative to the cache directory; a missing file is a no-op.
        /// </summary>
        void ClearLocalStorageRecords(string recordName)
        {
            string deviceDataPath = Path.Combine(FileSystem.CacheDirectory, recordName);
            if (File.Exists(deviceDataPath))
            {
                File.Delete(deviceDataPath);
            }
        }
        /// <summary>
        /// A missing file makes GetFileInfoFromCacheData return an empty string, which gives a new
        /// empty list. No catch surrounds the deserialization, so malformed JSON throws to the
        /// caller.
        /// </summary>
        List<SessionLogRecord> GetSessionLogRecords()
        {
            var sessionLogRecords = new List<SessionLogRecord>();

            //
            //  If we can't read the file then we'll just 
            //  start with a new list
            var dataFileInfo = GetFileInfoFromCacheData(SESSION_LOG_RECORDS_FILE);
            if (dataFileInfo != string.Empty)
            {
                sessionLogRecords = JsonConvert.DeserializeObject<List<SessionLogRecord>>(dataFileInfo);
            }
            return sessionLogRecords;
        }
        //  Gets the file info as a string from the cache data file or the specified sub directory.
        public string GetFileInfoFromCacheData(string fileName, string directoryName = null)
        {
            // The empty string stands for "nothing read", so a missing file and an existing empty
            // file give the same result.
            var retVal = string.Empty;

            var cacheDataPath = FileSystem.CacheDirectory;
            // Both null and empty directoryName mean the cache root. For example, ("a.json",
            // "Logs") reads CacheDirectory/Logs/a.json.
            if (directoryName != null && directoryName != string.Empty)
            {
                fileName = Path.Combine(directoryName, fileName);
            }
            string deviceDataPath = Path.Combine(cacheDataPath, fileName);
            if (File.Exists(deviceDataPath))
            {
                // Opens with FileMode.Open and no lock, unlike ReadFileAsString; read errors
                // propagate.
                using (FileStream fs = new FileStream(deviceDataPath, FileMode.Open))
                {
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        retVal = sr.ReadToEnd();
                    }
                }
            }
            return retVal;
        }

        //
        //  PDF Scan Reports
        //
        //
        //  User has requested to get PDF reports that may or may not be password protected.
        //  This method only deals with loading the list of files in the PDF_SCAN_REPORTS_DIRECTORY
        //  directory.   The caller is responsible for all opening, closing and reading the files.
        public List<string> GetPdfFileNamesFromAppDataDirectory(string subDirectoryName = null, bool removePathInfo = false)
        {
            var filesInfo = new List<string>();

            // The directory path comes entirely from the IResources service, and a null
            // subDirectoryName is passed straight through to it.
            string pdfReportsPath = fileResource.MapDirectoryToLocal(subDirectoryName);

            if (Directory.Exists(pdfReportsPath))
            {
				var files = Directory.GetFiles(pdfReportsPath);
				if (files != null)
				{
					List<FileInformation> filesInformation = new List<FileInformation>();
					foreach (var file in files)
					{
						// name holds the full path returned by Directory.GetFiles, so the list
						// below carries full paths.
						var fileInformation = new FileInformation
						{
							name = file,
							lastUpdateDateTime = File.GetLastWriteTime(file)
						};
						filesInformation.Add(fileInformation);
					}

					//
					//  Sort the information by date time
					filesInformation.Sort((x, y) => DateTime.Compare(y.lastUpdateDateTime, x.lastUpdateDateTime));

					//  To match the previous implementation where the scan yields the most recent
					//  scan at the top. 
					foreach (var fileInformation in filesInformation)
					{
						// Every backslash is doubled, so C:\r\a.pdf becomes C:\\r\\a.pdf;
						// DeletePdfScanReportByName and ReadPdfScanReport undo this before
						// touching the file. Paths with forward slashes come out unchanged.
						filesInfo.Add(fileInformation.name.Replace("\\", "\\\\"));
					}
				}
            }
            return filesInfo;
        }

        /// <summary>
        /// The record is added to the in-memory list and handed to CloudStorage; the local session
        /// log file is not written here.
        /// </summary>
        public async Task AddSessionLogRecord(SessionLogRecord sessionLogRecord)
        {
            //
            //  The SessionLogRecords is read for serialization on a different thread so making it 
            //  thread safe with a lock here.
            lock (_sessionLogRecordsLock)
            {
                // There is no null check, so a null record can enter the list;
                // RemoveSessionLogRecordById purges nulls before matching.
                _sessionLogRecords.Add(sessionLogRecord);
            }

            //
            //  Many records may be added prior to eventually being sent to the serveer so, not necessarily 
            //  writing the current record to the local storage records.
            CloudStorage.Instance.StoreSessionLog(sessionLogRecord); 

            // Nothing real is awaited, so the returned task is already complete when the method
            // returns.
            await Task.CompletedTask;
        }

        /// <summary>
        /// Resolves the path under AppDataDirectory. A missing file returns FAIL with a message;
        /// otherwise the result of DeleteFile is returned.
        /// </summary>
        public ResponseStatus DeleteFileFromAppDataDirectory(string subDirectoryName = null, string fileName = null)
        {
            string path = GetAppDataDirectoryPath(subDirectoryName, fileName);

            // Starts as FAIL so the not-found branch only has to add a message; a null fileName
            // leaves the message ending after "Storage ".
            var response = new ResponseStatus(RETURN_CODE.FAIL);
            if (File.Exists(path))
            {
                response = DeleteFile(path);
            }
            else
            {
                response.Message = "File not found in Application Storage " + fileName;
            }

            return response;
        }
        /// <summary>
        /// Any exception from File.Delete is turned into a FAIL response carrying the exception
        /// message, instead of propagating.
        /// </summary>
        private ResponseStatus DeleteFile(string path)
        {
            var response = new
            ResponseStatus(RETURN_CODE.FAIL);
            try
            {
                File.Delete(path);
                response = new ResponseStatus(RETURN_CODE.REQUEST_COMPLETED);
            }
            catch (Exception e)
            {
                response.Message = e.Message;
            }
            return response;
        }

        /// <summary>
        /// Null parts become empty strings, which Path.Combine skips. ("Reports", null) gives
        /// AppDataDirectory/Reports, and both null give AppDataDirectory itself.
        /// </summary>
        public string GetAppDataDirectoryPath(string subDirectoryName = null, string fileName = null)
        {
            string appDataPath = FileSystem.AppDataDirectory;

            subDirectoryName = subDirectoryName != null ? subDirectoryName : string.Empty;
            fileName = fileName != null ? fileName : string.Empty;

            return Path.Combine(appDataPath, subDirectoryName, fileName);
        }

        /// <summary>
        /// Returns how many records matched, and rewrites the cache file only when at least one was
        /// removed.
        /// </summary>
        public async Task<int> RemoveSessionLogRecordById(uint sessionIdRecord)
        {
            int numItemsRemoved = 0;

            lock (_sessionLogRecordsLock)
            {
                //
                //  Remove any null items in the list if they exist
                _sessionLogRecords.RemoveAll(x => x == null);
                // Nulls were purged on the line above so this predicate never dereferences null;
                // nulls removed there are not counted in the result.
                numItemsRemoved = _sessionLogRecords.RemoveAll(x => x.sessionLogId == sessionIdRecord);
            }

            if (numItemsRemoved > 0)
            {
                await UpdateSessionLogRecordsAsync();
            }
            return numItemsRemoved;
        }

        /// <summary>
        /// When the list is null or empty, jsonScanRecords stays an empty string and the file is
        /// truncated to zero length. GetDtcScanRecords reads that back as a fresh empty list.
        /// </summary>
        private async Task UpdateDtcScanRecordsAsync()
        {
            string jsonScanRecords = string.Empty;

            //
            //  DataMngr::UpdateDtcScanRecordsAsync() runs on its own thread so we need to make
            //  the serialization synchronous since the list could be updated via the 
            //  user from the user thread.
            lock (_dtcScanRecordsLock)
            {
                if (_dtcScanRecordList != null && _dtcScanRecordList.Count > 0)
                {
                    jsonScanRecords = JsonConvert.SerializeObject(_dtcScanRecordList);
                }
            }
            await UpdateCacheDataRecordFileAsync(DTC_RECORDS_FILE, jsonScanRecords);
        }

        //  
        //  This method was not ment to be public, had the access set as 
        //  such for the purposes of testing.   Its mean to be a private
        //  method.
        public async Task UpdateCacheDataRecordFileAsync(string directoryName, string fileName, string recordData)
        {
            string deviceDataPath = GetCacheDataFilePath(fileName, directoryName);
            await UpdateFileRecordDataAsync(deviceDataPath, recordData);
        }

        /// <summary>
        /// Creates the sub-directory if it is missing so that later writes into it succeed; the
        /// file itself is not created. An empty directoryName resolves to the cache root.
        /// </summary>
        public string GetCacheDataFilePath(string fileName, string directoryName = null)
        {
            string deviceDataPath = string.Empty;

            var cacheDataPath = FileSystem.CacheDirectory;
            if (directoryName != null)
            {
                deviceDataPath = Path.Combine(cacheDataPath, directoryName);
                if (!Directory.Exists(deviceDataPath))
                {
                    Directory.CreateDirectory(deviceDataPath);
                }
                deviceDataPath = Path.Combine(deviceDataPath, fileName);
            }
            else
            {
                deviceDataPath = Path.Combine(cacheDataPath, fileName);
            }
            return deviceDataPath;
        }

        /// <summary>
        /// Same as GetCacheDataFilePath, but rooted at the MyDocuments special folder.
        /// </summary>
        public string GetSpecialFilePath(string fileName, string directoryName = null) 
        {
            string deviceDataPath = string.Empty;
            var deviceSpecialDataPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.MyDocuments);
            if (directoryName != null)
            {
                deviceDataPath = Path.Combine(deviceSpecialDataPath, directoryName);
                if (!Directory.Exists(deviceDataPath))
                {
                    Directory.CreateDirectory(deviceDataPath);
                }
                deviceDataPath = Path.Combine(deviceDataPath, fileName);
            }
            else
            {
                deviceDataPath = Path.Combine(deviceSpecialDataPath, fileName);
            }
            return deviceDataPath;
        }

        /// <summary>
        /// Same as GetCacheDataFilePath, but rooted at FileSystem.AppDataDirectory.
        /// </summary>
        public string GetFilePath(string fileName, string directoryName = null) 
        {
            string deviceDataPath = string.Empty;
            var deviceAppDataPath = FileSystem.AppDataDirectory;
            if (directoryName != null)
            {
                deviceDataPath = Path.Combine(deviceAppDataPath, directoryName);
                if (!Directory.Exists(deviceDataPath))
                {
                    Directory.CreateDirectory(deviceDataPath);
                }
                deviceDataPath = Path.Combine(deviceDataPath, fileName);
            }
            else
            { 
                    deviceDataPath = Path.Combine(deviceAppDataPath, fileName);
            }
            return deviceDataPath;
        }

        /// <summary>
        /// Overload for files at the cache root, used for both record files.
        /// </summary>
        public async Task UpdateCacheDataRecordFileAsync(string fileName, string recordData)
        {
            string deviceDataPath = GetCacheDataFilePath(fileName);
            await UpdateFileRecordDataAsync(deviceDataPath, recordData);
        }

        public JsonResponse SaveJsonObjectToFile(string path, object jsonObject)
        {
            var response = new JsonResponse(RETURN_CODE.FAIL);

            // A null path or object returns FAIL with no error message.
            if ((path == null) || (jsonObject == null))
            {
                return response;
            }

            //  Truncate the file if it already exists, otherwise create it.
            var fileMode = File.Exists(path)
                           ? FileMode.Truncate : FileMode.CreateNew;

            //  Note.  I did not reference the DataMngr instance here
            //  because we may not want to serialize to this exact file, and
            //  I'd like this call to remain generalized for the future. 
            try
            {
                // FileMode.Truncate needs an existing file and FileMode.CreateNew needs an absent
                // one, so the mode matches the File.Exists check above. If that changes in
                // between, the constructor throws and the catch reports it.
                using (FileStream fs = new FileStream(path, fileMode))
                using (StreamWriter sw = new StreamWriter(fs))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    // Uses default JsonSerializer settings. Only the outer using statements flush
                    // and close the stream, so success is reported after the block ends.
                    var serializer = new JsonSerializer();
                    serializer.Serialize(writer, jsonObject);
                }

                response = new JsonResponse(RETURN_CODE.REQUEST_COMPLETED);
            }
            catch (Exception e)
            {
                response.ErrorMessage = e.Message;
            }
            return response;
        }

        //
        //  Retruns RETURN_CODE.REQUEST_COMPLETED on success.
        //          RETURN_CODE.FAIL in the event of a failure along with a message.
        public async Task<JsonResponse> SaveJsonObjectToFileAsync(string path, object jsonObject)
        {
            JsonResponse jsonResult = new JsonResponse(RETURN_CODE.FAIL);

            // SaveJsonObjectToFile already catches I/O exceptions, so Task.Run only moves the work
            // to the thread pool; jsonResult is replaced with the inner result.
            await Task.Run(() =>
            {
                jsonResult = SaveJsonObjectToFile(path, jsonObject);
            });
            return jsonResult;
        }

        /// <summary>
        /// Returns default(T) when the file is absent; deserialization exceptions surface when the
        /// Task.Run is awaited.
        /// </summary>
        public async Task<T> ReadJsonObjectFromFileAsync<T>(string path)
        {
            T deserializedObject = default;

            await Task.Run(() =>
            {
                deserializedObject = ReadJsonObjectFromFile<T>(path);
            });

            return deserializedObject;
        }

        public T ReadJsonObjectFromFile<T>(string path)
        {
            T deserializedObject = default;

            //
            //  This lock should be module wide when reading files since it is shared by all instances of JSCOM
            if (File.Exists(path))
            {
                // The existence check runs before the lock, and only the open and deserialize
                // steps are serialized.
                lock (_readFileLock)
                {
                    using (FileStream fs = new FileStream(path, FileMode.Open))
                    using (StreamReader sr = new StreamReader(fs))
                    {
                        JsonSerializer serializer = new JsonSerializer();
                        // A file containing the JSON literal null deserializes to null.
                        deserializedObject = (T)serializer.Deserialize(sr, typeof(T));
                    }
                }
            }
            return deserializedObject;
        }

        //
        //  Mainly used for testing the contents of a file
        public string ReadFileAsString(string path)
        {
            // A missing file and an empty file both return an empty string.
            string retVal = string.Empty;
            if (File.Exists(path))
            {
                lock (_readFileLock)
                {
                    retVal = File.ReadAllText(path);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Replaces the whole file without taking any lock. An empty recordData leaves a
        /// zero-length file.
        /// </summary>
        public async Task UpdateFileRecordDataAsync(string path, string recordData)
        {
            var fileMode = File.Exists(path) ? FileMode.Truncate : FileMode.CreateNew;

            using (FileStream fileStream = new FileStream(path, fileMode))
            {
                using (StreamWriter writer = new StreamWriter(fileStream))
                {
                    await writer.WriteAsync(recordData);
                }
            }
        }

        /// <summary>
        /// File.WriteAllLines creates or overwrites the file, writing each list entry as one line.
        /// </summary>
        public void WriteStringsToCacheDataDirectory(List<String> fileInfo, string fileName, string subDirectoryName = null)
        {
            var path = GetCacheDataFilePath(fileName, subDirectoryName);
            File.WriteAllLines(path, fileInfo);
        }
        /// <summary>
        /// Writes under MyDocuments one byte at a time, creating the sub-directory through
        /// GetSpecialFilePath when needed.
        /// </summary>
        public void WriteBinaryFileInfoToUserLocalDataDirectory(List<byte> fileInfo, string fileName, string subDirectoryName = null)
        {
            var path = GetSpecialFilePath(fileName, subDirectoryName);
            //  Prepare for writing
            var fileMode = File.Exists(path) ? FileMode.Truncate : FileMode.CreateNew;

            using (FileStream fs = new FileStream(path, fileMode))
            using (BinaryWriter writer = new BinaryWriter(fs))
            {
                foreach (byte data in fileInfo)
                {
                    writer.Write(data);
                }
            }
        }
        /// <summary>
        /// Each byte becomes the char with the same code, for example 0x41 to 'A' and 0xE9 to 'é';
        /// no text decoding is applied.
        /// </summary>
        public string GetBinaryFileInfoString(List<byte> fileInfo)
        {
            var sb = new StringBuilder();
            foreach (byte data in fileInfo)
            {
                sb.Append((char)data);
            }
            return sb.ToString();
        }
        /// <summary>
        /// Called from the constructor before _dtcScanRecordsLock exists, so it takes no lock.
        /// </summary>
        List<string> GetDtcScanRecords()
        {
            //
            //  Delete the old records file.   This was not being deleted
            //  for the previous deployment.    It will be cleared now just
            //  ensure it is cleared.
            ClearLocalStorageRecords(DTC_RECORDS_FILE_OLD);

            var scanRecords = new List<string>();

            //
            //  If we can't read the file then we'll just 
            //  start with a new list
            var dataFileInfo = GetFileInfoFromCacheData(DTC_RECORDS_FILE);
            if (dataFileInfo != string.Empty)
            {
                try
                {
                    // Any parse error falls back to an empty list, unlike GetSessionLogRecords,
                    // which lets errors throw.
                    scanRecords = JsonConvert.DeserializeObject<List<string>>(dataFileInfo);
                }
                catch
                {
                    scanRecords = new List<string>();
                }
            }
            return scanRecords;
        }

        /// <summary>
        /// Lists report paths newest first, with backslashes doubled as described in
        /// GetPdfFileNamesFromAppDataDirectory.
        /// </summary>
        public List<string> GetPdfScanReportNameInfo()
        {
            return GetPdfFileNamesFromAppDataDirectory(PDF_SCAN_REPORTS_DIRECTORY);
        }

        public ResponseStatus DeletePdfScanReportByName(string fileName)
        {
            // fileName must not be null, since Contains is called on it. For example, C:\\r\\a.pdf
            // becomes C:\r\a.pdf, while a path with only single backslashes has no doubled pairs
            // and stays the same.
            if (fileName.Contains("\\"))
            {
                //  Just to make sure the names are unencoded...
                fileName = fileName.Replace("\\\\", "\\");
            }
            if (File.Exists(fileName))
            {
                return DeleteFile(fileName);
            }
            else
            {
                return new ResponseStatus(RETURN_CODE.FAIL, "File not found " + fileName);
            }
        }

        /// <summary>
        /// Undoes the backslash doubling the same way, and returns null rather than throwing when
        /// the file is missing.
        /// </summary>
        public byte[] ReadPdfScanReport(string filename)
        {
            if (filename.Contains("\\"))
            {
                //  Just to make sure the names are unencoded...
                filename = filename.Replace("\\\\", "\\");
            }
            if (File.Exists(filename))
            {
                return File.ReadAllBytes(filename);
            }
            else
            {
                return null;
            }
        }

        public async Task<string> OpenPdfScanReport(string filename)
        {
            // Only the file-name part is passed to IResources.OpenAsync, so a full path like
            // C:\\r\\a.pdf is sent as a.pdf. A null result is returned as an empty string.
            string filePath = await fileResource.OpenAsync(Path.GetFileName(filename), "application/pdf");
            if (filePath != null)
            {
                return filePath;
            }
            else
            {
                return string.Empty;
            }
        }

        public async Task<int> RemoveDtcScanRecordByScanId(uint dtcRecordScanId)
        {
            int numItemsRemoved = 0;

            lock (_dtcScanRecordsLock)
            {
                // Each stored JSON string is parsed to JsonScanRecord to compare scanId. Every
                // match is removed, so two records with scanId 7 both go and the method returns 2.
                numItemsRemoved = _dtcScanRecordList.RemoveAll(x => JsonConvert.DeserializeObject<JsonScanRecord>(x).scanId == dtcRecordScanId);
            }
            if (numItemsRemoved > 0)
            {
                await UpdateDtcScanRecordsAsync();
            }

            return numItemsRemoved;
        }

        public async Task AddDtcScanRecord(JsonScanRecord scanRecord)
        {
            //
            //  DataMngr::UpdateDtcScanRecordsAsync() runs on its own thread so we need to make
            //  the serialization synchronous here.
            string scanRecordJson = scanRecord.ToJson();
            await AddDtcScanRecord(scanRecordJson);
        }

        /// <summary>
        /// Appends under the lock and then rewrites the entire DTC file with every stored record.
        /// </summary>
        public async Task AddDtcScanRecord(string scanRecordJson)
        {
            lock (_dtcScanRecordsLock)
            {
                _dtcScanRecordList.Add(scanRecordJson);
            }
            await UpdateDtcScanRecordsAsync();
        }

        public JsonScanRecord PeakNextDtcScanRecord()
        {
            //  Need to check the type of the request before deserializing:
            JsonScanRecord retVal = null;
            // Reads the last element, which is the most recently added record, without removing
            // it. With an empty list the index is -1, GetScanRecordAt returns an empty string, and
            // the method returns null.
            string record = GetScanRecordAt(_dtcScanRecordList.Count - 1);

            if (record != string.Empty)
            {
                // The first parse only reads eventName. The record is then parsed again as its
                // concrete type, and any eventName other than "read codes", including null, is
                // parsed as a clear-codes record.
                retVal = JsonConvert.DeserializeObject<JsonScanRecord>(record);
                if (retVal.eventName == "read codes")
                {
                    retVal = JsonConvert.DeserializeObject<JsonTroubleCodeScanRecord>(record);
                }
                else
                {
                    retVal = JsonConvert.DeserializeObject<JsonClearCodesScanRecord>(record);
                }
            }
            return retVal;
        }

        /// <summary>
        /// Returns an empty string when the index is out of range or the list is null, since the
        /// null-conditional comparison is then false.
        /// </summary>
        protected string GetScanRecordAt(int index)
        {
            string scanRecordJson = string.Empty;

            lock (_dtcScanRecordsLock)
            {
                if (index >= 0 && _dtcScanRecordList?.Count > index)
                {
                    scanRecordJson = _dtcScanRecordList[index];
                }
            }
            return scanRecordJson;
        }

        /// <summary>
        /// Returns 0 when the list is null.
        /// </summary>
        public int GetNumberOfStoredDtcRecords()
        {
            int numOfRecords = 0;

            lock (_dtcScanRecordsLock)
            {
                if (_dtcScanRecordList != null)
                {
                    numOfRecords = _dtcScanRecordList.Count;
                }
            }
            return numOfRecords;
        }
        /// <summary>
        /// Pairs a full file path with its last write time so that
        /// GetPdfFileNamesFromAppDataDirectory can sort the reports newest first.
        /// </summary>
        public struct FileInformation
        {
            public string name;
            public DateTime lastUpdateDateTime;
        }
    }
}
