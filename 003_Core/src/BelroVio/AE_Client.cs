/*
 * Parses each CR LF framed JSON message from the scan tool and routes it by its "command" field.
 * Most commands are turned into typed objects and raised as events. Replies to outstanding
 * requests go into the base class's message buffer, and so do pause_sensors, unknown_command and
 * any unrecognised command. A heart_beat is replaced by a "true" acknowledgement before it is
 * buffered. Two fields carry state between messages: the lines of the system test display, and the
 * combobox. Because of that, combobox_setup should come before add_string, and add_string before
 * display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using System.IO;

using JalvoRix.Shared;

namespace VehicleDiagnostics.BelroVio
{
    /// <summary>
    /// Handles the device's text protocol by overriding FormatResponse on ScantoolClient, turning
    /// each received JSON message into an event or a buffered reply.
    /// </summary>
    public class AE_Client : ScantoolClient
    {
        public delegate void SensorUpdate(SensorUpdateResponse sensorUpdate);
        /// <summary>
        /// Events that start with an empty delegate are never null, so they can be invoked directly
        /// even when nobody has subscribed.
        /// </summary>
        public event SensorUpdate OnSensorUpdate = delegate { };

        /// <summary>
        /// This event has no default handler, so it stays null until something subscribes and is
        /// only ever raised through ?.Invoke.
        /// </summary>
        public event EventHandler<List<ResponseSensor>> OnSensorInfoUpdate;

        public delegate void DisableActuation(string actuationIndex);
        public event DisableActuation OnDisableActuation = delegate { };

        public delegate void DtcProgressUpdate(DtcProgressUpdateResponse dtcProgress);
        public event DtcProgressUpdate OnDtcProgressUpdate = delegate { };

        public delegate void SystemTestDisplayUpdate(ResponseUpdateSystemTestDisplay systemTestUpdate);
        public event SystemTestDisplayUpdate OnUpdateSystemTest = delegate { };

        public delegate void SystemTestComboBoxUpdate(SystemTestComboBox systemTestCombobox);
        public event SystemTestComboBoxUpdate OnUpdateSystemTestComboBox = delegate { };

        public delegate void SystemTestGraphingSetup(string setupResponse);
        public event SystemTestGraphingSetup OnSetupSystemTestGraphing = delegate { };

        public delegate void ActivateSystemTestResponse(ResponseActivateSystemTest activateSystemTestResp);
        public event ActivateSystemTestResponse OnActivateSystemTestResp = delegate { };

        public event EventHandler OnPauseSensorsResp;

        public event EventHandler<NotifyUpdate> OnFreezeFrameNotify;

        public event EventHandler<NotifyUpdate> OnObdIINotifyUpdate;

        public event EventHandler<NotifyUpdate> OnEnhancedSystemNotifyUpdate;

        public delegate void ConnectToSystemProgressUpdateDelegate(string message);
        /// <summary>
        /// This event has no default delegate either, so it is raised with ?.Invoke.
        /// </summary>
        public event ConnectToSystemProgressUpdateDelegate OnSystemConnectUpdate;

        public delegate void IssCallbackCommandReceived(string command, string jsonData);
        public event IssCallbackCommandReceived OnIssCallbackCmdReceived = delegate { };

        public delegate void MessageUpdate(MessageResponse messageResponse);
        public event MessageUpdate OnMessageUpdate = delegate { };

        public delegate void PleaseWaitUpdate(AE_PleaseWaitResponse pleaseWaitResponse);
        public event PleaseWaitUpdate OnPleaseWaitReceived = delegate { };

        public event EventHandler<string> OnInterruptCurrentProcessResponse;

        #region Class Members
        protected BlockingCollection<AE_Response> _responseBuffer;
        /// <summary>
        /// Holds the lines of the current system test screen, where list position equals the
        /// message "index". The list is rebuilt when a test is activated and cleared by an index of
        /// "-2".
        /// </summary>
        protected List<String> _systemTestResponseMessageList;

        /// <summary>
        /// Built up over several messages: setup sets the caption and empties the options, and each
        /// add_string appends one option. The same instance is then handed out on display.
        /// </summary>
        protected SystemTestComboBox _systemTestCombobox;

        #endregion

        #region Constructors
        /// <summary>
        /// Chains to the device-communications constructor with no device so the buffer size,
        /// terminators and system test state are set up first. The raw streams are then wrapped in
        /// a DeviceStream.
        /// </summary>
        public AE_Client(Stream inputStream, Stream outputStream, ILogger logger = null):this(null,logger)
        {
            _deviceStream = new DeviceStream(inputStream, outputStream);
        }

        public AE_Client(IDeviceCommunications deviceComm = null, ILogger logger = null)
            : base(deviceComm, logger)
        {
            this.BufferSize = 16384;
            // Both the line terminator and the end-of-message marker are CR LF, so each JSON
            // document is a single CR LF terminated line.
            this.EOL = this.EOM = "\r\n";
            _systemTestResponseMessageList = new List<string>();

            _systemTestCombobox = new SystemTestComboBox();
            // The caption stays empty until a system_test_combobox_setup message supplies one.
            _systemTestCombobox.caption = "";
        }

        #endregion
       
        /// <summary>
        /// Takes one complete message, logs it (except for high-rate sensor values and
        /// authentication traffic), patches the connect_to_vehicle layout and dispatches on the
        /// command name. A null message is logged and dropped.
        /// </summary>
        protected override void FormatResponse(string response)
        {
            if (response == null)
            {
                if (Logger != null)
                    Logger.Log("AE Device. Null Response Received", LogType.VCI); 
                return;
            }
            
            // Any message that mentions update_sensor_value or iss_authenticate is kept out of the
            // log, including authentication data.
            if (!response.Contains("update_sensor_value") && !response.Contains("iss_authenticate"))
            {
                if (Logger != null)
                    Logger.Log("AE Response Received: " + response, LogType.VCI);
            }

            //Workaround. The last doc for the connect to vehicle command will return an empty array
            // which can't be parsed.
            if (response.Contains("connect_to_vehicle"))
            {
                //Replace the actuation left over
                response = response.Replace("\"actuations\":[]]}",
                    "\"actuations\":[],\"system_test_section_label\":\"Special Function\",\"system_tests\":[]}");
            }

            //Parse the object and convert
            //convert message to a json object
            string callbackType = JsonConvert.DeserializeObject<AE_CommandResponse>(response).command;

            //More detailed response parsing
            if (callbackType == "update_sensor_value")
            {
                //Sensor Update (dispatch response to general callback handler)
                SensorUpdateResponse sensorUpdate = JsonConvert.DeserializeObject<SensorUpdateResponse>(response);
                OnSensorUpdate?.Invoke(sensorUpdate);
            }
            else if (callbackType == "update_sensor_information")
            {
                //Dispatch sensor info response (masks, adjustment values to Live Routine Page)
                List<ResponseSensor> sensorInfoList =
                    JsonConvert.DeserializeObject<UpdateSensorInformationResponse>(response).sensors;

                OnSensorInfoUpdate?.Invoke(this, sensorInfoList);
            }
            else if (callbackType == "pause_sensors")
            {
                //Pause Response
                if (Logger != null)
                    Logger.Log("AE pause sensors info resp: " + response, LogType.VCI);

                // Read only to confirm the message parses. Unlike most events, the pause reply is
                // also buffered so a caller waiting on it is released.
                AE_Response pauseSensorsResponse = JsonConvert.DeserializeObject<AE_Response>(response);
                string cmdString = pauseSensorsResponse.command;

                //Dispatch pause sensors response
                OnPauseSensorsResp?.Invoke(this, new EventArgs());

                //Add response to buffer to respond to "WaitForResponse" function
                _messageBuffer?.Add(response);

            }
            else if (callbackType == "activate_system_test")
            {
                //Response to activate system test command
                ResponseActivateSystemTest activateSystemTestResp =
                    JsonConvert.DeserializeObject<ResponseActivateSystemTest>(response);
                // Starting a new test drops the lines of the previous screen, so incoming indexes
                // start filling from zero again.
                _systemTestResponseMessageList = new List<string>();
                OnActivateSystemTestResp?.Invoke(activateSystemTestResp);
            }
            else if (callbackType == "setup_system_test_graphing")
            {
                //Response to setup system test graphing
                OnSetupSystemTestGraphing?.Invoke(response);
            }
            else if (callbackType == "system_test_combobox_setup")
            {
                SystemTestComboboxSetupCommand comboboxSetupCommand = JsonConvert.DeserializeObject<SystemTestComboboxSetupCommand>(response);
                // Setup empties the option list and sets the new caption; options arrive later,
                // one per add_string message.
                _systemTestCombobox.systemTestOptions.Clear();
                _systemTestCombobox.caption = comboboxSetupCommand.caption;
            }
            else if (callbackType == "system_test_combobox_add_string")
            {
                SystemTestComboboxAddString systemTestComboboxAddString = JsonConvert.DeserializeObject<SystemTestComboboxAddString>(response);
                // Appends in arrival order, so the options appear in the order the device sends
                // them.
                _systemTestCombobox?.systemTestOptions.Add(systemTestComboboxAddString.new_string);
            }
            else if (callbackType == "system_test_combobox_display")
            {
                // Subscribers get the shared instance itself, so later setup or add_string
                // messages change the object they already hold.
                OnUpdateSystemTestComboBox?.Invoke(_systemTestCombobox);
            }
            else if (callbackType == "update_system_test_display")
            {
                // Set only when the visible text changes, so unchanged lines that are resent do
                // not raise an update.
                bool newMessageReceived = false;
                //Response to update system text display
                ResponseUpdateSystemTestDisplay updateSystemTestResp =
                    JsonConvert.DeserializeObject<ResponseUpdateSystemTestDisplay>(response);

                // An index of "-2" marks a new test screen and clears both the lines and the
                // combobox options. An update with an empty message is raised only if there were
                // lines to clear.
                if (updateSystemTestResp.index.Equals("-2"))
                {
                    //New single test selected
                    if (_systemTestResponseMessageList.Count > 0)
                        newMessageReceived = true;

                    _systemTestResponseMessageList.Clear();
                    _systemTestCombobox.systemTestOptions.Clear();
                }
                else
                {
                    // Example with lines ["A","B"]: index 1 "B" leaves them unchanged and raises
                    // nothing. Index 1 "C" replaces the line and raises "A<br>C". Index 5 "D"
                    // appends at position 2, because any index past the end appends.
                    int index = int.Parse(updateSystemTestResp.index);

                    //Check if line/index already exists in list
                    if (index <= (_systemTestResponseMessageList.Count - 1))
                    {
                        //This index exists. Check if the line message needs updated
                        if (_systemTestResponseMessageList[index].Equals(updateSystemTestResp.message) == false)
                        {
                            _systemTestResponseMessageList[index] = updateSystemTestResp.message;
                            newMessageReceived = true;
                        }
                    }
                    else
                    {
                        //This index doesn't exist
                        newMessageReceived = true;
                        _systemTestResponseMessageList.Add(updateSystemTestResp.message);
                    }
                }

                if (newMessageReceived)
                {
                    // The single-line message is replaced by the whole screen joined with <br>, so
                    // subscribers always get the complete display.
                    updateSystemTestResp.message = string.Join("<br>", _systemTestResponseMessageList);
                    OnUpdateSystemTest?.Invoke(updateSystemTestResp);
                }
            }
            else if (callbackType == "dtc_progress_update")
            {
                DtcProgressUpdateResponse dtcProgressResponse = JsonConvert.DeserializeObject<DtcProgressUpdateResponse>(response);
                // Called without a null check; this relies on the empty default delegate.
                OnDtcProgressUpdate(dtcProgressResponse);
            }
            else if (callbackType == "autodetect_progress_update")
            {
                AutodetectProgressUpdate autodetectProgressResp = JsonConvert.DeserializeObject<AutodetectProgressUpdate>(response);
                // The event gets the object's string form, not the object.
                OnSystemConnectUpdate?.Invoke(autodetectProgressResp.ToString());

            }
            else if (callbackType == "dtc_clear_notify")
            {
                // Only logged; no event is raised and nothing is buffered.
                if (Logger != null)
                    Logger.Log("Dtc clear notify update: " + response, LogType.VCI);
                //For display on status line
            }
            else if (callbackType == "obdii_notify_update")
            {
                NotifyUpdate obdIIProgressResp
                    = JsonConvert.DeserializeObject<NotifyUpdate>(response);

                if (Logger != null)
                    Logger.Log("obdII notify update: " + response, LogType.VCI);

                // Unlike the enhanced-system and freeze-frame notifications, OBD-II notifications
                // are also logged in full.
                OnObdIINotifyUpdate?.Invoke(this, obdIIProgressResp);
            }
            else if (callbackType == "enhanced_system_notify_update")
            {
                NotifyUpdate enhancedSysResp
                    = JsonConvert.DeserializeObject<NotifyUpdate>(response);

                OnEnhancedSystemNotifyUpdate?.Invoke(this, enhancedSysResp);
            }
            else if (callbackType == "freezeframe_notify_update")
            {
                NotifyUpdate freezeFrameResp
                    = JsonConvert.DeserializeObject<NotifyUpdate>(response);
                OnFreezeFrameNotify?.Invoke(this, freezeFrameResp);
                //line#3
            }
            else if (callbackType == "disable_actuation")
            {
                //Disable actuation base on response
                if (OnDisableActuation != null)
                {
                    ResponseDisableActuation responseDisableActuation =
                        JsonConvert.DeserializeObject<ResponseDisableActuation>(response);

                    // An event is raised only when the message actually names an actuation index.
                    if ((responseDisableActuation != null) && (responseDisableActuation.actuation_index != null))
                    {
                        //Raise the event to let the individual modules disable their
                        //individual actuations
                        OnDisableActuation(responseDisableActuation.actuation_index);
                    }
                }
            }
            else if ((callbackType == "display_message_box") || (callbackType == "display_warning_box")
                || (callbackType == "display_question_box") || (callbackType == "display_alert_box"))
            {
                if (OnMessageUpdate != null)
                {
                    //Possible Response Types - display_message_box, display_warning_box, display_question_box, display_alert_box
                    //Possible Return Response Format/Values
                    //{"command":"message_box_response","result":"OK"}
                    //{"command":"message_box_response","result":"CANCEL"}
                    //{"command":"message_box_response","result":"YES"}
                    //{"command":"message_box_response","result":"NO"}
                    MessageResponse inputMessageResponse = JsonConvert.DeserializeObject<MessageResponse>(response);

                    if ((inputMessageResponse != null) && (inputMessageResponse.message != null))
                    {
                        // Line breaks become spaces so the box shows a single line of text.
                        // Messages without text are not raised.
                        inputMessageResponse.message = inputMessageResponse.message.Replace("\n", " ");
                        OnMessageUpdate?.Invoke(inputMessageResponse);
                    }

                }
            }
            else if (callbackType == "display_please_wait")
            {
                if (Logger != null)
                    Logger.Log("Please wait message received: " + response, LogType.VCI);
                // The please-wait message is logged in full before it is parsed and raised.
                if (OnPleaseWaitReceived != null)
                {
                    AE_PleaseWaitResponse pleaseWaitResponse
                        = JsonConvert.DeserializeObject<AE_PleaseWaitResponse>(response);
                    OnPleaseWaitReceived.Invoke(pleaseWaitResponse);
                }
            }
            else if (callbackType == "interrupt_current_process")
            {
                // Subscribers receive only the "result" string of the interrupt reply.
                string strResult = JsonConvert.DeserializeObject<AE_Response>(response).result;
                OnInterruptCurrentProcessResponse?.Invoke(this, strResult);
            }
            else if( (callbackType == "iss_login") || (callbackType == "iss_logout")
                || (callbackType == "iss_user_info_present") || (callbackType == "iss_are_we_logged_in") )
            {
                
                // These login-state commands carry no payload, so the callback gets the command
                // name with empty data.
                if (Logger != null)
                    Logger.Log("ISS Command Received: " + response, LogType.VCI);
                //Raise associated callback to support a community login/logout call
                OnIssCallbackCmdReceived(callbackType, string.Empty);

            }
            else if( (callbackType == "iss_authenticate_init") || (callbackType == "iss_authenticate_request"))
            {
                // Only the command name is logged, since the full message was left out of the log
                // above.
                if (Logger != null)
                    Logger.Log("Secure Gateway Command Received: " + callbackType, LogType.VCI);

                var issCommandResponse = JsonConvert.DeserializeObject<IssAuthenticateCallback>(response);
                // Passes the command and its data field through for the subscriber to answer.
                OnIssCallbackCmdReceived(issCommandResponse.command, issCommandResponse.data);
            }
            else if (callbackType == "unknown_command")
            {
                //Add response to buffer to respond to "WaitForResponse" function
                _messageBuffer?.Add(response);
            }
            else if (callbackType == "heart_beat")
            {
                // We need to ack the heart beat back immediately
                response = JsonConvert.SerializeObject(new AE_Response { command = "heart_beat", result = "true" });

                //Add response to buffer to respond to "WaitForResponse" function
                _messageBuffer?.Add(response);
            }
            else
            {
                //Add response to buffer to respond to "WaitForResponse" function
                _messageBuffer?.Add(response);
            }
        }
    }
}
