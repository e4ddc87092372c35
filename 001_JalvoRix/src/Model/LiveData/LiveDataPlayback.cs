using System;
using System.Text;
using System.Collections.Generic;
using System.Timers;
using Xamarin.Forms;
using Xamarin.Essentials;
using System.IO;
using JalvoRix.Shared;
using JalvoRix.JSCOM;
using Newtonsoft.Json;
using VehicleDiagnostics;
using System.Threading.Tasks;

namespace JalvoRix.Model.LiveData
{
    /// <summary>
    /// This plays back one saved recording by posting its frames on a one-shot timer spaced by the
    /// recorded timestamps. The frames are read lazily from the cache folder and kept until the
    /// header changes to another id.
    /// </summary>
    public class LiveDataPlayback
    {
        /// <summary>
        /// The rate is changed by doubling or halving, so it stays a power of two between 0.125 and
        /// 8. Going past either limit snaps it back to 1.
        /// </summary>
        public const double MAX_PLAYBACK_RATE = 8.0;
        public const double MIN_PLAYBACK_RATE = 0.125;

        public event EventHandler<JsonLiveDataFrame> OnFramePostEvent;
        public event EventHandler OnLiveDataPlaybackFinishedEvent;

        public LiveDataRecordingPlaybackStatus PlaybackStatus { get; set; }

        public LiveDataRecordingHeader LiveDataHeaderInfo {
            get { return _liveDataRecordingHeader; }
            
            // Only reset the playback information if this is a truly new recording Id
            set {
                if (_liveDataRecordingHeader == null || _liveDataRecordingHeader.LiveDataId != value.LiveDataId) {
                    _liveDataRecordingHeader = value;

                    // on new frame info request, clear out the existing playback frames and marks
                    _liveDataFrames = null;
                    _liveDataMarks = null;
                }
            }
        }

        double _playbackRateMultplier = 1.0;
        /// <summary>
        /// Frames due sooner than 100 ms after the last UI post are skipped, not delayed.
        /// </summary>
        int _uiUpdateTimeMs = 100;

        string _directoryPath = string.Empty;
        string _cacheDataDir = string.Empty;

        LiveDataRecordingHeader _liveDataRecordingHeader;
        List<JsonLiveDataFrame> _liveDataFrames;
        List<double> _liveDataMarks;

        Timer onPostPlaybackFrameTimer = null;
        int _playbackFrameListIndex;
        DateTime _playbackStartTime;

        LiveDataRecordingPlaybackDirection _playbackDirection;
        JsonLiveDataFrame _nextFrameToPost;
        DateTime _timeSinceUIUpdated;

        object playbackLock = new object();

        private ILogger _logger;

        public LiveDataPlayback()
        {
            onPostPlaybackFrameTimer = null;
            PlaybackStatus = LiveDataRecordingPlaybackStatus.Stopped;

            _logger = DependencyService.Get<ILogger>();

            _cacheDataDir = FileSystem.CacheDirectory;
            // This is the same folder name as LiveDataManager.LIVE_DATA_RECORDINGS_DIRECTORY.
            _directoryPath = Path.Combine(_cacheDataDir, "LiveDataRecordings");
        }

        public List<string> GetLiveDataRecordingFileNames()
        {
            List<string> fileNameList = new List<string>();

            if (Directory.Exists(_directoryPath))
            {
                // The list holds full paths, not bare file names.
                var fileArray = Directory.GetFiles(_directoryPath, "*.json");
                foreach (string path in fileArray)
                {
                        fileNameList.Add(path);
                }
            }

            return fileNameList;
        }

        public string GetLiveDataRecordingFileName(string uuid)
        {
            string uuidFileName = string.Empty;

            List<string> fileNames = GetLiveDataRecordingFileNames();
            foreach (string fileName in fileNames)
            {
                // The first path that contains the id matches, for example
                // ".../live_data_frames_abc.json" for "abc". This returns string.Empty when no
                // path matches.
                if (fileName.Contains(uuid))
                {
                    uuidFileName = fileName;
                    break;
                }
            }

            return uuidFileName;
        }

