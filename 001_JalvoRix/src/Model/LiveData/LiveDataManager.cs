/*
 * Manages the flow of live sensor values between the vehicle connection and the JavaScript front
 * end, and records, saves, deletes and replays those values. Incoming updates land in
 * activeParameterDict, which holds the latest value per id, and in updatedParametersDict, which
 * holds values not yet posted; a self-restarting 50 ms timer posts the pending ones to JavaScript.
 * While a recording is active, a 200 ms timer and every non-empty post append frames of the
 * current values to it. After StopLiveDataRecording, SaveLiveDataRecording writes the frames file
 * and prepends a header to a cached list that is persisted as live_data_info. Playback calls first
 * go through GetLiveDataPlaybackObject, which selects or builds the LiveDataPlayback for an id and
 * forwards its frame and finished events to JavaScript.
 */
using JalvoRix.JSCOM;
using JalvoRix.Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VehicleDiagnostics;
using VehicleDiagnostics.BelroVio;
using VehicleDiagnostics.Defines;
using Xamarin.Forms;
using System.Resources;
using System.Timers;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.IO;

[assembly: Dependency(typeof(JalvoRix.Model.LiveData.LiveDataManager))]
namespace JalvoRix.Model.LiveData
{
    public class LiveDataManager
    {
        /// <summary>
        /// A prefix is joined with a LiveDataId and ".json" to form a cache file name; this class
        /// itself only builds names with the frames prefix.
        /// </summary>
        public const string LIVE_DATA_FRAMES_PREFIX = "live_data_frames_";
        public const string LIVE_DATA_SAMPLES_PREFIX = "live_data_samples_";
        public const string LIVE_DATA_MARKS_PREFIX = "live_data_marks_";
        public const string LIVE_DATA_RECORDINGS_DIRECTORY = "LiveDataRecordings";


        /// <summary>
        /// Null means not loaded yet; the getter fills it on first access and later code edits this
        /// same list in memory.
        /// </summary>
        List<LiveDataRecordingHeader> _liveDataRecordingInfoList;
        public List<LiveDataRecordingHeader> LiveDataRecordingInfoList
        {
            get
            {
                 // Loads at most once; after that, Insert, RemoveAll and HasBeenViewed changes act
                 // on the cached list, and UpdateLiveDataRecordingInfo writes it back.
                 if (_liveDataRecordingInfoList == null)
                 {
                    var liveDataRecordingInfoString = _dataMngr?.GetFileInfoFromCacheData("live_data_info", LIVE_DATA_RECORDINGS_DIRECTORY);
                    // A missing or empty stored string gives an empty list rather than null, so
                    // callers can use Exists, Find and Insert without null checks.
                    if( (liveDataRecordingInfoString != null) && (liveDataRecordingInfoString != String.Empty))
                    { 
                        try
                        { 
                            _liveDataRecordingInfoList = JsonConvert.DeserializeObject<List<LiveDataRecordingHeader>>(liveDataRecordingInfoString);
                            foreach( var item in _liveDataRecordingInfoList)
                            {
                                item.Units = item.Units ?? "English";
                                item.SensorDefinitions = item.SensorDefinitions ?? new List<JsonSensorDefinition>();
                                // A header without UtcStartTime has its old StartTime moved into
                                // UtcStartTime, and StartTime is rewritten as a local "yyyy/MM/dd
                                // HH:mm:ss" string built from UtcDateTime.
                                if(item.UtcStartTime == null)
                                {
                                    item.UtcStartTime = item.StartTime;
                                    item.StartTime = item.UtcDateTime.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");
                                }
                                foreach(var sensor in item.SensorDefinitions)
                                {
                                    // Inside this branch both user values are zero, so each
                                    // ternary takes the sensor default: a sensor with min 0 and
                                    // max 255 ends with user range 0 to 255.
                                    if(sensor.user_defined_min == 0 && sensor.user_defined_max == 0)
                                    {
                                        sensor.user_defined_min = sensor.user_defined_min != 0 ? sensor.user_defined_min : sensor.min;
                                        sensor.user_defined_max = sensor.user_defined_max != 0 ? sensor.user_defined_min : sensor.max;
                                    }
                                }
                                // Orders each header's sensors by the position they had in the
                                // request that started the recording.
                                item.SensorDefinitions.Sort((x, y) => x.sensorSortPosition.CompareTo(y.sensorSortPosition));
                            }

                            _liveDataRecordingInfoList.Sort((x, y) => y.CompareTo(x));  // sort most recent to oldest
                        }
                        catch
                        {
                            _liveDataRecordingInfoList = new List<LiveDataRecordingHeader>();
                        }
                    }
                    else
                    { 
                        _liveDataRecordingInfoList = new List<LiveDataRecordingHeader>();
                    }
                 }

                 return _liveDataRecordingInfoList;
            }
        }

