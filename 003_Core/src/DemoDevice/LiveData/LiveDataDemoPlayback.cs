using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using System.Timers;
using System.Reflection;
using System.IO;
using System.IO.Compression;

using JalvoRix.Shared;
using VehicleDiagnostics.Defines;
using VehicleDiagnostics.BelroVio;

using Newtonsoft.Json;

namespace VehicleDiagnostics.DemoDevice.LiveData
{
    /// <summary>
    /// Handles playing back a pre-recorded LiveData session
    /// </summary>
    public class LiveDataDemoPlayback
    {
        private List<JsonLiveDataDemoFrame> _liveDataFrames;

        //The playback timer
        private Timer onPostPlaybackFrameTimer;
        private int _uiUpdateTimeMs = 25;
        private int _currentSampleIndex;

        DateTime _playbackStartTime;
        Stopwatch _playbackElapsedTimeStopWatch;

        public bool PlaybackActive { get; protected set; }
        /// <summary>
        /// Raised to handle the pushing out of the next data frame
        /// of a data playback
        /// </summary>
        public event EventHandler<JsonLiveDataDemoFrame> OnFramePostEvent;

        private ILogger _logger = null;
        
        /// <summary>
        /// Default constructor
        /// </summary>
        public LiveDataDemoPlayback()
        {
            _liveDataFrames = new List<JsonLiveDataDemoFrame>();
            onPostPlaybackFrameTimer = null;
            PlaybackActive = false;
            _currentSampleIndex = 0;
        }

        /// <summary>
        /// Constructor version to preload a recording
        /// </summary>
        /// <param name="filename">Name of the embedded recorded playback</param>
        public LiveDataDemoPlayback(string filename)
        {
            LoadLiveDataDemoData(filename);
        }

        /// <summary>
        /// De-serializes a compressed, embedded JSON format LiveData Recording
        /// </summary>
        /// <param name="filename">Name of the embedded JSON format LiveData 
        /// playback session</param>
        /// <returns>Success if the file was loaded</returns>
        public ResponseStatus LoadLiveDataDemoData(string filename)
        {
            ResponseStatus response = new ResponseStatus(ResponseCodes.ERR_FAILED);
            //load JSON document
            var resourceClassName = "VehicleDiagnostics.DemoDevice.LiveData." + filename;
            var asm = typeof(LiveDataDemoPlayback).Assembly;
            try
            {
                var asmNames = asm.GetManifestResourceNames();
                // The resource name is this namespace plus the file name. A missing resource gives
                // a null stream, the GZipStream constructor throws, and the catch below handles
                // it.
                using (Stream resourceStream = asm.GetManifestResourceStream(resourceClassName))
                {
                    using (var stream = new System.IO.Compression.GZipStream(resourceStream, CompressionMode.Decompress))
                    using (var reader = new StreamReader(stream))
                    {
                        var jsonString = reader.ReadToEnd();


                        //Before processing the file remove all the new lines and carriage returns
                        jsonString = jsonString.Replace("\r", "").Replace("\n", "");

                        _liveDataFrames = null;
                        _liveDataFrames = JsonConvert.DeserializeObject<List<JsonLiveDataDemoFrame>>(jsonString);
                    }
                }

                response = new ResponseStatus(ResponseCodes.SUCCESS);
            }catch (Exception ex)
            {
                //Exception while loading file
                _liveDataFrames = new List<JsonLiveDataDemoFrame>();
                response = new ResponseStatus(ResponseCodes.ERR_FAILED)
                    {Message = ex.Message};
            }

            return response;
        }
        
        /// <summary>
        /// Creates and starts a timer used to automatically
        /// generate new LiveData recording packets
        /// </summary>
        public void StartPlaybackAsync()
        {
            // The first frame is posted right away and the timer only supplies the frames after
            // it. The stopwatch starts after that post, so frame times count from here.
            if ((PlaybackActive == false) && (_liveDataFrames.Count > 0))
            {
                PlaybackActive = true;
                _playbackElapsedTimeStopWatch = new Stopwatch();

                //Send First Frame
                OnFramePostEvent?.Invoke(this, _liveDataFrames[_currentSampleIndex]);

                StartLiveDataStatusUpdateTimer();

                _playbackElapsedTimeStopWatch.Start();
                _playbackStartTime = DateTime.Now;
                
            }
        }