        public async Task<Dictionary<ushort, List<JsonLiveDataSample>>> GetLiveDataRecordingSamplesAsync()
        {
            var liveDataSamples = new Dictionary<ushort, List<JsonLiveDataSample>>();

            // we may have to read the live data frame list
            await GetLiveDataRecordingFramesAsync();

            if (_liveDataFrames != null)
            {
                // loop through all live data frames
                foreach(var liveDataFrame in _liveDataFrames)
                {
                    // then loop through all the parameters of a live data frame
                    foreach (var parameter in liveDataFrame.parameters)
                    {
                        var sample = new JsonLiveDataSample(parameter);
                        // Each sample takes its frame's timestamp and bookmark flag. Each
                        // parameter's list keeps frame order.
                        sample.timestamp = liveDataFrame.timestamp;
                        sample.isBookmark = liveDataFrame.isBookmarkFrame;

                        // we handle the parameters by mapping them into a dictionary indexed by their paramId
                        // if we already have this paramId added, then go ahead and add it to the list we already started
                        if (liveDataSamples.ContainsKey(parameter.paramId))
                        {
                            liveDataSamples[parameter.paramId].Add(sample);
                        }
                        else
                        {
                            var newParamsList = new List<JsonLiveDataSample>();

                            // start a new list and add it to our dictionary
                            newParamsList.Add(sample);
                            liveDataSamples.Add(parameter.paramId, newParamsList);
                        }
                    }
                }
            }

            return liveDataSamples;
        }

        /// <summary>
        /// This writes only the members of a JSON object, with no surrounding braces. For example,
        /// ids 5 and 7 give "\"5\":[...],\"7\":[...]", and the caller must wrap the result in { }.
        /// </summary>
        public static string SerializeLiveDataSamples(Dictionary<ushort, List<JsonLiveDataSample>> liveDataSamples)
        {
            StringBuilder liveDataJsonBuilder = new StringBuilder();
            int addedCount = 0;

            foreach (var liveDataSample in liveDataSamples)
            {
                // create a json object named the same as the paramId
                liveDataJsonBuilder.Append(string.Format("\"{0}\":", liveDataSample.Key));
                string paramSamples = JsonConvert.SerializeObject(liveDataSample.Value);
                // and then serialize the next list of Live Data Samples
                liveDataJsonBuilder.Append(paramSamples);
                addedCount++;
                if (addedCount < liveDataSamples.Count) {
                    liveDataJsonBuilder.Append(",");
                }
            }
            return liveDataJsonBuilder.ToString();
        }

        public async Task<List<double>> GetLiveDataRecordingMarksAsync()
        {
            if (_liveDataMarks == null)
            {
                // The list is cached before the frames are read, so a failed read leaves an empty
                // mark list until the header changes.
                _liveDataMarks = new List<double>();

                // we may have to read the live data file
                await GetLiveDataRecordingFramesAsync();

                if (_liveDataFrames != null)
                {
                    // collect the timestamps of the live data frames that were marked
                    foreach (var liveDataFrame in _liveDataFrames)
                    {
                        if (liveDataFrame.isBookmarkFrame)
                        {
                            _liveDataMarks.Add(liveDataFrame.timestamp);
                        }
                    }
                }
            }

            return _liveDataMarks;
        }

        async Task GetLiveDataRecordingFramesAsync()
        {
            // Frames are read once per header. After a read error they stay an empty list and are
            // not read again.
            if (_liveDataFrames == null && LiveDataHeaderInfo != null) {
               await ReadLiveDataRecordingFramesFromLocalStorage();  
            }
        }