        /// <summary>
        /// Keys are the currently subscribed parameter ids and values are their latest updates; its
        /// count decides whether the post timer keeps running and whether a recording may start.
        /// </summary>
        ConcurrentDictionary<UInt16, JsonSensorUpdate> activeParameterDict = new ConcurrentDictionary<ushort, JsonSensorUpdate>();
        /// <summary>
        /// Holds only values that changed since the last post to JavaScript, one entry per id with
        /// the newest value winning.
        /// </summary>
        ConcurrentDictionary<UInt16, JsonSensorUpdate> updatedParametersDict = new ConcurrentDictionary<UInt16, JsonSensorUpdate>();

        public IJavaScriptInterface JavaScriptInterface { get; set; }
        public event VehicleDiagnostics.DisplayPleaseWaitMessage OnDisplayPleaseWait;
        public event VehicleDiagnostics.BelroVio.AE_Client.MessageUpdate OnDisplayMessageBox;

        DataMngr _dataMngr;
        ILogger _logger;
        Timer postUpdatedParamValuesTimer;
        Timer saveLiveDataRecordingFrameTimer;
        LiveDataRecording _liveDataRecording;
        LiveDataPlayback _activeLiveDataPlayback;
        /// <summary>
        /// Interval in milliseconds between recording frames saved by
        /// saveLiveDataRecordingFrameTimer.
        /// </summary>
        double _minFrameTimeDeltaMs = 200;
        DateTime _lastFrameRecordingTime;
        /// <summary>
        /// Order of ids from the last batch request; StartLiveDataRecording uses each id's first
        /// index here as its sensorSortPosition.
        /// </summary>
        List<ushort> activeParamList = new List<ushort>();
        public int NumActiveParameters { get => activeParameterDict.Count; }
        public bool IsRecording { get => (_liveDataRecording != null) && _liveDataRecording.IsRecordingActive; }
        public int NumRecordedFrames { get => (_liveDataRecording == null) ? 0 : _liveDataRecording.NumRecordedFrames; }
        public int NumRecordedSamples { get => (_liveDataRecording == null) ? 0 : _liveDataRecording.NumRecordedSamples; }

        public LiveDataManager()
        {
            _logger = DependencyService.Get<ILogger>();
            _dataMngr = DependencyService.Get<DataMngr>();
            _liveDataRecording = null;
            _activeLiveDataPlayback = null;
        }

        public List<ushort> AddParametersToActiveParameterList(List<ushort> paramIds)   // remove duplicates and unsupported parameters before sending to vehicle
        {
            var successfulAdds = new List<ushort>();
            // Replaced on every batch call and filled with every requested id, including
            // duplicates and unsupported ones. For the request [5, 7, 5], it holds all three while
            // the method returns [5, 7], because the second add of 5 fails in TryAdd.
            activeParamList = new List<ushort>();
            foreach( var paramId in paramIds)
            {
                activeParamList.Add(paramId);
                // Result is the success flag of the returned JsonResponse, so each add completes
                // synchronously.
                if( AddParameterToActiveParameterList(paramId).Result)
                {
                    successfulAdds.Add(paramId);
                }
            }
            return successfulAdds;
        }