        /// <summary>
        /// Stops the playback and resets it to the first frame
        /// </summary>
        public void StopPlayback()
        {
            if (PlaybackActive == true)
            {
                StopLiveDataRecordingUpdateTimer();
                // Stop rewinds to the first frame. Pause keeps the index and the stopped
                // stopwatch, so Resume continues from the same point in the recording.
                _currentSampleIndex = 0;
                PlaybackActive = false;

                _playbackElapsedTimeStopWatch.Stop();
                _playbackElapsedTimeStopWatch = null;
            }
        }

        /// <summary>
        /// Stops the timer used for posting the frames of
        /// the recording
        /// </summary>
        public void PauseLiveDataRecordingPlayback()
        {
            if (PlaybackActive == true)
            {
                    StopLiveDataRecordingUpdateTimer();
                    _playbackElapsedTimeStopWatch.Stop();
            }
        }

        /// <summary>
        /// Starts the timer used for posting the frames of
        /// the recording
        /// </summary>
        public void ResumeLiveDataRecordingPlayback()
        {
            if (PlaybackActive == true)
            {
                    _playbackElapsedTimeStopWatch.Start();
                    StartLiveDataStatusUpdateTimer();
            }
        }

        /// <summary>
        /// Initializes the live update status timer
        /// </summary>
        protected void StartLiveDataStatusUpdateTimer()
        {
            if (onPostPlaybackFrameTimer == null)
            {
                onPostPlaybackFrameTimer = new Timer(_uiUpdateTimeMs);
                onPostPlaybackFrameTimer.Elapsed += OnLiveDataPlaybackTimer;
                // The timer is one-shot and the handler restarts it after posting. Ticks therefore
                // never overlap, and each wait of 25 ms starts after the previous post ends.
                onPostPlaybackFrameTimer.AutoReset = false;
                onPostPlaybackFrameTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Stops the live update status timer
        /// </summary>
        protected void StopLiveDataRecordingUpdateTimer()
        {
            if (onPostPlaybackFrameTimer != null)
                onPostPlaybackFrameTimer.Stop();

            // Clearing the field lets the next start create a new timer. The handler's null checks
            // cover a stop that happens while a post is in flight.
            onPostPlaybackFrameTimer = null;
        }

        /// <summary>
        /// Raised when it's time to post out the next frame
        /// of live data
        /// </summary>
        /// <param name="sender">Object raising the event</param>
        /// <param name="e">Timer elapsed event data</param>
        protected void OnLiveDataPlaybackTimer(object sender, ElapsedEventArgs e)
        {
            //Is it time to jump to another frame?
            SetNextFrameIndex();

            //Send Frame
            OnFramePostEvent?.Invoke(this, _liveDataFrames[_currentSampleIndex]);

            //Reset timer
            onPostPlaybackFrameTimer?.Stop();
            // Stop then Start re-arms the one-shot timer for another full interval.
            onPostPlaybackFrameTimer?.Start();
        }

        /// <summary>
        /// Determines if it's time to jump to the next frame
        /// </summary>
        protected void SetNextFrameIndex()
        {
            double milliseconds = _playbackElapsedTimeStopWatch.Elapsed.TotalMilliseconds;
            // Timestamps are milliseconds from the start of the recording. The loop skips every
            // frame already passed, so the frame posted is the first one not yet reached. With
            // timestamps 0, 25, 50, 75 and 60 ms elapsed, the index moves from 0 to 3.
            while (milliseconds > _liveDataFrames[_currentSampleIndex].timestamp)
            {
                _currentSampleIndex++;

                //Last frame has been sent out, restart the playback
                if (_currentSampleIndex >= _liveDataFrames.Count)
                {
                    // After the last frame the playback loops. The stopwatch restarts so the
                    // timestamps line up with frame 0 again.
                    _currentSampleIndex = 0;
                    _playbackElapsedTimeStopWatch.Restart();
                    break;
                }
            }//end while milliseconds
        }
    }
}