        async Task<JsonResponse> ReadLiveDataRecordingFramesFromLocalStorage()
        {
            JsonResponse response = new JsonResponse((int)RESPONSE.INTERNALERROR);
            string liveDataInfoString = string.Empty;

            // run this async to prevent the UI from being blocked
            await Task.Run(() =>
            {
                try
                {
                    string liveDataRecordingFileName = GetLiveDataRecordingFileName(LiveDataHeaderInfo.LiveDataId);
                    if (liveDataRecordingFileName != string.Empty) {
                        liveDataInfoString = File.ReadAllText(liveDataRecordingFileName);
                    }
                    _liveDataFrames = JsonConvert.DeserializeObject<List<JsonLiveDataFrame>>(liveDataInfoString);
                    response = new JsonResponse((int)RESPONSE.GOOD);
                }
                catch (Exception ex)
                {
                    response.ErrorMessage = "Error reading frames from local storage: " + ex.Message;
                    // The error response is not used by the callers, so a read error looks the
                    // same as a recording with no frames.
                    _liveDataFrames = new List<JsonLiveDataFrame>();
                }
            });

            return response;
        }

        public async Task<JsonResponse> StartPlaybackAsync()
        {
            JsonResponse response = new JsonResponse((int)RESPONSE.INTERNALERROR);
            response.ErrorMessage = "Error starting Live Data Recording Playback";

            if (PlaybackStatus != LiveDataRecordingPlaybackStatus.Stopped)
            {
                response.ErrorMessage = "Live Data Recording Playback already started";
                return response;
            }

            try {
                // we may have to read the live data file
                await GetLiveDataRecordingFramesAsync();

                if (_liveDataFrames.Count > 0) {
                    response = new JsonResponse((int)RESPONSE.GOOD);

                    // The reset sets the status to Stopped, the index to 0 and the next frame to
                    // the first one, so it must come before the status is set to Active.
                    ResetLiveDataPlaybackSettings();

                    _playbackStartTime = DateTime.UtcNow;
                    PlaybackStatus = LiveDataRecordingPlaybackStatus.Active;
                    // Back-dating the last UI update by the throttle time lets the first frame
                    // pass the check in PostCurrentFrame.
                    _timeSinceUIUpdated = DateTime.Now.Subtract(TimeSpan.FromMilliseconds(_uiUpdateTimeMs)); // we will be able to post immediately

                    // start by posting the first frame in the playback list
                    StartPlaybackFrameUpdateTimer(_nextFrameToPost.timestamp);
                }
                else {
                        response.ErrorMessage = "Live Data Recording contains no data";

                    // if there is no data, then it is actually done playing
                    OnLiveDataPlaybackFinishedEvent?.Invoke(this, null);
                    }
            } catch {
                response.ErrorMessage = "Error starting Live Data Recording Playback";
            }
            return response;
        }

        public JsonResponse StopPlayback()
        {
            JsonResponse response = new JsonResponse((int)RESPONSE.INTERNALERROR);
            // The status becomes Stopped under the lock first, so a timer tick already pending
            // returns without posting.
            ResetLiveDataPlaybackSettings();
            StopPlaybackFrameUpdateTimer();


            response = new JsonResponse((int)RESPONSE.GOOD);
            return response;
        }

        public void IncreasePlaybackRate()
        {
            if (PlaybackStatus != LiveDataRecordingPlaybackStatus.Stopped)
            {
                // For example, 1 becomes 2, then 4, then 8, and one more press wraps back to 1.
                double newPlaybackRateMultplier = _playbackRateMultplier*2.0;
                _playbackRateMultplier = newPlaybackRateMultplier <= MAX_PLAYBACK_RATE ? newPlaybackRateMultplier : 1;
            }
        }