        public JsonResponse AddParameterToActiveParameterList(UInt16 paramId)
        {
            var response = new JsonResponse(ResponseCodes.RESOURCE_NOT_AVAILABLE);
            // An id is refused if the vehicle does not support it or a recording is running, which
            // keeps a recording's sensor set fixed; an id already in the dictionary is refused by
            // TryAdd.
            if (VehicleInfo.IsParameterSupported(paramId) && !IsRecording)
            {
                if (activeParameterDict.TryAdd(paramId, new JsonSensorUpdate(paramId)))
                {
                    response = new JsonResponse(ResponseCodes.SUCCESS);
                    // Safe to call on every add, because the timer is only created while none
                    // exists.
                    StartParameterUpdateTimer();
                }
            }
 
            return response;
        }

        public void RemoveParametersFromActiveParameterList(List<UInt16> paramIdList)
        {
            foreach ( UInt16 paramId in paramIdList)
            {
                RemoveParameterFromActiveParameterList(paramId);
            }
        }

        public bool RemoveParameterFromActiveParameterList(UInt16 paramId)
        {
            // The timer is stopped once the dictionary is empty, even if this id was not present;
            // removal is not blocked while recording.
            bool success = activeParameterDict.TryRemove(paramId, out _);
            if (activeParameterDict.Count == 0)
            {
                StopParameterUpdateTimer();
            }

            return success;
        }

        public void RemoveAllParametersFromActiveParameterList()
        {
            // Recording is stopped first so the recording is no longer active once the parameters
            // it samples are cleared.
            if( IsRecording)
            { 
                StopLiveDataRecording();
            }

            StopParameterUpdateTimer();
            activeParameterDict?.Clear();
            updatedParametersDict.Clear();
        }

        public JsonResponse StartLiveDataRecording(string vehicleDescription)
        {
            var response = new JsonResponse(ResponseCodes.ERR_FAILED);
            // Starting needs at least one active parameter and no recording already running; an
            // empty set returns ERR_FAILED with no message.
            if ((activeParameterDict.Count > 0) && !IsRecording)
            {
                _liveDataRecording = new LiveDataRecording()
                { 
                    VIN = VehicleInfo.VIN,
                    SystemName = VehicleInfo.SystemName,
                    VehicleDescription = vehicleDescription,
                };

                // The units setting is captured at start, so later settings changes do not alter
                // this recording.
                _liveDataRecording.ParameterUnits = _dataMngr.DiagnosticSettings.parameterUnits;

                foreach (var parameter in activeParameterDict)
                {
                    // First throws if the system has no sensor with this id; the serialize and
                    // deserialize round trip produces a separate object, so edits through
                    // SetUserDefinedParameterValues during recording leave VehicleInfo untouched.
                    var sensor = JsonConvert.DeserializeObject<JsonSensorDefinition>(JsonConvert.SerializeObject(VehicleInfo.SystemInformation.sensors.First(x => x.paramId == parameter.Key)));    // the recording keeps its own copy

                    // FindIndex returns -1 for ids added through the single-id method rather than
                    // the batch method, so those sensors sort ahead of the batch-ordered ones.
                    var sensorPosition = activeParamList.FindIndex(x => x == parameter.Key);
                    sensor.sensorSortPosition = sensorPosition;

                    _liveDataRecording?.SensorDefinitions.Add(sensor);
                }

                _liveDataRecording.SensorDefinitions.Sort((x, y) => x.sensorSortPosition.CompareTo(y.sensorSortPosition));    // sort sensorDefinitions by sensorSortPosition


                response = _liveDataRecording.StartRecording();
                // A single-shot timer that OnSaveLiveDataRecordingFrame restarts itself; it is
                // only created when StopLiveDataRecording has cleared the previous one.
                if (saveLiveDataRecordingFrameTimer == null)
                {
                    saveLiveDataRecordingFrameTimer = new Timer(_minFrameTimeDeltaMs);
                    saveLiveDataRecordingFrameTimer.Elapsed += OnSaveLiveDataRecordingFrame;
                    saveLiveDataRecordingFrameTimer.AutoReset = false;
                    saveLiveDataRecordingFrameTimer.Enabled = true;
                }
            }
            else if (IsRecording)
            {
                response.ErrorMessage = "Live Data Recording Already Started";
            }

            return response;
        }

