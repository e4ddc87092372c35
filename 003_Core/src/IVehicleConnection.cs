using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VehicleDiagnostics.BelroVio;
using VehicleDiagnostics.Defines;

namespace VehicleDiagnostics
{
    //Handles ISS callbacks
    public delegate void IssCallbackCommandReceived(string command, string data);

    //Delegates for SystemTest
    public delegate void SystemTestDisplayUpdate(string command, string message, string xtra_info);

    /// <summary>
    /// Most calls return a tuple of ResponseStatus and a payload. Check the status before using the
    /// payload, because on error the payload may be empty, as GetBatteryVoltageAsync documents.
    /// </summary>
    public interface IVehicleConnection
    {
        string ConnectedSystem { get; }

        DeviceTypeEnum DeviceType { get; }

        string DeviceDescription { get; set; }

        event ConnectionLostDelegate OnConnectionLost;

        event UpdateBatteryVoltage OnBatteryVoltageUpdate;

        event DtcUpdateReceivedDelegate OnDtcUpdateReceived;

        event AE_Client.ConnectToSystemProgressUpdateDelegate OnSystemConnectUpdate;

        event AE_Client.MessageUpdate OnDisplayMessageBox;

        /// <summary>
        /// this method is only used by monitoring/streaming services so it does not include the service status.
        /// It is expected the application will replace the text in the dialog box with the client supplied 
        /// custom text or with blank.
        /// </summary>
        event DisplayPleaseWaitMessage OnDisplayPleaseWait;

        event AE_Client.DisableActuation OnDisableActuationReceived;

        event IssCallbackCommandReceived OnIssCallbackReceived;

        /// <summary>
        /// Sensor updates arrive here in batches, as lists, rather than as return values.
        /// </summary>
        event EventHandler<List<JsonSensorUpdate>> OnJsonSensorUpdate;

        event SystemTestDisplayUpdate OnUpdateSystemTest;

        event AE_Client.SystemTestGraphingSetup OnSystemTestGraphingSetup;

        event AE_Client.SystemTestComboBoxUpdate OnUpdateSystemTestComboBox;

        event EventHandler<List<JsonSensorDefinition>> OnJsonSensorInfoUpdate;

        /// <summary>
        /// Event Handler for the Interrupt Current Process.  This lets the caller know then the operation is complete
        /// </summary>
        event EventHandler<string> OnInterruptCurrentProcessResponse;

        /// <summary>
        /// Returns the device init info in the same tuple as the status.
        /// </summary>
        Task<(ResponseStatus status, JsonDeviceInitInfo initInfo)> InitDiagnosticInterfaceAsync();

        Task<ResponseStatus> AuthorizeDeviceAsync(string authdata);

        Task<ResponseStatus> DeauthorizeDeviceAsync(string deauthData);

        Task<(ResponseStatus status, JsonDeviceSettingsInfo settingInfo)> GetDeviceSettingsAsync();
        
        Task<ResponseStatus> EndSessionAsync();

        Task<(ResponseStatus status, string vin)> GetVinAsync();

        Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> ReadVehicleInfoAsync();

        /// <summary>
        /// This is synchronous and returns nothing, so the outcome of the answer is not reported to
        /// the caller from this call.
        /// </summary>
        void SendQuestionResponse(string answer);

        /// <summary>
        /// Each setter returns a JsonVehicleSettings with its status, so the settings after the
        /// change come back with the call.
        /// </summary>
        Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetVinAsync(string vin);

        Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetMakeAsync(string make);

        Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetModelAsync(string model);

        Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetModelYearAsync(string modelYear);

        Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetEngineAsync(string engine);

        Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetTransmissionAsync(string transmission);

        Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetTransferCaseAsync(string transferCase);
        
        Task<(ResponseStatus status, JsonVehicleSettings jsonVehicleSettings)> SetProductLineAsync(string productLine);

        Task<ResponseStatus> SetParameterUnitsAsync(string units);

        Task<(ResponseStatus status, SystemDiagnosticInfo diagnosticInfo)> ConnectToVehicleAsync(string system);

        Task<ResponseStatus> DisconnectFromVehicleAsync();

        /// <summary>
        /// Returns nothing. Completion is reported through OnInterruptCurrentProcessResponse, as
        /// that event's summary states.
        /// </summary>
        void InterruptCurrentProcess();

        Task<(ResponseStatus status, List<JsonSystemTroubleCodes> codeData)> ReadTroubleCodeInformationAsync(ScanningOptions scanningOptions);

        Task<(ResponseStatus status, JsonMilInformation milInformation)> RetrieveMilInformationAsync();

        /// <summary>
        /// All target systems are passed in one string rather than as a list.
        /// </summary>
        Task<ResponseStatus> ClearTroubleCodesAsync(string systems);