        public void DecreasePlaybackRate()
        {
            if (PlaybackStatus != LiveDataRecordingPlaybackStatus.Stopped)
            {
                double newPlaybackRateMultplier = _playbackRateMultplier / 2.0;
                // For example, 1 becomes 0.5, then 0.25, then 0.125, and one more press wraps back
                // to 1.
                _playbackRateMultplier = newPlaybackRateMultplier >= MIN_PLAYBACK_RATE ? newPlaybackRateMultplier : 1;
            }
        }

        public void SetPlaybackDirection(string direction)
        {
            // Any value other than "forward" means reverse. The current frame position is kept.
            _playbackDirection = (direction == "forward") ? LiveDataRecordingPlaybackDirection.Forward : LiveDataRecordingPlaybackDirection.Reverse;
            _playbackRateMultplier = 1.0; // when changing directions, set to the playback rate to normal
        }
        
        public void PauseLiveDataRecordingPlayback()
        {
            if (PlaybackStatus == LiveDataRecordingPlaybackStatus.Active)
            {
                lock(playbackLock)
                {
                    PlaybackStatus = LiveDataRecordingPlaybackStatus.Paused;
                }
            }
        }

        public void ResumeLiveDataRecordingPlayback()
        {
            if (PlaybackStatus == LiveDataRecordingPlaybackStatus.Paused)
            {
                lock (playbackLock)
                {
                    PlaybackStatus = LiveDataRecordingPlaybackStatus.Active;

                    // resume by simply calling the timer event handler
                    // that will post the current playback frame index and start the elapsed timer again
                    OnPostNextFrameTimerHandler(this, null);
                }
            }
        }

        public void SkipToNextLiveDataRecordingMark()
        {
            bool markFound = false;

            lock (playbackLock)
            {
                // This stops at the next bookmark in the current direction, or at the end of the
                // frames, where _nextFrameToPost becomes null.
                while(!markFound)
                {
                    GetNextFrameToPost();
                    markFound = (_nextFrameToPost == null || _nextFrameToPost.isBookmarkFrame);
                }
            }
            // PostSingleFrame acts only when paused, so in Stopped nothing is posted. While
            // active, the running timer posts the mark on its next tick.
            if (PlaybackStatus == LiveDataRecordingPlaybackStatus.Paused || PlaybackStatus == LiveDataRecordingPlaybackStatus.Stopped)
            {
                PostSingleFrame();
            }
        }

        public void PostSingleFrame()
        {
            lock (playbackLock)
            {
                // can only single step when paused
                if (PlaybackStatus == LiveDataRecordingPlaybackStatus.Paused)
                {
                    // The 100 ms throttle still applies here, so a step taken within 100 ms of the
                    // last post advances the position without showing the frame.
                    PostCurrentFrame();

                    // then get the next frame to post
                    // live data will be consumed on next timer event since we are paused now
                    GetNextFrameToPost();
                    if (_nextFrameToPost == null)
                    {
                        OnLiveDataPlaybackFinishedEvent?.Invoke(this, null);
                        PlaybackStatus = LiveDataRecordingPlaybackStatus.Stopped;
                        StopPlaybackFrameUpdateTimer();
                    }
                }
            }
        }

        public void ResetLiveDataPlaybackSettings()
        {
            lock (playbackLock)
            {
                PlaybackStatus = LiveDataRecordingPlaybackStatus.Stopped;
                _playbackFrameListIndex = 0;
                _playbackRateMultplier = 1;
                _playbackDirection = LiveDataRecordingPlaybackDirection.Forward;
                _playbackStartTime = DateTime.UtcNow;
                // This is null when there are no frames.
                _nextFrameToPost = ((_liveDataFrames != null) && (_liveDataFrames.Count > 0)) ? _liveDataFrames[0] : null;
            }
        }

        public void StartPlaybackFrameUpdateTimer(double interval)
        {
            // There is only one timer. If one already exists, the interval argument is ignored.
            if (onPostPlaybackFrameTimer == null)
            {
                onPostPlaybackFrameTimer = new Timer(interval > 0 ? interval : 1);    // a first frame recorded at 0 ms
                onPostPlaybackFrameTimer.Elapsed += OnPostNextFrameTimerHandler;
                onPostPlaybackFrameTimer.AutoReset = false;
                onPostPlaybackFrameTimer.Enabled = true;
            }
        }