        public JsonResponse StopLiveDataRecording()
        {
            // When no recording is active this returns ERR_FAILED but still clears the frame timer
            // below.
            var response = IsRecording ? _liveDataRecording.StopRecording() : new JsonResponse(ResponseCodes.ERR_FAILED);

            saveLiveDataRecordingFrameTimer?.Stop();
            // Clearing the reference lets the next StartLiveDataRecording create a fresh timer.
            saveLiveDataRecordingFrameTimer = null;

            return response;
        }

        public JsonResponse AddMarkToActiveLiveDataRecording()
        {
            var response = new JsonResponse(ResponseCodes.ERR_FAILED);
            if (IsRecording)
            {
                response = new JsonResponse(ResponseCodes.SUCCESS);
                // The true flag marks this frame, and GetLiveDataRecordingMarksAsync later reads
                // marks back as times in seconds.
                _liveDataRecording?.AddLiveDataFrame( activeParameterDict.Values.ToList(), true);
            }
            else
            {
                response.ErrorMessage = "Live Data Recording not active";
            }

            return response;
        }

        public async Task UpdateLiveDataRecordingInfo()
        {
            // Writes the whole cached header list, loading it first through the property if it has
            // not been read yet.
            await _dataMngr?.UpdateCacheDataRecordFileAsync(LIVE_DATA_RECORDINGS_DIRECTORY,
                                                            "live_data_info",
                                                            LiveDataRecordingInfoList.ToJson());
        }

        public JsonResponse RetrieveLiveDataRecordingByUUID(String UUID)
        {
            // Always returns ERR_FAILED regardless of the id passed.
            return new JsonResponse(ResponseCodes.ERR_FAILED);
        }

        public async Task<JsonResponse> SaveLiveDataRecording()
        {
            var response = new JsonResponse(ResponseCodes.ERR_FAILED);
            // Saving is only allowed after a recording has been stopped; _liveDataRecording is
            // kept after StopLiveDataRecording so its frames and header are still available here.
            if ( (_liveDataRecording != null) && !IsRecording )
            {
                var liveDataRecordingInfo = _liveDataRecording.GetLiveDataHeader();
                // Saving the same recording twice is rejected because its LiveDataId is already in
                // the header list.
                if( !LiveDataRecordingInfoList.Exists(x => x.LiveDataId == liveDataRecordingInfo.LiveDataId) )
                {
                    var saveFramesResponse = await SaveLiveDataRecordingData(LIVE_DATA_FRAMES_PREFIX, _liveDataRecording?.LiveDataFrames);
                    try
                    {
                        if (!saveFramesResponse.Result)
                        {
                            // Throwing sends a failed frame write into the catch below, so no
                            // header is added for a recording without a frames file.
                            throw new IOException(saveFramesResponse.ErrorMessage);
                        }
                        // Inserting at index 0 keeps the cached list newest first, matching the
                        // sort applied on load.
                        LiveDataRecordingInfoList.Insert(0, liveDataRecordingInfo);
                        await UpdateLiveDataRecordingInfo();

                        response = new JsonResponse(ResponseCodes.SUCCESS);
                    }
                    catch (Exception ex)
                    {
                        response.ErrorMessage = $"Error saving live data recording: {ex.Message}";
                    }
                }
                else
                {
                    response.ErrorMessage = $"Error saving live data recording. Id {liveDataRecordingInfo.LiveDataId} already exists";
                }
            }

            // This also fires when the preconditions above fail, in which case the message carries
            // whatever ErrorMessage the default failed response holds.
            if (!response.Result)    // error saving live data recording
            {
                OnDisplayMessageBox?.Invoke(new MessageResponse() { message_type = "message_box", title = "Live Data Recording", message = response.ErrorMessage });
            }

            return response;
        }

        async Task<JsonResponse> SaveLiveDataRecordingData(string fileNamePrefix, object jsonObject)
        {
            // For a LiveDataId of "abc" the frames file is live_data_frames_abc.json inside the
            // recordings cache directory.
            string fileName = fileNamePrefix + $"{_liveDataRecording.LiveDataId}.json";
            var file = _dataMngr.GetCacheDataFilePath(fileName, LIVE_DATA_RECORDINGS_DIRECTORY);
            return await _dataMngr.SaveJsonObjectToFileAsync(file, jsonObject);
        }