        Task<(ResponseStatus status, JsonMonitorSet monitorInformation)> RetrieveOnboardTestInformationAsync();

        Task<(ResponseStatus status, List<JsonNVInformation> inPerformanceDataList)> RetrieveInPerformanceTrackingAsync();

        Task<(ResponseStatus status, JsonModuleInformation moduleInformation)> RetrieveModuleInformationAsync();

        Task<(ResponseStatus status, List<JsonNVInformation> statusList)> RetrieveFuelSystemStatusAsync();

        Task<(ResponseStatus status, List<JsonO2TestResults> o2TestResults)> RetrieveO2TestResultsAsync();

        Task<(ResponseStatus status, JsonEmissionMonitors monitorResults)> RetrieveEmissionMonitorInformationAsync();

        Task<(ResponseStatus status, JsonEmissionMonitors monitorInformation)> RetrieveEmissionMonitorInformationThisCycleAsync();

        /// <summary>
        /// A synchronous check beside RetrieveEmissionMonitorInformationThisCycleAsync, so callers
        /// can test support before making the asynchronous request.
        /// </summary>
        bool IsEmissionMonitorInformationThisCycleSupported();

        /// <summary>
        /// Actuations are addressed by a ushort index. Activate and update take the value as a
        /// string, and deactivate takes only the index.
        /// </summary>
        Task<ResponseStatus> ActivateActuationAsync(ushort index, string value);

        Task<ResponseStatus> UpdateActuationAsync(ushort index, string value);

        Task<ResponseStatus> DeactivateActuationAsync(ushort index);

        Task<ResponseStatus> StopAllActuationsAsync();

        /// <summary>
        /// This method gets the battery voltage
        /// </summary>
        /// <returns>(status, string batteryVoltage): Returns a (ResponseStatus.Success, batteryVoltage) if success.
        /// Otherwise returns (Error Code, EmptyString)</returns>
        Task<(ResponseStatus status, string batteryVoltage)> GetBatteryVoltageAsync();

        /// <summary>.
        /// This method asks the for the user input if needed.
        /// It will pop up a message box asking for user input to continue or cancel.
        /// </summary>
        /// <returns>ResponseStatus: Returns ResponseStatus.Success, caller is expected to just retrun user response.
        /// Caller is expected to look at message being passed and prompt the user with that message.  If
        /// call did not indicate AE_MessageUserInput, then this API will not callback to the callers user input callback.
        /// In the case of user input/user dismisal shown on screen, caller is expected to return back the user ui
        /// response.</returns>
        Task<ResponseStatus> SystemTestUserInputUpdateAsync(SystemTestUserInputCommand systemTestUserInputCommand);

        /// <summary>
        /// This method tells the caller what combobox index was selected.
        /// </summary>
        /// <returns>ResponseStatus: Returns ResponseStatus.Success, caller is expecte to just return result.
        /// Caller is just expected to call this function with the combobox index that was selected in the combo box.</returns>
        Task<ResponseStatus> SystemTestComboBoxSelectionUpdateAsync(string selectedComboboxIndex);

        /// <summary>
        /// This method activates options.
        /// </summary>
        /// <param name="indexString"></param>
        /// <returns>ResponseStatus:  Returns False if the Option is unable to activate the system. 
        /// Otherwise returns True</returns>
        Task<ResponseStatus> ActivateSystemTestAsync(string indexString);

        /// <summary>
        /// This method guarantees that the stop command will be sent to the MP. 
        /// It also will wait until, internally, any current service processing
        /// is terminated before returning.
        /// </summary>
        /// <returns> ResponseStatus:  Returns True if system was successfully deactivated, or the embedded 
        /// system repsonded neg response or if sending the stop command was not possible via timing conditions.</returns>
        Task<ResponseStatus> DeactivateSystemTestAsync();

        /// <summary>
        /// Start and stop are synchronous. Readings reach callers through OnBatteryVoltageUpdate as
        /// strings.
        /// </summary>
        void StartBatteryVoltageMonitoring();

        void StopBatteryVoltageMonitoring();

        /// <summary>
        /// Sensors are selected by ushort parameter IDs. StopAllSensorsAsync, PauseSensorsAsync and
        /// ResumeSensorsAsync take no IDs.
        /// </summary>
        Task<ResponseStatus> ActivateSensorsAsync(List<ushort> paramIds);

        Task <ResponseStatus> DeactivateSensorsAsync(List<ushort> paramIds);

        Task<ResponseStatus> StopAllSensorsAsync();

        Task<ResponseStatus> PauseSensorsAsync();

        Task<ResponseStatus> ResumeSensorsAsync();

        /// <summary>
        /// ISS replies are synchronous, and only the authentication reply carries extra data.
        /// </summary>
        void IssResponse(string command, bool result);

        void IssAuthenticationResponse(string command, bool result, string data);
    }
}