        public void StopPlaybackFrameUpdateTimer()
        {
            if (onPostPlaybackFrameTimer != null)
            {
                onPostPlaybackFrameTimer?.Stop();
                onPostPlaybackFrameTimer = null;
            }
        }

        // post the current playback frame and schedule the next one based on the time between the frames and the playback rate
        void OnPostNextFrameTimerHandler(Object sender, ElapsedEventArgs e)
        {
            double timeDelayForNextFrameToPost = 0;

            lock (playbackLock)
            {
                if (PlaybackStatus != LiveDataRecordingPlaybackStatus.Active)    // a frame timer that was pending when the playback paused or stopped
                {
                    return;
                }

                // Post the frame
                PostCurrentFrame();

                // Get the next frame and compute the time difference from the previous frame
                JsonLiveDataFrame previousFrameToPost = _nextFrameToPost;
                GetNextFrameToPost();
                if (_nextFrameToPost != null)
                {
                    // Abs makes reverse playback use the same gaps. For example, frames at 1000
                    // and 1200 ms at rate 2 give 100 ms, and at rate 0.5 give 400 ms.
                    timeDelayForNextFrameToPost = Math.Abs(_nextFrameToPost.timestamp - previousFrameToPost.timestamp);
                    timeDelayForNextFrameToPost = (timeDelayForNextFrameToPost / _playbackRateMultplier);
                    // Equal timestamps would give 0, which System.Timers.Timer rejects, so 1 ms is
                    // used instead.
                    timeDelayForNextFrameToPost = timeDelayForNextFrameToPost > 0 ? timeDelayForNextFrameToPost : 1;
                }
                else
                {
                    // this is the last frame in the list so tell the user the playback is finished
                    OnLiveDataPlaybackFinishedEvent?.Invoke(this, e);
                    PlaybackStatus = LiveDataRecordingPlaybackStatus.Stopped;
                    StopPlaybackFrameUpdateTimer();
                }
            }

            // The restart happens outside the lock. A pause or stop that comes in between still
            // makes the next tick return early.
            if (PlaybackStatus == LiveDataRecordingPlaybackStatus.Active)
            {
                if (onPostPlaybackFrameTimer != null)
                {
                    onPostPlaybackFrameTimer?.Stop();
                    onPostPlaybackFrameTimer?.Interval = timeDelayForNextFrameToPost;
                    onPostPlaybackFrameTimer?.Start();
                }
            }
        }

        void PostCurrentFrame()
        {
            if (_nextFrameToPost != null)
            {
                DateTime currentTime = DateTime.Now;

                // This will throttle the UI updates to every _uiUpdateTimeMs
                // This prevents the app from freezing
                if ((currentTime - _timeSinceUIUpdated).TotalMilliseconds >= _uiUpdateTimeMs)
                {
                    OnFramePostEvent?.Invoke(this, _nextFrameToPost);
                    _timeSinceUIUpdated = currentTime;
                }
            }
        }

        void GetNextFrameToPost()
        {
            // set theint "pointer" based on the frame playback direction
            _playbackFrameListIndex = (_playbackDirection == LiveDataRecordingPlaybackDirection.Forward) ? _playbackFrameListIndex + 1 : _playbackFrameListIndex - 1;

            // make sure we are within the _liveDataFrames array before assigning the next frame to post
            if ((_playbackFrameListIndex >= 0) && (_playbackFrameListIndex < _liveDataFrames.Count))
            {
                 _nextFrameToPost = _liveDataFrames[_playbackFrameListIndex];
            }
            else
            {
                _nextFrameToPost = null;
            }
        }
    }
}