        public Task<JsonResponse> DeleteLiveDataRecordingFile(string filename)
        {
            var response = new JsonResponse(ResponseCodes.ERR_FAILED);
            var file = _dataMngr.GetCacheDataFilePath(filename, LIVE_DATA_RECORDINGS_DIRECTORY);
            try
            {
                // A file that does not exist gives ERR_FAILED without an exception; I/O errors are
                // caught and their message is returned.
                if (File.Exists(file))
                {
                    File.Delete(file);
                    response = new JsonResponse(ResponseCodes.SUCCESS);
                }
            }
            catch (Exception ex)
            {
                response.ErrorMessage = ex.Message;
            }

            // All work is synchronous; the result is only wrapped in a completed Task.
            return Task.FromResult(response);
        }

        public async Task<JsonResponse> DeleteLiveDataRecordingByUUID(string uuid)
        {
            var response = new JsonResponse(ResponseCodes.ERR_FAILED);
            if (LiveDataRecordingInfoList.Exists(x => x.LiveDataId == uuid))
            {
               string fileName = LIVE_DATA_FRAMES_PREFIX + uuid + ".json";
                // The delete result is not checked, so the header entry is removed even when the
                // frames file was already gone.
                DeleteLiveDataRecordingFile(fileName);
                try
                {
                    // Removes every header with this id, then persists the shortened list.
                    LiveDataRecordingInfoList.RemoveAll(x => x.LiveDataId == uuid);
                    await UpdateLiveDataRecordingInfo();
                    response = new JsonResponse(ResponseCodes.SUCCESS);
                }
                catch (Exception ex)
                {
                    response.ErrorMessage = $"Error deleting live data recording: {ex.Message}";
                }

                
            }

            return response;
        }

        public JsonResponse GetLiveDataPlaybackObject(String liveDataId)
        {
            var response = new JsonResponse(ResponseCodes.ERR_FAILED);
            // An existing playback for the same id is reused, so repeated calls for samples, marks
            // and playback share one LiveDataPlayback.
            if( (_activeLiveDataPlayback == null) || (_activeLiveDataPlayback.LiveDataHeaderInfo.LiveDataId != liveDataId) )
            { 
                if (LiveDataRecordingInfoList.Exists(x => x.LiveDataId == liveDataId))
                {
                    var liveDataHeaderInfo = LiveDataRecordingInfoList.Find(x => x.LiveDataId == liveDataId);
                    _activeLiveDataPlayback = new LiveDataPlayback()
                    {
                         LiveDataHeaderInfo = liveDataHeaderInfo,
                    };

                    // Frames and the finish signal from the new playback are relayed to JavaScript
                    // through the handlers below.
                    _activeLiveDataPlayback.OnFramePostEvent += VehicleConnection_OnPostPlaybackFrame;
                    _activeLiveDataPlayback.OnLiveDataPlaybackFinishedEvent += VehicleConnection_OnPlaybackFinished;

                    response = new JsonResponse(ResponseCodes.SUCCESS);
                }
                else 
                {
                    // An unknown id drops any previous playback, so the pass-through playback
                    // controls become no-ops.
                    _activeLiveDataPlayback = null;
                    response.ErrorMessage = $"Live Data Recording with Id {liveDataId} not found";
                }
            }
            else
            {
                response = new JsonResponse(ResponseCodes.SUCCESS);
            }

            return response;

        }

        public async Task<Dictionary<UInt16, List<JsonLiveDataSample>>> GetLiveDataRecordingSamplesByUUID(string uuid)
        {
            return await GetLiveDataRecordingSamplesResponseByUUID(uuid);
        }

