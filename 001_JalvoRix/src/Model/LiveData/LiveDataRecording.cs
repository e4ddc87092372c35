/*
 * Records live sensor data as timestamped frames between a start call and a stop call, and keeps
 * the extreme values seen for each parameter. StartRecording clears earlier frames and extremes
 * and starts a stopwatch. AddLiveDataFrame stamps each incoming parameter list with the
 * stopwatch's elapsed milliseconds and keeps it only while that stopwatch runs. StopRecording
 * fixes the duration and writes display ranges derived from the extremes into the matching sensor
 * definitions, after which GetLiveDataHeader summarizes the recording. The three recording methods
 * are synchronized on the instance, so no frame can be added halfway through a start or a stop.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using JalvoRix.Shared;
using JalvoRix.JSCOM;
using VehicleDiagnostics;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace JalvoRix.Model.LiveData
{
    public class LiveDataRecording
    {
        public string VIN { get; set; }
        public string SystemName { get; set; }
        public string VehicleDescription { get; set; }
        public string LiveDataId { get; set; }

        /// <summary>
        /// True only between StartRecording and StopRecording; a freshly constructed recording
        /// holds a stopwatch that was never started.
        /// </summary>
        public bool IsRecordingActive { get { return ((liveDataStopWatch != null) && (liveDataStopWatch.IsRunning));}  }
        public List<JsonLiveDataFrame> LiveDataFrames { get; }
        /// <summary>
        /// Assumes every frame carries as many parameters as the first; for example, 50 frames of 4
        /// parameters count as 200 samples.
        /// </summary>
        public int NumRecordedSamples { get { return (LiveDataFrames.Count * NumLiveDataParameters); } }
        public int NumLiveDataParameters { get { return LiveDataFrames.Count > 0 ? LiveDataFrames[0].parameters.Count : 0;}  }
        public int NumRecordedFrames { get { return ((LiveDataFrames == null) ? 0 : LiveDataFrames.Count); } }
        public List<JsonSensorDefinition> SensorDefinitions { get; set; }
        public string ParameterUnits { get; set; }
        /// <summary>
        /// Local time in the form yyyy/MM/dd HH:mm:ss. Before the first StartRecording it formats
        /// the default DateTime.
        /// </summary>
        public string RecordingStartTime { get {return _recordingStartTimeUtc.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss");} }

        DateTime _recordingStartTimeUtc;
        DateTime _recordingEndTimeUtc;
        /// <summary>
        /// Set only by StopRecording, so it stays 0 while recording and for a recording that was
        /// never stopped.
        /// </summary>
        double _recordingDurationSeconds;
        Stopwatch liveDataStopWatch;
        /// <summary>
        /// Keyed by paramId. It stores the whole update objects that hold each extreme, so their
        /// text form can be copied along with the number.
        /// </summary>
        Dictionary<ushort, LiveDataRecordingMinMaxInfo> _observedMinMaxValues;

        public LiveDataRecording()
        {
            // The id is created once per instance; StartRecording does not renew it, so restarting
            // the same instance reuses the id.
            LiveDataId = Guid.NewGuid().ToString();

            liveDataStopWatch = new Stopwatch();
            _recordingDurationSeconds = 0;
            LiveDataFrames = new List<JsonLiveDataFrame>();
            // Units default to English until a caller sets them; the value is only passed on in
            // the header.
            ParameterUnits = "English";

            SensorDefinitions = new List<JsonSensorDefinition>();
            _observedMinMaxValues = new Dictionary<ushort, LiveDataRecordingMinMaxInfo>();
        }

        /// <summary>
        /// Synchronized makes the call hold the instance's monitor, the same one used by
        /// StopRecording and AddLiveDataFrame.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public JsonResponse StartRecording()
        {
            JsonResponse response = new JsonResponse((int)RESPONSE.INTERNALERROR);

            if (IsRecordingActive == false)
            {
                // Starting over discards the previous extremes and frames, so nothing from an
                // earlier run carries into the new ranges.
                _observedMinMaxValues.Clear();

                LiveDataFrames.Clear();

                // start the active recording timer
                liveDataStopWatch = new Stopwatch();
                _recordingStartTimeUtc = DateTime.UtcNow;
                // Timestamps of added frames are the elapsed milliseconds of this fresh stopwatch,
                // so they restart at zero for each recording.
                liveDataStopWatch.Start();

                response = new JsonResponse((int)RESPONSE.GOOD);
            }
            else
            {
                // A second start while recording leaves the running recording untouched and only
                // reports an error.
                response.ErrorMessage = "Error recording in progress";
            }

            return response;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]    // frames come from two timers while the page stops the recording
        public JsonResponse StopRecording()
        {
            JsonResponse response = new JsonResponse((int)RESPONSE.INTERNALERROR);

            if (IsRecordingActive)
            {
                 _recordingEndTimeUtc = DateTime.UtcNow;
                liveDataStopWatch.Stop();
                // The duration comes from the stopwatch, not from the difference between the two
                // UTC times.
                _recordingDurationSeconds = liveDataStopWatch.Elapsed.TotalSeconds;

                // Definitions whose paramId never appeared in a frame keep their existing observed
                // range.
                foreach (var sensorDefinition in SensorDefinitions)
                {
                    if (_observedMinMaxValues.ContainsKey(sensorDefinition.paramId))
                    {
                        LiveDataRecordingMinMaxInfo observedSensorValues = _observedMinMaxValues[sensorDefinition.paramId];

                        // The lower bound goes below zero only when both the definition and the
                        // recorded data are negative. It is then widened by 10%, so an observed
                        // -20 becomes -22; in every other case it is pinned to 0.
                        if ((sensorDefinition.min < 0 && observedSensorValues.MinObservedParamValue.number < 0) == true)
                        {
                            sensorDefinition.observed_min = System.Math.Round(observedSensorValues.MinObservedParamValue.number * 1.1, 3);
                            // The text is the reading's own text and is not scaled like the
                            // number.
                            sensorDefinition.observed_min_text = observedSensorValues.MinObservedParamValue.text;
                        }
                        else
                        {
                            sensorDefinition.observed_min = 0;
                            sensorDefinition.observed_min_text = "0";
                        }

                        // Positive maxima are scaled by 1.1 and negative ones by 0.9, so both move
                        // upward: 50 becomes 55 and -10 becomes -9, each rounded to three
                        // decimals.
                        sensorDefinition.observed_max = System.Math.Round(observedSensorValues.MaxObservedParamValue.number * (observedSensorValues.MaxObservedParamValue.number < 0 ? 0.9 : 1.1), 3);    // room above the largest value
                        sensorDefinition.observed_max_text = observedSensorValues.MaxObservedParamValue.text;
                    }
                }

                response = new JsonResponse((int)RESPONSE.GOOD);
            }
            else
            {
                response.ErrorMessage = "Error recording not started";
            }

            return response;
        }

        [MethodImpl(MethodImplOptions.Synchronized)]
        public void AddLiveDataFrame(List<JsonSensorUpdate> parameterList, bool isMarkFrame = false)
        {
            // The timestamp is the stopwatch's elapsed milliseconds. A frame built while not
            // recording gets 0 and is then dropped.
            JsonLiveDataFrame liveDataFrame = new JsonLiveDataFrame((IsRecordingActive ? liveDataStopWatch.ElapsedMilliseconds : 0))
            {
                parameters = parameterList
            };

            if (IsRecordingActive)
            {
                liveDataFrame.isBookmarkFrame = isMarkFrame;

                LiveDataFrames.Add(liveDataFrame);

                // Extremes are updated only from frames that were actually kept.
                UpdateObservedMinMaxValues(parameterList);
            }
        }

        /// <summary>
        /// The first update for a paramId sets both its minimum and maximum. Later updates replace
        /// an extreme only when strictly beyond it, so ties keep the earlier reading.
        /// </summary>
        protected void UpdateObservedMinMaxValues(List<JsonSensorUpdate> parameterList)
        {
            foreach (var parameter in parameterList)
            {
                if ((_observedMinMaxValues.ContainsKey(parameter.paramId) == true) && (_observedMinMaxValues[parameter.paramId] != null))
                {
                    if (parameter.number > _observedMinMaxValues[parameter.paramId].MaxObservedParamValue.number)
                    {
                        _observedMinMaxValues[parameter.paramId].MaxObservedParamValue = parameter;
                    }
                    if (parameter.number < _observedMinMaxValues[parameter.paramId].MinObservedParamValue.number)
                    {
                        _observedMinMaxValues[parameter.paramId].MinObservedParamValue = parameter;
                    }
                }
                else
                {
                    // add this parameter with observed min values
                    _observedMinMaxValues.Add(parameter.paramId, new LiveDataRecordingMinMaxInfo() { MinObservedParamValue = parameter, MaxObservedParamValue = parameter });
                }
            }
        }

        /// <summary>
        /// Builds a fresh header from the current state. Duration is 0 unless the recording was
        /// stopped, and NumParameters is taken from the first frame.
        /// </summary>
        public LiveDataRecordingHeader GetLiveDataHeader()
        {
            // HasBeenViewed always starts false; the UTC and local start times share the same
            // format.
            return new LiveDataRecordingHeader()
            {
                HasBeenViewed = false,
                VIN = VIN,
                SystemName = SystemName,
                VehicleDescription = VehicleDescription,
                LiveDataId = LiveDataId,
                UtcStartTime = _recordingStartTimeUtc.ToString("yyyy/MM/dd HH:mm:ss"),
                StartTime = _recordingStartTimeUtc.ToLocalTime().ToString("yyyy/MM/dd HH:mm:ss"),
                Duration = _recordingDurationSeconds,
                NumFrames = LiveDataFrames.Count,
                NumParameters = (((LiveDataFrames != null) && (LiveDataFrames.Count>0)) ? LiveDataFrames[0].parameters.Count : 0),
                Units = ParameterUnits,
                SensorDefinitions = SensorDefinitions
            };
        }
    }

    public class LiveDataRecordingMinMaxInfo
    {
        public JsonSensorUpdate MinObservedParamValue { get; set; }
        public JsonSensorUpdate MaxObservedParamValue { get; set; }
    }

    /// <summary>
    /// Serialized with Newtonsoft.Json; the lowercase property names become the JSON keys.
    /// </summary>
    [JsonObject]
    public class JsonLiveDataFrame
    {
        public double timestamp { get; set; }
        public List<JsonSensorUpdate> parameters { get; set; }
        public bool isBookmarkFrame { get; set; }

        public JsonLiveDataFrame()
        {
            isBookmarkFrame = false;
        }

        /// <summary>
        /// Takes whole milliseconds and stores them as a double; isBookmarkFrame keeps its default
        /// of false.
        /// </summary>
        public JsonLiveDataFrame(long _timestamp)
        {
            timestamp = _timestamp;
        }
    }
}
