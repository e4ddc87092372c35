/*
 * Tests live data recording, saving, listing, deletion and playback by sending named events
 * through the AppFixture and reading the JSON answers' "Result", "Data" and "ErrorMessage" fields.
 * Most tests begin with StreamSensors, which connects the demo device and vehicle once per test
 * run (the static vehicleConnected flag) and then restarts the chosen sensors. Record triggers,
 * waits, stops and saves, then returns the id of the first listed header. Playback tests share one
 * recording, built once through the static playable task. Playback frames are checked by scanning
 * the host's printed lines from a remembered count onward. Dispose stops all sensors after every
 * test.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using JalvoRix.Model.LiveData;
using Newtonsoft.Json.Linq;
using VehicleDiagnostics;
using Xunit;

namespace JalvoRix.Tests
{
    // Live data recording and playback on the Demo device's streaming sensors, as the page makes them.
    [Collection("App")]
    public class LiveDataTests : IDisposable
    {
        /// <summary>
        /// Also used by FrameTimes to build the prefix of the printed notify lines for each posted
        /// playback frame.
        /// </summary>
        private const string FrameEvent = "mod_post_live_data_playback_frame_event";
        private const string FinishedEvent = "mod_live_data_playback_finished_event";

        /// <summary>
        /// Static because xUnit makes a new instance for each test. Once it is true, StreamSensors
        /// skips the account, device and vehicle setup for the rest of the run.
        /// </summary>
        private static bool vehicleConnected;
        /// <summary>
        /// The first Playable call stores this task and later calls await the same one, so every
        /// playback test replays the same saved recording with its two marks.
        /// </summary>
        private static Task<string> playable;

        private readonly AppFixture app;

        public LiveDataTests(AppFixture app)
        {
            this.app = app;
        }

        // Nothing streams on after a test.
        public void Dispose()
        {
            // Blocks with Wait because Dispose is synchronous. This Send takes the arguments in
            // the order event type, then event name.
            app.Send("vcomm", "vcomm_stop_all_sensors", string.Empty).Wait();
        }

        [Fact]
        public async Task TriggerRecording_WhileSensorsStream_Starts()
        {
            await StreamSensors();

            // The vehicle description passed here is what SaveRecording_ListsItWithItsFrames later
            // reads back as VehicleDescription.
            Assert.True((bool)(await Call("mod_trigger_live_data_recording", "2018 Generic Vehicle"))["Result"]);
            // Ends the recording without saving it.
            await Call("mod_stop_live_data_recording");
        }

        [Fact]
        public async Task TriggerRecording_OfSingleActivatedSensors_RecordsThem()
        {
            // StreamSensors first stops all sensors and activates sensor 6. Sensor 7 is then added
            // without another stop, so both stream together.
            await StreamSensors("vcomm_activate_single_sensor", "6");
            await Call("vcomm_activate_single_sensor", "7", "vcomm");

            string uuid = await Record(300);

            // The ids are sorted before the comparison, so the order of the header's definitions
            // does not matter.
            Assert.Equal(new[] { 6, 7 }, Header(await Info(), uuid)["SensorDefinitions"].Select(s => (int)s["paramId"]).OrderBy(id => id));
        }

        [Fact]
        public async Task SensorUpdate_ArrivingWhileValuesArePosted_IsPostedNext()
        {
            await StreamSensors();
            // Pausing stops the regular stream, so the only updates posted afterwards are the two
            // injected below. The delay gives updates already in flight time to drain.
            await Call("vcomm_pause_sensors", "", "vcomm");
            await Task.Delay(300);
            LiveDataManager manager = Xamarin.Forms.DependencyService.Get<LiveDataManager>();
            // Runs on each line the host prints. When the post of the 1111 rpm value is printed,
            // it injects a speed update of 77 from inside that post.
            Action<string> vehicle = line =>    // the vehicle sends the speed while the rpm is posted
            {
                if (line.Contains("\"number\":1111.0"))
                {
                    manager.VehicleConnection_OnSensorsUpdateReceived(null, new List<JsonSensorUpdate> { new JsonSensorUpdate(7) { number = 77, text = "77" } });
                }
            };
            app.Host.Printed += vehicle;
            try
            {
                manager.VehicleConnection_OnSensorsUpdateReceived(null, new List<JsonSensorUpdate> { new JsonSensorUpdate(6) { number = 1111, text = "1111" } });
                // Passes only if the update injected mid-post is itself posted within 2 s.
                await app.WaitFor("vcomm_sensor_update_event", json => json.Contains("\"number\":77.0"), TimeSpan.FromSeconds(2));
            }
            finally
            {
                // Unhooked in finally, so the handler can never fire during later tests.
                app.Host.Printed -= vehicle;
            }
        }

        [Fact]
        public async Task AddMark_WhileRecording_MarksTheRecording()
        {
            await StreamSensors();
            await Call("mod_trigger_live_data_recording", "2018 Generic Vehicle");
            // Gives the recording time to take frames before the mark is added.
            await Task.Delay(200);

            Assert.True((bool)(await Call("mod_add_live_data_recording_mark"))["Result"]);
            await Call("mod_stop_live_data_recording");
            await Call("mod_save_live_data_recording");
            // Id takes the first listed header as the recording just saved, and it must hold
            // exactly one mark.
            Assert.Single((await Call("mod_retrieve_live_data_recording_marks_by_uuid", Id(await Info())))["Data"]);
        }

        [Fact]
        public async Task StopRecording_EndsTheRecording()
        {
            await StreamSensors();
            await Call("mod_trigger_live_data_recording", "2018 Generic Vehicle");

            Assert.True((bool)(await Call("mod_stop_live_data_recording"))["Result"]);
            // Adding a mark fails once the recording is stopped.
            Assert.False((bool)(await Call("mod_add_live_data_recording_mark"))["Result"]);
        }

        [Fact]
        public async Task SaveRecording_ListsItWithItsFrames()
        {
            await StreamSensors();
            await Call("mod_trigger_live_data_recording", "2018 Generic Vehicle");
            await app.WaitFor("vcomm_sensor_update_event");
            // At least one update has arrived; the delay lets frames build up before the stop.
            await Task.Delay(400);
            await Call("mod_stop_live_data_recording");

            Assert.True((bool)(await Call("mod_save_live_data_recording"))["Result"]);
            JToken header = (await Info())[0];
            Assert.Equal("2018 Generic Vehicle", (string)header["VehicleDescription"]);
            Assert.True((int)header["NumFrames"] > 0);
            // Three parameters match sensors 0, 6 and 7, the default set that StreamSensors
            // activates.
            Assert.Equal(3, (int)header["NumParameters"]);
        }

        [Fact]
        public async Task RetrieveInfo_ListsTheRecordings_AlsoAfterARestart()
        {
            await StreamSensors();
            string first = await Record(200);
            string second = await Record(200);

            Assert.Contains(second, (await Info()).Select(h => (string)h["LiveDataId"]));
            // A fresh LiveDataManager builds its list without the page's help, which stands in for
            // a restart. Both ids must be in it.
            List<string> restarted = new LiveDataManager().LiveDataRecordingInfoList.Select(h => h.LiveDataId).ToList();
            Assert.Contains(first, restarted);
            Assert.Contains(second, restarted);
        }

        [Fact]
        public async Task MarkViewedStatus_SetsIt()
        {
            string uuid = await Playable();

            foreach (bool viewed in new[] { true, false })
            {
                // Sets true and then false, so each value is seen to replace the other.
                Assert.True((bool)(await Call("mod_mark_live_data_recording_viewed_status", new JObject { ["liveDataId"] = uuid, ["hasBeenViewed"] = viewed }.ToString()))["Result"]);
                Assert.Equal(viewed, (bool)Header(await Info(), uuid)["HasBeenViewed"]);
            }
        }

        [Fact]
        public async Task DeleteRecording_RemovesItAndItsFrames()
        {
            await StreamSensors();
            string uuid = await Record(200);
            // The frames file is expected in the app data cache, named by the recording id.
            string frames = Path.Combine(app.AppDataRoot, "cache", "LiveDataRecordings", "live_data_frames_" + uuid + ".json");
            Assert.True(File.Exists(frames));

            Assert.True((bool)(await Call("mod_delete_live_data_recording_by_uuid", uuid))["Result"]);
            Assert.DoesNotContain(uuid, (await Info()).Select(h => (string)h["LiveDataId"]));
            Assert.False(File.Exists(frames));
        }

        [Fact]
        public async Task SetUserDefinedParameterValues_WhileRecording_KeepsThemInTheRecording()
        {
            await StreamSensors();
            await Call("mod_trigger_live_data_recording", "2018 Generic Vehicle");

            // The user bounds are set for rpm (paramId 6) while the recording is running.
            Assert.True((bool)(await Call("mod_set_user_defined_parameter_values", "{\"paramId\":6,\"user_defined_min\":500,\"user_defined_max\":3000}"))["Result"]);
            await Task.Delay(200);
            await Call("mod_stop_live_data_recording");
            await Call("mod_save_live_data_recording");
            // The first header is taken to be the recording just saved.
            JToken rpm = (await Info())[0]["SensorDefinitions"].Single(s => (int)s["paramId"] == 6);
            Assert.Equal(500, (double)rpm["user_defined_min"]);
            Assert.Equal(3000, (double)rpm["user_defined_max"]);
        }

        [Fact]
        public async Task RecordingInfo_HoldsTheObservedMinAndMaxOfItsOwnSamples()
        {
            await StreamSensors();
            string first = await Record(300);
            // A second, longer recording is made afterwards, so the first header must keep the max
            // and min of its own samples only.
            await Record(600);

            JObject samples = await Samples(first);
            foreach (JToken sensor in Header(await Info(), first)["SensorDefinitions"])
            {
                double max = samples[(string)sensor["paramId"]].Max(s => (double)s["number"]);
                // The expected observed_max is the largest sample times 1.1, rounded to 3 places.
                // For example, a largest sample of 2000 gives 2200. The expected observed_min is 0
                // in every case.
                Assert.Equal(Math.Round(max * 1.1, 3), (double)sensor["observed_max"]);
                Assert.Equal(0, (double)sensor["observed_min"]);
            }
        }

        [Fact]
        public void RecordingInfo_OfValuesAllBelowZero_HoldsTheirLargestInItsRange()
        {
            // Exercises LiveDataRecording directly, with no page events. Sensor 70 has a range of
            // -40 to 215, and every sample is negative.
            var recording = new LiveDataRecording();
            recording.SensorDefinitions.Add(new JsonSensorDefinition { paramId = 70, min = -40, max = 215 });
            recording.StartRecording();
            foreach (double celsius in new[] { -12.0, -5.0 })
            {
                recording.AddLiveDataFrame(new List<JsonSensorUpdate> { new JsonSensorUpdate(70) { number = celsius, text = celsius.ToString() } });
            }
            recording.StopRecording();

            // -5, the larger of the two samples, must lie between observed_min and observed_max.
            Assert.InRange(-5.0, recording.SensorDefinitions[0].observed_min, recording.SensorDefinitions[0].observed_max);
        }

        [Fact]
        public async Task RetrieveSamples_AnswersEverySensorsValuesFrameByFrame()
        {
            string uuid = await Playable();

            JObject samples = await Samples(uuid);

            int frames = (int)Header(await Info(), uuid)["NumFrames"];
            // Samples are keyed by paramId as a string, and each key holds one entry per frame.
            Assert.Equal(new[] { "0", "6", "7" }, samples.Properties().Select(p => p.Name).OrderBy(n => n));
            Assert.All(samples.Properties(), p => Assert.Equal(frames, p.Value.Count()));
        }

        [Fact]
        public async Task RetrieveMarks_AnswersTheTimesOfTheMarkedFrames()
        {
            string uuid = await Playable();

            JToken marks = (await Call("mod_retrieve_live_data_recording_marks_by_uuid", uuid))["Data"];

            // The marks must equal, in order, the timestamps of sensor 6's samples flagged
            // isBookmark.
            Assert.Equal((await Samples(uuid))["6"].Where(s => (bool)s["isBookmark"]).Select(s => (double)s["timestamp"]), marks.Select(m => (double)m));
            // Two marks, because MakePlayable records with marks set to 2.
            Assert.Equal(2, marks.Count());
        }

        [Fact]
        public async Task StartPlayback_PostsTheFramesInTimeAndThenFinishes()
        {
            string uuid = await Playable();
            // Remembers the output position, so FrameTimes reads only the frames of this playback.
            int line = app.Lines.Count;
            var watch = Stopwatch.StartNew();

            Assert.True((bool)(await Play(uuid))["Result"]);
            await app.WaitFor(FinishedEvent);

            List<double> times = FrameTimes(line);
            Assert.True(times.Count > 5);
            Assert.Equal(times.OrderBy(t => t), times);
            // Elapsed time must be between 100 ms below and 3 s above the last frame's timestamp.
            // For example, a last frame at 1500 gives 1400 to 4500 ms.
            Assert.InRange(watch.Elapsed.TotalMilliseconds, times.Last() - 100, times.Last() + 3000);
        }

        [Fact]
        public async Task StartPlayback_AgainAfterItFinished_PlaysAgain()
        {
            string uuid = await Playable();
            await Play(uuid);
            await app.WaitFor(FinishedEvent);
            int line = app.Lines.Count;

            // Starts directly, without the stop that Play sends first.
            Assert.True((bool)(await Call("mod_start_live_data_recording_playback_by_uuid", uuid))["Result"]);
            await app.WaitFor(FinishedEvent);
            Assert.True(FrameTimes(line).Count > 5);
        }

        [Fact]
        public async Task StartPlayback_OfAnUnknownRecording_AnswersNotFound()
        {
            JObject answer = await Call("mod_start_live_data_recording_playback_by_uuid", "no-such-recording");

            Assert.False((bool)answer["Result"]);
            Assert.Equal("Live Data Recording with Id no-such-recording not found", (string)answer["ErrorMessage"]);
        }

        [Fact]
        public async Task PauseAndResume_HoldTheFramesAndGoOn()
        {
            string uuid = await Playable();
            await Play(uuid);
            await Call("mod_pause_live_data_recording_playback");
            await Task.Delay(500);    // the frame the timer waited for is held too
            int line = app.Lines.Count;

            await Task.Delay(400);
            // No frame may be posted during 400 ms of pause.
            Assert.Empty(FrameTimes(line));
            await Call("mod_resume_live_data_recording_playback");
            await app.WaitFor(FinishedEvent);
            Assert.NotEmpty(FrameTimes(line));
        }

        [Fact]
        public async Task PostNextFrame_WhilePaused_PostsTheFollowingFrame()
        {
            string uuid = await Playable();
            int line = app.Lines.Count;
            await Play(uuid);
            await app.WaitFor(FrameEvent);
            await Call("mod_pause_live_data_recording_playback");
            await Task.Delay(500);
            // The last frame posted before the pause; the stepped frame must come after it.
            double last = FrameTimes(line).Last();
            line = app.Lines.Count;

            await Call("mod_post_next_live_data_recording_frame");

            Assert.True(Assert.Single(FrameTimes(line)) > last);
        }

        [Fact]
        public async Task SetDirection_Reverse_PlaysTheFramesBackwards()
        {
            string uuid = await Playable();
            await Play(uuid);
            // Waits for a frame at 700 ms or later, partway into the 1.5 s recording, so reverse
            // play has earlier frames to post.
            await app.WaitFor(FrameEvent, frame => (double)JObject.Parse(frame)["Data"]["timestamp"] >= 700);
            await Call("mod_pause_live_data_recording_playback");
            await Call("mod_set_live_data_recording_playback_direction", "reverse");
            int line = app.Lines.Count;

            await Call("mod_resume_live_data_recording_playback");
            await app.WaitFor(FinishedEvent);

            List<double> times = FrameTimes(line);
            Assert.True(times.Count > 2);
            // Times must be in non-increasing order.
            Assert.Equal(times.OrderByDescending(t => t), times);
        }

        [Fact]
        public async Task IncreaseRate_PlaysFaster_AndDecreaseRate_Slower()
        {
            string uuid = await Playable();
            var fast = Stopwatch.StartNew();
            await Play(uuid);
            // Three rate increases on the first run; the second run gets one decrease.
            for (int i = 0; i < 3; i++)
            {
                await Call("mod_increase_live_data_recording_playback_rate");
            }
            await app.WaitFor(FinishedEvent);
            fast.Stop();
            var slow = Stopwatch.StartNew();
            await Play(uuid);
            await Call("mod_decrease_live_data_recording_playback_rate");
            await app.WaitFor(FinishedEvent);

            // Duration is multiplied by 1000 to get milliseconds. For example, 1.5 gives 1500, so
            // the fast run must be under 750 ms and the slow run over 2250 ms.
            double recorded = (double)Header(await Info(), uuid)["Duration"] * 1000;
            Assert.True(fast.ElapsedMilliseconds < recorded / 2, fast.ElapsedMilliseconds + " ms");
            Assert.True(slow.ElapsedMilliseconds > recorded * 1.5, slow.ElapsedMilliseconds + " ms");
        }

        [Fact]
        public async Task SkipToNextMark_PostsTheMarkedFrame()
        {
            string uuid = await Playable();
            await Play(uuid);
            await Call("mod_pause_live_data_recording_playback");
            await Task.Delay(500);
            int line = app.Lines.Count;

            await Call("mod_skip_to_next_live_data_recording_mark");

            double mark = (double)(await Call("mod_retrieve_live_data_recording_marks_by_uuid", uuid))["Data"][0];
            // Skipping posts exactly one frame, and its time is the first mark's.
            Assert.Equal(mark, Assert.Single(FrameTimes(line)));
        }

        [Fact]
        public async Task StopPlayback_StopsTheFrames()
        {
            string uuid = await Playable();
            await Play(uuid);
            await app.WaitFor(FrameEvent);

            Assert.True((bool)(await Call("mod_stop_live_data_recording_playback"))["Result"]);
            // Lets any frame already in flight print before the count is taken.
            await Task.Delay(100);
            int line = app.Lines.Count;
            await Task.Delay(500);
            Assert.Empty(FrameTimes(line));
        }

        // The page connects the Demo device to the vehicle once, then has these sensors stream afresh.
        private async Task StreamSensors(string activate = "vcomm_activate_sensors", string sensors = "[0,6,7]")
        {
            // Sets the account, shows demo devices, connects the device whose Address is "demo",
            // selects the make and connects the vehicle.
            if (!vehicleConnected)
            {
                await Call("mod_set_account_info", "{\"shopName\":\"Main Street Garage\",\"userId\":\"u-1001\",\"siteId\":\"s-17\"}", "settings");
                await Call("mod_set_diagnostics_settings", "{\"showDemoDevices\":true,\"parameterUnits\":\"English\"}", "settings");
                JToken devices = (await Call("conn_get_devices", "", "device_and_connection"))["Data"];
                await Call("conn_connect_device", devices.Single(d => (string)d["Address"] == "demo").ToString(), "device_and_connection");
                await Call("vcomm_select_make", "Generic OBD-II", "vehicle_identification");
                Assert.True((bool)(await Call("vcomm_connect_vehicle", "Generic Powertrain", "vcomm"))["Result"]);
                vehicleConnected = true;
            }
            // Stops everything before activating, so each test streams only the sensors it asks
            // for.
            await Call("vcomm_stop_all_sensors", "", "vcomm");
            Assert.True((bool)(await Call(activate, sensors, "vcomm"))["Result"]);
            // Returns only after the first update shows that streaming has begun.
            await app.WaitFor("vcomm_sensor_update_event");
        }

        // Records for about that long and saves; the recording's id.
        private async Task<string> Record(int milliseconds, int marks = 0)
        {
            await Call("mod_trigger_live_data_recording", "2018 Generic Vehicle");
            await app.WaitFor("vcomm_sensor_update_event");
            // Runs marks+1 times and splits the time evenly, adding a mark after every slice
            // except the last. For example, Record(1500, 2) waits 500, marks, waits 500, marks,
            // then waits 500.
            for (int i = 0; i <= marks; i++)
            {
                await Task.Delay(milliseconds / (marks + 1));
                if (i < marks)
                {
                    await Call("mod_add_live_data_recording_mark");
                }
            }
            await Call("mod_stop_live_data_recording");
            Assert.True((bool)(await Call("mod_save_live_data_recording"))["Result"]);
            // The id comes from the first header in the list.
            return Id(await Info());
        }

        // A recording of 1.5 s with two marks, made once for the playback tests.
        private Task<string> Playable()
        {
            // ??= starts MakePlayable only on the first call; later calls get the stored task.
            return playable ??= MakePlayable();
        }

        private async Task<string> MakePlayable()
        {
            await StreamSensors();
            return await Record(1500, 2);
        }

        private async Task<JObject> Play(string uuid)
        {
            // Stops any playback still running, so the start begins from the first frame.
            await Call("mod_stop_live_data_recording_playback");
            return await Call("mod_start_live_data_recording_playback_by_uuid", uuid);
        }

        private async Task<JToken> Info()
        {
            return (await Call("mod_retrieve_live_data_recording_info"))["Data"];
        }

        private static string Id(JToken info)
        {
            return (string)info[0]["LiveDataId"];
        }

        private static JToken Header(JToken info, string uuid)
        {
            // Single throws if the id is missing or appears more than once.
            return info.Single(h => (string)h["LiveDataId"] == uuid);
        }

        private async Task<JObject> Samples(string uuid)
        {
            JObject answer = await Call("mod_retrieve_live_data_recording_samples_by_uuid", new JObject { ["liveDataId"] = uuid }.ToString());
            // Data is itself a JSON string, so it is parsed again before the samples are taken
            // out.
            return (JObject)JObject.Parse((string)answer["Data"])["liveDataRecordingSamples"];
        }

        // The timestamps of the playback frames posted to the page from that line of the host's output on.
        private List<double> FrameTimes(int line)
        {
            string prefix = "js notifyJS(\"" + FrameEvent + "\", ";
            // Drops the prefix and the two characters after the JSON argument, then reads
            // Data.timestamp from each frame line.
            return app.Lines.Skip(line).Where(l => l.StartsWith(prefix, StringComparison.Ordinal))
                .Select(l => (double)JObject.Parse(l.Substring(prefix.Length, l.Length - prefix.Length - 2))["Data"]["timestamp"]).ToList();
        }

        private async Task<JObject> Call(string eventName, string data = "", string eventType = "live_data")
        {
            // The default event type is live_data; setup calls pass vcomm, settings and the
            // others.
            return JObject.Parse(await app.Call(eventType, eventName, data));
        }
    }
}