        public async Task<Dictionary<UInt16, List<JsonLiveDataSample>>> GetLiveDataRecordingSamplesResponseByUUID(string uuid)
        {
            var response = new JsonResponse(ResponseCodes.ERR_FAILED);
            var jsonLiveDataRecordingSamples = new Dictionary<UInt16, List<JsonLiveDataSample>>();
            try
            {
                // Result is the success flag of the lookup; an unknown id returns the empty
                // dictionary without showing a message.
                if (GetLiveDataPlaybackObject(uuid).Result)
                {
                    _logger?.Log($"Loading Live Data Samples for UUID {uuid}", LogType.APP_DEBUG);
                    jsonLiveDataRecordingSamples = await _activeLiveDataPlayback.GetLiveDataRecordingSamplesAsync();
                    _logger?.Log($"Finished loading live Data Sameples for UUID {uuid}", LogType.APP_DEBUG);
                    // Loading samples counts as viewing the recording, so its header is flagged
                    // and the list is persisted.
                    await SetLiveDataRecordingViewStatusByUUID(uuid, true);
                }
            }
            catch (Exception ex)
            {
                // Errors are shown to the user and not rethrown; the caller receives the
                // dictionary as it stood before the failure, usually empty.
                OnDisplayMessageBox?.Invoke(new MessageResponse() { message_type = "message_box", title = "Live Data Recording Playback", message = ex.Message });
            }

            return jsonLiveDataRecordingSamples;
        }

        public async Task<Response> GetLiveDataRecordingMarksByUUID(string liveDataId)
        {
            var recordingMarks = new List<double>();  // duration of marks in seconds
            // A failed lookup carries its not-found message into the message box below and returns
            // an empty list of marks.
            var response = GetLiveDataPlaybackObject(liveDataId);
            if( response.Result)
            { 
                recordingMarks = await _activeLiveDataPlayback.GetLiveDataRecordingMarksAsync();
                response = new JsonResponse(ResponseCodes.SUCCESS);
            }

            if (!response.Result)
            {
                OnDisplayMessageBox?.Invoke(new MessageResponse() { message_type = "message_box", title = "Live Data Recording Playback", message = response.ErrorMessage });
            }

            return new Response(response, recordingMarks);
        }

        public async Task<Response> StartLiveDataRecordingPlaybackByUUID(string liveDataId)
        {
            var response = GetLiveDataPlaybackObject(liveDataId);
            // Playback starts only when the lookup succeeded and left an active playback object.
            if (response.Result && (_activeLiveDataPlayback != null))
            {
                response = await _activeLiveDataPlayback.StartPlaybackAsync();
            }

            if (!response.Result)
            {
                OnDisplayMessageBox?.Invoke(new MessageResponse() { message_type = "message_box", title = "Live Data Recording Playback", message = response.ErrorMessage });
            }
            else
            {
                // A started playback marks the recording as viewed, just as loading its samples
                // does.
                await SetLiveDataRecordingViewStatusByUUID(liveDataId, true);
            }

            return new Response(response, null);
        }

        public JsonResponse StopLiveDataRecordingPlayback()
        {
            // Returns ERR_FAILED when no playback has been selected.
            return _activeLiveDataPlayback?.StopPlayback() ?? new JsonResponse(ResponseCodes.ERR_FAILED);
        }

        /// <summary>
        /// This and the following pass-throughs act on the playback chosen by the last
        /// GetLiveDataPlaybackObject call and do nothing when none exists.
        /// </summary>
        public void IncreaseLiveDataRecordingPlaybackRate()
        {
            _activeLiveDataPlayback?.IncreasePlaybackRate();
        }

        public void DecreaseLiveDataRecordingPlaybackRate()
        {
            _activeLiveDataPlayback?.DecreasePlaybackRate();
        }

        public void SetLiveDataRecordingPlaybackDirection(string direction)
        {
            _activeLiveDataPlayback?.SetPlaybackDirection(direction);
        }

        public void PauseLiveDataRecordingPlayback()
        {
            _activeLiveDataPlayback?.PauseLiveDataRecordingPlayback();
        }

        public void ResumeLiveDataRecordingPlayback()
        {
            _activeLiveDataPlayback?.ResumeLiveDataRecordingPlayback();
        }

        public void SkipToNextLiveDataRecordingMark()
        {
            _activeLiveDataPlayback?.SkipToNextLiveDataRecordingMark();
        }

        public void PostNextLiveDataRecordingFrame()
        {
            _activeLiveDataPlayback?.PostSingleFrame();
        }

        public Task<string> ReadJsonDataFromLocalStorage(string path)
        {
            string dataString = null;
            // A missing file yields null rather than an exception; an existing file is read fully
            // and synchronously.
            if (File.Exists(path))
            {
                using (var fileStream = new FileStream(path, FileMode.Open))
                {
                    using (var sr = new StreamReader(fileStream))
                    {
                        dataString = sr.ReadToEnd();
                    }
                }
            }

            return Task.FromResult(dataString);
        }

        public void StartParameterUpdateTimer()
        {
            // Single-shot 50 ms timer; the handler restarts it, so one handler run finishes before
            // the next interval starts.
            if (postUpdatedParamValuesTimer == null)
            {
                postUpdatedParamValuesTimer = new Timer(50);
                postUpdatedParamValuesTimer.Elapsed += OnPostUpdatedParameterValues;
                postUpdatedParamValuesTimer.AutoReset = false;
                postUpdatedParamValuesTimer.Enabled = true;
            }
        }

        public void StopParameterUpdateTimer()
        {
            // Nulling the timer lets StartParameterUpdateTimer create a new one the next time a
            // parameter is added.
            postUpdatedParamValuesTimer?.Stop();
            postUpdatedParamValuesTimer = null;
        }

        private async void OnPostUpdatedParameterValues(object sender, ElapsedEventArgs e)
        {
            if (updatedParametersDict.Count > 0)
            {
                // A snapshot is posted so entries arriving during the await are not lost or posted
                // half-way.
                var postedParameters = updatedParametersDict.ToArray();
                var response = new Response()
                {
                    Result = true,
                    ErrorMessage = "Parameter Update",
                    Data = postedParameters.Select(x => x.Value).ToList(),
                };

                // JavaScript receives only the changed values, as a list of JsonSensorUpdate
                // objects.
                await CallJavaScriptCallbackEvent("vcomm_sensor_update_event", response);

                foreach (var posted in postedParameters)    // updates that came in meanwhile are posted next time
                {
                    // Removing by key and value only deletes an entry that still holds the posted
                    // value; a newer value for the same id stays for the next tick.
                    updatedParametersDict.TryRemove(posted);
                }
                // During a recording each post also appends an unmarked frame of all current
                // values, in addition to the frames added by the 200 ms timer.
                _liveDataRecording?.AddLiveDataFrame(activeParameterDict.Values.ToList(), false);
            }

            if (activeParameterDict.Count > 0)    // restart if all parameters have not been stopped
            {
                // Stop then Start re-arms the single-shot timer for another 50 ms interval.
                postUpdatedParamValuesTimer?.Stop();
                postUpdatedParamValuesTimer?.Start();
            }
            else
            {
                // With no active parameters the timer is dropped, and the next added parameter
                // creates a new one.
                StopParameterUpdateTimer();
            }
        }

        private void OnSaveLiveDataRecordingFrame(object sender, ElapsedEventArgs e)
        {
            // Appends one more frame on each tick, including the tick on which the recording was
            // found stopped, before re-arming only while recording.
            _liveDataRecording?.AddLiveDataFrame(activeParameterDict.Values.ToList(), false);
            if (IsRecording)  // restart if recording is still active
            {
                saveLiveDataRecordingFrameTimer?.Stop();
                saveLiveDataRecordingFrameTimer?.Start();
            }
        }

        /// <summary>
        /// Relays each playback frame to JavaScript in the same Response envelope used for live
        /// updates.
        /// </summary>
        private async void VehicleConnection_OnPostPlaybackFrame(object sender, JsonLiveDataFrame jsonPlaybackFrame)
        {
                var response = new Response()
                {
                    Result = true,
                    ErrorMessage = "Live Data Frame Update",
                    Data = jsonPlaybackFrame,
                };

                await CallJavaScriptCallbackEvent("mod_post_live_data_playback_frame_event", response);        
        }

        /// <summary>
        /// Tells JavaScript that playback reached its end; no data is attached.
        /// </summary>
        private async void VehicleConnection_OnPlaybackFinished(object sender, EventArgs e)
        {
                var response = new Response()
                {
                    Result = true,
                    ErrorMessage = "Live Data Playback Finished",
                    Data = null,
                };

                await CallJavaScriptCallbackEvent("mod_live_data_playback_finished_event", response);
        }

        public void VehicleConnection_OnSensorsUpdateReceived(object sender, List<JsonSensorUpdate> parameterList)
        {
            foreach (JsonSensorUpdate parameter in parameterList)
            {
                try
                {
                    // The indexer throws KeyNotFoundException for ids that are not subscribed,
                    // which the catch below logs and skips; only values that differ from the
                    // stored one go any further.
                    if (!activeParameterDict[parameter.paramId].Equals(parameter))
                    {
                        // AddOrUpdate replaces any pending value for this id, so only the newest
                        // value per id is posted.
                        updatedParametersDict.AddOrUpdate(parameter.paramId, parameter, (key, value) => parameter);
                        activeParameterDict[parameter.paramId] = parameter;
                    }
                }
                catch (KeyNotFoundException)
                {
                    _logger?.Log($"Parameter {parameter.paramId} not found in active parameter list", LogType.APP_DEBUG);
                }
            }
        }

        /// <summary>
        /// A lost connection stops any recording and clears all subscriptions and pending updates.
        /// </summary>
        public void VehicleConnection_OnConnectionLost(String errorMessage)
        {
            RemoveAllParametersFromActiveParameterList();
        }

        private async Task CallJavaScriptCallbackEvent(string eventName, Response response)
        {
            // Serialized once so the same JSON string is both logged and passed to JavaScript.
            var responseString = response.ToJson();

            _logger?.Log($"{eventName} {responseString}", LogType.APP_DEBUG_NO_LOGCAT);
            await JavaScriptInterface?.CallJavaScriptEvent(eventName, responseString);
        }

        public async Task<JsonResponse> SetLiveDataRecordingViewStatusByUUID(LiveDataRecordingViewedStatus viewStatus)
        {
            return await SetLiveDataRecordingViewStatusByUUID(viewStatus.liveDataId, viewStatus.hasBeenViewed);
        }

        /// <summary>
        /// Updates only the first header with this id and persists the whole list; an unknown id
        /// returns ERR_FAILED with a not-found message.
        /// </summary>
        public async Task<JsonResponse> SetLiveDataRecordingViewStatusByUUID(string uuid, bool viewedStatus = true)    
        {
            var response = new JsonResponse(ResponseCodes.ERR_FAILED) { ErrorMessage = $"Live Data Record with UUID {uuid} Not Found" };
            foreach (var item in LiveDataRecordingInfoList)
            {
                if (item.LiveDataId == uuid)
                {
                    item.HasBeenViewed = viewedStatus;
                    await UpdateLiveDataRecordingInfo();
                    response = new JsonResponse(ResponseCodes.SUCCESS);
                    break;
                }
            }
            return response;
        }

        public void SetUserDefinedParameterValues(JsonUserDefinedParameterValues userDefinedValues)
        {
            List<JsonSensorDefinition> sensorDefinitions = null;
            // While recording, the recording's own sensor copies are changed so the saved header
            // carries the user range; otherwise the system's sensor list is changed.
            if(IsRecording)
            {
                sensorDefinitions = _liveDataRecording.SensorDefinitions; 
            }
            else if(VehicleInfo.SystemInformation != null)
            {
                sensorDefinitions = VehicleInfo.SystemInformation.sensors;
            }

            if (sensorDefinitions != null)
            {
                // Every definition with the matching id gets both user-defined limits; no match
                // leaves the list unchanged.
                foreach (var item in sensorDefinitions)
                {
                    if(item.paramId == userDefinedValues.paramId)
                    { 
                        item.user_defined_max = userDefinedValues.user_defined_max;
                        item.user_defined_min = userDefinedValues.user_defined_min;
                    }
                }
            }

     
        }
    }
}
