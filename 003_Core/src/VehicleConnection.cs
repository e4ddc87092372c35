/*
 * Drives an ELM327 adapter as a generic OBD-II connection to one system, Generic Powertrain,
 * behind IVehicleConnection. The constructor starts the adapter reader. ReadVehicleInfoAsync scans
 * bus protocols to set up ECU communication and caches the VIN. ConnectToVehicleAsync discovers
 * the supported PIDs, test IDs and info types and feeds them into the static J1979Parameters state
 * that later reads depend on. Trouble code, freeze frame, MIL, monitor and parameter reads go
 * through elmInterface.ExecuteVcommServiceAsync and the cached obdSystemDiagInfo. A background
 * polling task and a self-rearming battery timer push updates through events, and
 * DisconnectFromVehicleAsync or EndSessionAsync tears this state down.
 */
using VehicleDiagnostics.BelroVio;
using JalvoRix.Shared;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using VehicleDiagnostics.Defines;
using VehicleDiagnostics.Diag;
using VehicleDiagnostics.Diag.Obd2;
using VehicleDiagnostics.Services.DiagServices;
using VehicleDiagnostics.Services.DiagServices.Obd;

namespace VehicleDiagnostics
{
    /// <summary>
    /// Many interface members are answered here with fixed SUCCESS or SERVICE_UNSUPPORTED statuses
    /// and never reach the adapter. Callers await the methods, while the battery timer handler and
    /// the sensor poll task run on thread-pool threads and share the fields below with them.
    /// </summary>
    public class VehicleConnection : IVehicleConnection
    {
        /// <summary>
        /// Current vehicle settings, replaced by a fresh default object on disconnect. Its vin
        /// holds either a VIN read from the vehicle or a placeholder such as Not Reported, which
        /// ReadVehicleInfoAsync and SetVinAsync compare by exact string.
        /// </summary>
        private JsonVehicleSettings _vehicleSettings;
        /// <summary>
        /// Results of the last ConnectToVehicleAsync: bus protocol, supported PIDs, mode 06 test
        /// IDs, mode 09 info types, and the cached freeze frame with its DTC. Disconnect replaces
        /// it with an empty instance.
        /// </summary>
        private ObdSystemDiagnosticInfo obdSystemDiagInfo;
        /// <summary>
        /// Background poll task and its cancel source. StartSensorPolling creates both together and
        /// StopSensorPollingAsync consumes them.
        /// </summary>
        protected Task _sensorTask;
        protected CancellationTokenSource _sensorCancelTokenSource;

        /// <summary>
        /// Sensors being polled, keyed by OBD PID number, each holding the parameter (DID) numbers
        /// that share that PID. A PID is therefore requested once per pass, however many of its
        /// parameters are active. The poll task reads this while callers add and remove entries,
        /// and the inner lists are plain List instances mutated in place.
        /// </summary>
        private readonly ConcurrentDictionary<ushort, List<ushort>> activePIDsDict = new ConcurrentDictionary<ushort, List<ushort>>();
        private readonly ELM327Client elmInterface;
        private readonly ILogger logger;
        /// <summary>
        /// Order in which InitializeVehicleCommunications tries protocols. The ISO14230_FAST_INIT
        /// entry is the one that first switches the adapter to auto detect.
        /// </summary>
        private readonly List<byte> protocolScanningOrder;
        private readonly JsonDeviceSettingsInfo deviceSettings;

        /// <summary>
        /// One-shot timer that the handler rearms after each read. It is null while monitoring is
        /// stopped.
        /// </summary>
        private System.Timers.Timer readBatteryVoltageTimer;
        /// <summary>
        /// Set once a protocol probe succeeded and the client reported a bus protocol. It gates VIN
        /// reading, disconnect cleanup and connection-lost handling.
        /// </summary>
        private bool isEcuCommEstablished;
        /// <summary>
        /// Set while InitializeVehicleCommunications runs, so timer ticks skip the voltage read and
        /// only rearm.
        /// </summary>
        private bool pauseBatteryVoltageMonitoring;

        /// <summary>
        /// The class itself raises OnConnectionLost, OnBatteryVoltageUpdate, OnJsonSensorUpdate
        /// and, through the protected helpers near the end, OnDisplayMessageBox,
        /// OnDtcUpdateReceived, OnSystemConnectUpdate and OnDisplayPleaseWait.
        /// </summary>
        public event ConnectionLostDelegate OnConnectionLost;
        public event UpdateBatteryVoltage OnBatteryVoltageUpdate;
        public event DtcUpdateReceivedDelegate OnDtcUpdateReceived;
        public event AE_Client.ConnectToSystemProgressUpdateDelegate OnSystemConnectUpdate;
        public event AE_Client.MessageUpdate OnDisplayMessageBox;
        public event DisplayPleaseWaitMessage OnDisplayPleaseWait;
        public event EventHandler<List<JsonSensorUpdate>> OnJsonSensorUpdate;
        public event AE_Client.DisableActuation OnDisableActuationReceived;
        public event AE_Client.SystemTestComboBoxUpdate OnUpdateSystemTestComboBox;
        public event EventHandler<string> OnInterruptCurrentProcessResponse;
        public event IssCallbackCommandReceived OnIssCallbackReceived;
        public event EventHandler<List<JsonSensorDefinition>> OnJsonSensorInfoUpdate;
        public event SystemTestDisplayUpdate OnUpdateSystemTest;
        public event AE_Client.SystemTestGraphingSetup OnSystemTestGraphingSetup;

        public DeviceTypeEnum DeviceType { get; }
        public string DeviceDescription { get; set; }
        public string ConnectedSystem { get; set; }

        /// <summary>
        /// Creates the ELM327 client over the device's communication channel and starts its reader
        /// at once. StartReading is called nowhere else in this class, so once EndSessionAsync
        /// stops the reader this instance does not restart it. Settings start at their defaults and
        /// ECU communication is marked as not established.
        /// </summary>
        public VehicleConnection(VehicleDiagnostics.Defines.ObdDevice obdDevice, ILogger _logger)
        {
            logger = _logger;
            DeviceType = DeviceTypeEnum.Basic;

            elmInterface = new ELM327Client(obdDevice.DeviceCommunications, logger);
            elmInterface.StartReading();

            _vehicleSettings = GetDefaultVehicleSettingsResponse();
            deviceSettings = GetDefaultDeviceSettings();

            obdSystemDiagInfo = new ObdSystemDiagnosticInfo();
            isEcuCommEstablished = false;
            ConnectedSystem = string.Empty;

            // CAN protocols, 11-bit then 29-bit, are tried before J1850 PWM, J1850 VPW and ISO
            // 14230.
            protocolScanningOrder = new List<byte>() { ELM327Defines.ISO15765_11_BIT, ELM327Defines.ISO15765_29_BIT, ELM327Defines.J1850PWM, ELM327Defines.J1850VPW, ELM327Defines.ISO14230_FAST_INIT };
            pauseBatteryVoltageMonitoring = false;
        }

        /// <summary>
        /// Builds the init info from fixed defaults and then runs InitializeDevice. The serial
        /// number and protocol version are then overwritten with what the client reports, whether
        /// or not initialization succeeded. The InitializeDevice code becomes the returned status.
        /// </summary>
        public async Task<(ResponseStatus, JsonDeviceInitInfo)> InitDiagnosticInterfaceAsync()
        {
            JsonDeviceInitInfo deviceData = new JsonDeviceInitInfo()
            {
                Key = "",
                IsAssigned = true,
                NumOfflineUsesRemaining = 100,
                IsAuthenticationRequired = false,
                IsDeveloperBuild = false,
                ProtocolVersion = "",
                SerialNumber = "Unknown"
            };

            var responseCode = await elmInterface.InitializeDevice();
            deviceData.SerialNumber = elmInterface.SerialNumber;
            deviceData.ProtocolVersion = elmInterface.DeviceInformation;

            return (new ResponseStatus(responseCode), deviceData);
        }

        /// <summary>
        /// Ignores authData and completes with a status built from 0. No request reaches the
        /// adapter.
        /// </summary>
        public async Task<ResponseStatus> AuthorizeDeviceAsync(string authData)
        {
            int returnValue = 0;
            return await Task.Run(() => { return new ResponseStatus(returnValue); });
        }

        /// <summary>
        /// Like AuthorizeDeviceAsync, deauthData is ignored and no request is sent.
        /// </summary>
        public async Task<ResponseStatus> DeauthorizeDeviceAsync(string deauthData)
        {
            int returnValue = 0;
            return await Task.Run(() => { return new ResponseStatus(returnValue); });
        }

        /// <summary>
        /// Refreshes the protocol and firmware fields on the shared deviceSettings instance and
        /// returns that same object. Callers holding an earlier result therefore see these fields
        /// change.
        /// </summary>
        public async Task<(ResponseStatus, JsonDeviceSettingsInfo)> GetDeviceSettingsAsync()
        {
            int returnValue = ResponseCodes.SUCCESS;
            deviceSettings.ProtocolVersion = elmInterface.DeviceInformation;
            deviceSettings.ScantoolVersion = elmInterface.FirmwareVersion;

            return await Task.Run(() => { return (new ResponseStatus(returnValue), deviceSettings); });
        }

        /// <summary>
        /// Disconnects first, which stops sensor polling and resets vehicle state. It then stops
        /// the battery timer and finally the adapter reader. The result is SUCCESS whatever the
        /// steps did.
        /// </summary>
        public async Task<ResponseStatus> EndSessionAsync()
        {
            await DisconnectFromVehicleAsync();
            StopBatteryVoltageMonitoring();
            elmInterface.StopReading();

            return new ResponseStatus(ResponseCodes.SUCCESS);
        }

        /// <summary>
        /// Reads vehicle info first, which may run the protocol scan and a VIN read. The given VIN
        /// is stored when the cached one is still a placeholder or already equals it by
        /// case-sensitive comparison. Otherwise the result is SERVICE_UNSUPPORTED with a mismatch
        /// message. Example: the cached VIN is ABC and the caller passes abc, which counts as a
        /// mismatch.
        /// </summary>
        public async Task<(ResponseStatus, JsonVehicleSettings)> SetVinAsync(string vin)
        {
            var deviceInfo = await ReadVehicleInfoAsync();

            if (_vehicleSettings.vin == "Not Reported" || _vehicleSettings.vin == "Not Programmed" || _vehicleSettings.vin.Equals(vin))
            {
                _vehicleSettings.vin = vin;
                // The status from ReadVehicleInfoAsync is replaced here, so the caller gets
                // SUCCESS whenever the VIN is accepted, even if that read failed.
                deviceInfo.Item1 = new ResponseStatus(ResponseCodes.SUCCESS);
            }
            else
            {
                deviceInfo.Item1 = new ResponseStatus(ResponseCodes.SERVICE_UNSUPPORTED) { Message = $"Vin {vin} does not match vechicle vin {_vehicleSettings.vin}" };
            }

            return deviceInfo;
        }

        /// <summary>
        /// Returns the status of ReadVehicleInfoAsync together with the cached VIN, which may still
        /// be a placeholder.
        /// </summary>
        public async Task<(ResponseStatus, string)> GetVinAsync()
        {
            var deviceInfo = await ReadVehicleInfoAsync();
            return (deviceInfo.Item1, _vehicleSettings.vin);
        }

        /// <summary>
        /// Sets up ECU communication on first use. It then requests the VIN through
        /// ReadObdVinService only while the cached value is a placeholder, so a VIN read once is
        /// reused until disconnect restores the default settings.
        /// </summary>
        public async Task<(ResponseStatus, JsonVehicleSettings)> ReadVehicleInfoAsync()
        {
            ResponseStatus responseStatus = new ResponseStatus(ResponseCodes.ERR_FAILED);

            if (!isEcuCommEstablished)
            {
                responseStatus.Code = await InitializeVehicleCommunications();
                responseStatus.Message = ResponseCodes.GetStatusMessage(responseStatus.Code);
            }
            else
            {
                responseStatus = new ResponseStatus(ResponseCodes.SUCCESS);
            }

            if (responseStatus.Code == ResponseCodes.SUCCESS)
            {
                // Only the two placeholder values trigger a vehicle read. A failed read leaves the
                // VIN unchanged and returns that failure code.
                if (_vehicleSettings.vin == "Not Reported" || _vehicleSettings.vin == "Not Programmed")
                {
                    var readVinService = new ReadObdVinService();
                    int scanResult = await elmInterface.ExecuteVcommServiceAsync<string>(readVinService);
                    if (ResponseCodes.SUCCESS.Equals(scanResult))
                    {
                        // Picks between the converted reply and the Not Programmed text, depending
                        // on whether the reply equals the fixed string in this comparison.
                        _vehicleSettings.vin = readVinService.ConvertedResponse != "\xff\xff\xff\xff\xff\xff\xff\xff\xff\xff\xff\xff\xff\xff\xff\xff\xff" ? readVinService.ConvertedResponse : "Not Programmed";
                        _vehicleSettings.vin = _vehicleSettings.vin.ToUpper();
                    }

                    responseStatus = new ResponseStatus(scanResult);
                }
            }
            else if (ResponseCodes.NO_RESP_FROM_VEHICLE == responseStatus.Code)
            {
                _vehicleSettings.vin = "Not Reported";
                responseStatus.Code = ResponseCodes.SUCCESS;
            }
                        
            return (responseStatus, _vehicleSettings);
        }

        public void SendQuestionResponse(string answer)
        {
        }

        /// <summary>
        /// The make, model, engine, transmission, transfer case and product line setters ignore
        /// their argument and return the unchanged settings with SUCCESS. Only SetModelYearAsync
        /// stores its value.
        /// </summary>
        public async Task<(ResponseStatus, JsonVehicleSettings)> SetMakeAsync(string make)
        {
            return await Task.Run(() => { return (new ResponseStatus(ResponseCodes.SUCCESS), _vehicleSettings); });
        }

        public async Task<(ResponseStatus, JsonVehicleSettings)> SetModelAsync(string model)
        {
            return await Task.Run(() => { return (new ResponseStatus(ResponseCodes.SUCCESS), _vehicleSettings); });
        }

        public async Task<(ResponseStatus, JsonVehicleSettings)> SetModelYearAsync(string modelYear)
        {
            // Stores the year as given, without checking it, in the shared settings object that is
            // also returned.
            _vehicleSettings.year = modelYear;
            return await Task.Run(() => { return (new ResponseStatus(ResponseCodes.SUCCESS), _vehicleSettings); });

        }

        public async Task<(ResponseStatus, JsonVehicleSettings)> SetEngineAsync(string engine)
        {
            return await Task.Run(() => { return (new ResponseStatus(ResponseCodes.SUCCESS), _vehicleSettings); });
        }

        public async Task<(ResponseStatus, JsonVehicleSettings)> SetTransmissionAsync(string transmission)
        {
            return await Task.Run(() => { return (new ResponseStatus(ResponseCodes.SUCCESS), _vehicleSettings); });
        }

        public async Task<(ResponseStatus, JsonVehicleSettings)> SetTransferCaseAsync(string transferCase)
        {
            return await Task.Run(() => { return (new ResponseStatus(ResponseCodes.SUCCESS), _vehicleSettings); });
        }

        public async Task<(ResponseStatus, JsonVehicleSettings)> SetProductLineAsync(string productLine)
        {
            return await Task.Run(() => { return (new ResponseStatus(ResponseCodes.SUCCESS), _vehicleSettings); });
        }

        public void InterruptCurrentProcess()
        {
            //nothing to send: the ELM327 has no interrupt command, the running request ends on its own
        }

        /// <summary>
        /// Only Generic Powertrain is accepted; any other name returns SERVICE_UNSUPPORTED with the
        /// current SystemDiagInfo. For the accepted system, a fresh info object takes whatever bus
        /// protocol the client reports at this moment, and every discovery request below goes out
        /// on that connection.
        /// </summary>
        public async Task<(ResponseStatus, SystemDiagnosticInfo)> ConnectToVehicleAsync(string system)
        {
            int returnValue = ResponseCodes.SERVICE_UNSUPPORTED;

            if (system != "Generic Powertrain")
            {
                return (new ResponseStatus(returnValue) { Message = "System Not Supported" }, 
                  obdSystemDiagInfo.SystemDiagInfo);
            }

            obdSystemDiagInfo = new ObdSystemDiagnosticInfo()
            {
                BusProtocol = elmInterface.BusProtocol
            };

            // Mode 01 discovery decides whether anything else is read. If it fails, no sensors,
            // test IDs or info types are gathered and its code is returned.
            var supportedIds = await GetSupportedIdsAsync(OBDCommands.OBD2_MODE_01);
            returnValue = supportedIds.Item1;

            if (returnValue == ResponseCodes.SUCCESS)
            {
                obdSystemDiagInfo.SupportedPidNumbers = supportedIds.Item2;
                // Sets the static J1979Parameters flags from the supported list. These flags gate
                // the PID 4F/50 reads here and the this-cycle monitor read later, and they stay
                // set until ResetObdParameters runs on disconnect.
                J1979Parameters.ParseSupportedPidNumbers(obdSystemDiagInfo.SupportedPidNumbers);

                // PIDs 4F and 50 are read only when advertised, and before the sensor definitions
                // are built from the supported list.
                if (J1979Parameters.ObdPid4FSupported || J1979Parameters.ObdPid50Supported)
                {
                    await ReadObdConfigurationParameters();
                }

                obdSystemDiagInfo.SystemDiagInfo.sensors =
                  J1979Parameters.GetObdSensorDefinitionsFromSupportedPidNumbers(obdSystemDiagInfo.SupportedPidNumbers);

                // The mode 06 result code is not checked, so a partial or empty test ID list is
                // stored as returned. The final status comes from the mode 09 discovery.
                supportedIds = await GetSupportedIdsAsync(OBDCommands.OBD2_MODE_06);
                obdSystemDiagInfo.SupportedMonitorTestIds = supportedIds.Item2;

                supportedIds = await GetSupportedIdsAsync(OBDCommands.OBD2_MODE_09);
                obdSystemDiagInfo.SupportedInfoTypes = supportedIds.Item2;

                returnValue = supportedIds.Item1;
            }

            if (returnValue == ResponseCodes.SUCCESS)
            {
                // ConnectedSystem is set only when both the mode 01 and mode 09 discoveries
                // succeeded.
                ConnectedSystem = system;
            }

            var result = new ResponseStatus(returnValue);
            // On failure this shows a message box titled Vehicle Connection Failed, or starts
            // connection-lost handling when the adapter was lost.
            CheckReturnValueForError("Vehicle Connection Failed", result);

            return (result, obdSystemDiagInfo.SystemDiagInfo);
        }

        /// <summary>
        /// Walks the discovery PIDs 0x00, 0x20 and so on up to 0xC0, at most seven requests, and
        /// collects each reply's supported IDs. It stops at the first failing request or when a
        /// reply does not advertise the next discovery PID. Example: 0x00 succeeds and advertises
        /// 0x20, then 0x20 succeeds without advertising 0x40, so two requests go out and both ID
        /// sets are merged and sorted. The returned code is the last request's code, so a failure
        /// after earlier successes comes back with the IDs already collected.
        /// </summary>
        public async Task<(int, List<ushort>)> GetSupportedIdsAsync(byte mode, byte? subFunction = null)
        {
            List<ushort> supportedIds = new List<ushort>();
            int returnValue = ResponseCodes.ERR_FAILED;

            // The bound keeps the byte from wrapping: after 0xC0 the step gives 0xE0 and the loop
            // ends.
            for (byte pid = 0; pid < 0xE0; pid += 0x20)
            {
                var supportedIdService = new ReadObdSupportedIdsService(mode, pid, subFunction);

                returnValue = await elmInterface.ExecuteVcommServiceAsync<List<ushort>>(supportedIdService);
                if (returnValue != ResponseCodes.SUCCESS)
                {
                    break;
                }

                supportedIds.AddRange(supportedIdService.ConvertedResponse);

                if (!supportedIdService.IsNextDiscoveryPidSupported)
                {
                    break;
                }
            }

            supportedIds.Sort();
            return (returnValue, supportedIds);
        }

        /// <summary>
        /// Reads PIDs 4F and 50 when the flags set by ParseSupportedPidNumbers allow it, and parses
        /// each successful reply into J1979Parameters. Failures are silent: that parameter stays
        /// unparsed and no code is returned.
        /// </summary>
        public async Task ReadObdConfigurationParameters()
        {
            if (J1979Parameters.ObdPid4FSupported)
            {
                var obdConfigService4F = new ObdReadParameterService(OBDCommands.OBD2_MODE_01, OBDCommands.OBD2_PID_4F);

                var returnValue = await elmInterface.ExecuteVcommServiceAsync<VcommResponse>(obdConfigService4F);
                if (ResponseCodes.SUCCESS.Equals(returnValue))
                {
                    J1979Parameters.ParseObdConfigurationParameter(obdConfigService4F.ConvertedResponse);
                }
            }

            if (J1979Parameters.ObdPid50Supported)
            {
                var obdConfigService50 = new ObdReadParameterService(OBDCommands.OBD2_MODE_01, OBDCommands.OBD2_PID_50);

                var returnValue = await elmInterface.ExecuteVcommServiceAsync<VcommResponse>(obdConfigService50);
                if (ResponseCodes.SUCCESS.Equals(returnValue))
                {
                    J1979Parameters.ParseObdConfigurationParameter(obdConfigService50.ConvertedResponse);
                }
            }
        }

        public async Task<ResponseStatus> SetParameterUnitsAsync(string units)
        {
            int returnValue = ResponseCodes.SUCCESS;
            // Only the exact string English selects imperial units. Any other value, including
            // english in lower case, selects metric. The flag is static, so freeze frame, MIL and
            // parameter formatting in this class all follow it.
            J1979Parameters.IsMetricUnits = units.Equals("English") ? false : true;           
            return await Task.Run(() => { return new ResponseStatus(returnValue); });
        }

        /// <summary>
        /// Does nothing unless ECU communication is established. Otherwise it stops polling first,
        /// and because StopSensorPollingAsync waits for the task to finish, the poll loop is gone
        /// before state is reset. It then restores the default settings and the static OBD
        /// parameters. activePIDsDict is left as it is.
        /// </summary>
        public async Task<ResponseStatus> DisconnectFromVehicleAsync()
        {
            int returnValue = ResponseCodes.SUCCESS;
            if (isEcuCommEstablished == true)
            {
                await StopSensorPollingAsync();
                obdSystemDiagInfo = new ObdSystemDiagnosticInfo();
                _vehicleSettings = GetDefaultVehicleSettingsResponse();
                ConnectedSystem = String.Empty;
                J1979Parameters.ResetObdParameters();
                isEcuCommEstablished = false;
            }

            return new ResponseStatus(returnValue);
        }

        /// <summary>
        /// Reads the monitor status first to get the stored DTC count, and reads codes only when
        /// that count is above zero. The per-system result and status text carry the outcome, while
        /// the returned status is SUCCESS in every case. Failures also surface through
        /// CheckReturnValueForError as a message box or connection-lost handling.
        /// </summary>
        public async Task<(ResponseStatus, List<JsonSystemTroubleCodes>)> ReadTroubleCodeInformationAsync(ScanningOptions scanningOptions)
        {
            JsonSystemTroubleCodes jsonGenericPowertrainTroubleCodes =
              new JsonSystemTroubleCodes("Generic Powertrain") { result = false, status = "Reading emissions related DTCs failed" };
            List<JsonSystemTroubleCodes> jsonSystemTroubleCodes =
              new List<JsonSystemTroubleCodes>() { jsonGenericPowertrainTroubleCodes };

            var readMonitorStatus = await ReadObdMonitorStatusAsync(OBDCommands.OBD2_MODE_01);
            int scanResult = readMonitorStatus.Item1;

            if (scanResult == ResponseCodes.SUCCESS)
            {
                // DtcCount comes from the mode 01 monitor status. When it is zero, no DTC or
                // freeze frame request is sent and the result counts as success.
                if (readMonitorStatus.Item2.DtcCount > 0)
                {
                    var troubleCodes = await ReadEmissionsRelatedDtcsAsync();
                    jsonGenericPowertrainTroubleCodes.result = ResponseCodes.SUCCESS == troubleCodes.Item1 ? true : false;

                    if (ResponseCodes.SUCCESS == troubleCodes.Item1)
                    {
                        jsonGenericPowertrainTroubleCodes.troubleCodes = JsonTroubleCodeRecord.GetTroubleCodeRecordsFromTroubleCodeList(troubleCodes.Item2);
                        jsonGenericPowertrainTroubleCodes.status = "Reading emissions DTCs successful";
                        // scanResult now holds the freeze frame result, so a freeze frame failure
                        // is what reaches CheckReturnValueForError below.
                        scanResult = await UpdateFreezeFrameAsync();

                        if (scanResult == ResponseCodes.SUCCESS)
                        {
                            if (obdSystemDiagInfo.FreezeFrameData.parameterList.Count > 0)
                            {
                                foreach (var troubleCode in jsonGenericPowertrainTroubleCodes.troubleCodes)
                                {
                                    // The freeze frame goes only onto records whose code matches
                                    // the DTC that stored it. The same record object is added to
                                    // each match.
                                    if (troubleCode.troubleCode.code.Equals(obdSystemDiagInfo.FreezeFrameDtc))
                                    {
                                        troubleCode.freezeFrames.Add(obdSystemDiagInfo.FreezeFrameData);
                                    }
                                }
                            }
                        }
                        else
                        {
                            jsonGenericPowertrainTroubleCodes.result = false;
                            jsonGenericPowertrainTroubleCodes.status = string.Format("Reading Freeze Frame for DTC {0} failed. ResponseCode: {1:x} ({2})",
                              obdSystemDiagInfo.FreezeFrameDtc, scanResult, ResponseCodes.GetStatusMessage(scanResult));
                        }
                    }
                    else
                    {
                        jsonGenericPowertrainTroubleCodes.status = string.Format("Reading emissions related DTCs failed. ResponseCode: {0:x} ({1})",
                          troubleCodes.Item1, ResponseCodes.GetStatusMessage(troubleCodes.Item1));
                    }
                }
                else
                {
                    jsonGenericPowertrainTroubleCodes.status = "No emissions related Diagnostic Trouble Codes present";
                    jsonGenericPowertrainTroubleCodes.result = true;
                }
            }
            else
            {
                jsonGenericPowertrainTroubleCodes.status = string.Format("Reading DTCs failed. ResponseCode: {0:x} ({1})",
                  scanResult, ResponseCodes.GetStatusMessage(scanResult));
            }

            ResponseStatus responseStatus = new ResponseStatus(scanResult);
            // Raises the message box or connection-lost handling for the last failing step, after
            // which the returned code is overwritten with SUCCESS.
            CheckReturnValueForError("Scan Error", responseStatus);

            responseStatus = new ResponseStatus(ResponseCodes.SUCCESS);
            return (responseStatus, jsonSystemTroubleCodes);
        }

        /// <summary>
        /// Reads stored (03), pending (07) and permanent (0A, CAN only) codes and merges them by
        /// DTC number. Mode 03 codes are added as they are, and later modes either append their
        /// status to an existing entry or add the code. The returned code is the last mode's result
        /// unless at least one code was found. Example on CAN: 03 returns two codes and 0A fails,
        /// so the list holds two entries and the code is SUCCESS. If 03 and 07 return nothing and
        /// 0A fails, the 0A failure code comes back.
        /// </summary>
        protected async Task<(int, List<JsonTroubleCode>)> ReadEmissionsRelatedDtcsAsync()
        {
            int scanResult = ResponseCodes.ERR_FAILED;
            List<JsonTroubleCode> troubleCodes = new List<JsonTroubleCode>();
            byte[] scanModes = new byte[] { OBDCommands.OBD2_MODE_03, OBDCommands.OBD2_MODE_07, OBDCommands.OBD2_MODE_0A };

            foreach (byte mode in scanModes)
            {
                // On non-CAN buses mode 0A is skipped and leaves scanResult untouched.
                if ((mode == OBDCommands.OBD2_MODE_0A) && !elmInterface.BusProtocol.IsCAN)
                {
                    continue;
                }

                var emissionsResult = await ReadObdTroubleCodeInformationAsync(mode);
                scanResult = emissionsResult.Item1;

                if (scanResult == ResponseCodes.SUCCESS)
                {
                    if (mode == OBDCommands.OBD2_MODE_03)
                    {
                        troubleCodes.AddRange(emissionsResult.Item2);
                    }
                    else
                    {
                        string status = (OBDCommands.OBD2_MODE_07 == mode) ? "Pending" : "Permanent";
                        AppendStatus(troubleCodes, emissionsResult.Item2, status);
                    }
                }
            }

            if (troubleCodes.Count > 0)
            {
                scanResult = ResponseCodes.SUCCESS;
            }

            return (scanResult, troubleCodes);
        }

        /// <summary>
        /// Merges by dtcNumber. A code already in the list gets " &amp; " plus the new status
        /// appended to its status; a new code is added with its own status. Example: code X is
        /// present as Active and arrives again from the pending read, so it ends up as Active &amp;
        /// Pending. If updatedTroubleCodes itself holds X twice, the first copy is added and the
        /// second appends to it.
        /// </summary>
        protected void AppendStatus(List<JsonTroubleCode> troubleCodes, List<JsonTroubleCode> updatedTroubleCodes, string status)
        {
            foreach (JsonTroubleCode code in updatedTroubleCodes)
            {
                if (troubleCodes.Exists(x => x.dtcNumber == code.dtcNumber))
                {
                    JsonTroubleCode item = troubleCodes.Find(x => x.dtcNumber == code.dtcNumber);
                    if (item != null)
                    {
                        item.status = item.status + " & " + status;
                    }
                }
                else
                {
                    troubleCodes.Add(code);
                }
            }
        }

        /// <summary>
        /// Accepts modes 03, 07 and 0A, with 0A only on CAN; anything else returns
        /// SERVICE_UNSUPPORTED without a request. Each returned code becomes a record whose status
        /// follows the mode: 03 Active, 07 Pending, 0A Permanent. Its description comes from the
        /// J2012 table, with the generic text kept when the lookup fails.
        /// </summary>
        protected async Task<(int, List<JsonTroubleCode>)> ReadObdTroubleCodeInformationAsync(byte mode)
        {
            List<JsonTroubleCode> jsonTroubleCodes = new List<JsonTroubleCode>();
            int returnValue;

            if (((mode != OBDCommands.OBD2_MODE_03) && (mode != OBDCommands.OBD2_MODE_07) && (mode != OBDCommands.OBD2_MODE_0A)) ||
                ((mode == OBDCommands.OBD2_MODE_0A) && !elmInterface.BusProtocol.IsCAN))
            {
                returnValue = ResponseCodes.SERVICE_UNSUPPORTED;
            }
            else
            {
                var readDtcsService = new ReadEmissionRelatedDiagnosticDtcsService(mode, elmInterface.BusProtocol.IsCAN, logger);
                returnValue = await elmInterface.ExecuteVcommServiceAsync<List<string>>(readDtcsService);

                if (returnValue == ResponseCodes.SUCCESS)
                {
                    foreach (string code in readDtcsService.ConvertedResponse)
                    {
                        string status = mode == OBDCommands.OBD2_MODE_03 ? "Active" : "Pending";
                        status = mode == OBDCommands.OBD2_MODE_0A ? "Permanent" : status;

                        string description = "Manufacturer Specific or Unknown DTC";

                        // Any exception from the lookup is caught and logged, and the default
                        // description is kept.
                        try
                        {
                            description = J2012Conversions.J2012DtcDescriptions[code];
                        }
                        catch
                        {
                            logger?.Log("Description for DTC " + code + " not found in list of standard DTCs", LogType.VCI);
                        }

                        jsonTroubleCodes.Add(new JsonTroubleCode()
                        {
                            code = code,
                            dtcNumber = code,
                            status = status,
                            symptomByte = string.Empty,
                            description = description
                        });
                    }
                }
            }

            return (returnValue, jsonTroubleCodes);
        }

        /// <summary>
        /// Refreshes the cached freeze frame. It first asks which DTC stored frame 0, and if that
        /// matches the cached DTC and the cache holds parameters, nothing is re-read. Otherwise it
        /// rebuilds the frame by discovering mode 02 PIDs and reading each one. A no-response DTC
        /// read leaves the text at NO DATA, so the cache is cleared as for an empty frame. Other
        /// DTC-read failures are returned directly. After that, every code except
        /// LOST_COMMUNICATIONS_WITH_DEVICE is reported as SUCCESS, including a failed PID
        /// discovery.
        /// </summary>
        protected async Task<int> UpdateFreezeFrameAsync()
        {
            int returnValue = ResponseCodes.ERR_FAILED;
            var freezeFrameDtc = await GetFreezeFrameDtcAsync(0);

            if ((freezeFrameDtc.Item1 != ResponseCodes.SUCCESS) && (freezeFrameDtc.Item1 != ResponseCodes.NO_RESP_FROM_VEHICLE))
            {
                return freezeFrameDtc.Item1;
            }
            else if ("NO DATA" != freezeFrameDtc.Item2)
            {
                // Rebuild when the cache is empty or belongs to a different DTC.
                if ((obdSystemDiagInfo.FreezeFrameData.parameterList.Count == 0) || (!freezeFrameDtc.Item2.Equals(obdSystemDiagInfo.FreezeFrameDtc)))
                {
                    obdSystemDiagInfo.FreezeFrameData = new JsonFreezeFrameRecord();
                    obdSystemDiagInfo.FreezeFrameDtc = freezeFrameDtc.Item2;

                    obdSystemDiagInfo.FreezeFrameData.title = "Freeze Frame for DTC " + obdSystemDiagInfo.FreezeFrameDtc;
                    obdSystemDiagInfo.FreezeFrameData.number = 0;
                    var freezeFramePids = await GetSupportedIdsAsync(OBDCommands.OBD2_MODE_02, 0x00);
                    
                    if (freezeFramePids.Item1 == ResponseCodes.SUCCESS)
                    {
                        List<ushort> SupportedFreezeFramePids = freezeFramePids.Item2;

                        // Waits one second after discovery before the per-PID reads, and 50 ms
                        // between PIDs below.
                        await Task.Delay(1000);

                        foreach (var pid in SupportedFreezeFramePids)
                        {
                            var freezeFrameSensorService = new ReadCurrentPowertrainDataService(OBDCommands.OBD2_MODE_02, (byte)pid, 0x00, logger);
                            returnValue = await elmInterface.ExecuteVcommServiceAsync<List<JsonSensorUpdate>>(freezeFrameSensorService);
                            // Only a lost adapter stops the loop. Other per-PID failures do not
                            // end it.
                            if (ResponseCodes.LOST_COMMUNICATIONS_WITH_DEVICE == returnValue)
                            {
                                break;
                            }

                            for (int i = 0; i < freezeFrameSensorService.ConvertedResponse.Count; i++)
                            {
                                // Each entry is looked up by its parameter id and given the unit
                                // chosen by IsMetricUnits. The unit is dropped when it is empty or
                                // the text is Not Supported. Example: text 25 with unit U gives
                                // "25 U", while text Not Supported gives "Not Supported " with a
                                // trailing space.
                                ParameterInfo parameter = J1979Parameters.ParameterDefinitions[freezeFrameSensorService.ConvertedResponse[i].paramId];
                                string unit = J1979Parameters.IsMetricUnits ? (parameter.SIUnits) : (parameter.ImperialUnits);
                                unit = (unit.Equals(String.Empty) || (freezeFrameSensorService.ConvertedResponse[i].text.Equals("Not Supported"))) ? string.Empty : unit;
                                string value = freezeFrameSensorService.ConvertedResponse[i].text + " " + unit;

                                obdSystemDiagInfo.FreezeFrameData.parameterList.Add(new JsonFreezeFrameParam()
                                {
                                    name = parameter.DisplayText,
                                    value = value
                                });
                            }

                            await Task.Delay(50);
                        }

                        logger?.Log(string.Format("VehicleConnection. Retrievied Freeze Frame ({0})", obdSystemDiagInfo.FreezeFrameData.parameterList.Count), LogType.VCI);
                    }
                }
                else
                {
                    return ResponseCodes.SUCCESS;
                }
            }
            else
            {
                returnValue = ResponseCodes.SUCCESS;
                obdSystemDiagInfo.FreezeFrameData = new JsonFreezeFrameRecord();
                obdSystemDiagInfo.FreezeFrameDtc = string.Empty;
                logger?.Log(string.Format("VehicleConnection. No Freeze Frame DataBytes Stored"), LogType.VCI);
            }

            if (ResponseCodes.LOST_COMMUNICATIONS_WITH_DEVICE != returnValue)
            {
                returnValue = ResponseCodes.SUCCESS;
            }

            return returnValue;
        }

        /// <summary>
        /// Reads PID 02 of mode 02 for the given frame. On success the first converted entry's text
        /// is the DTC; otherwise the text stays NO DATA next to the failure code.
        /// </summary>
        protected async Task<(int, string)> GetFreezeFrameDtcAsync(byte frameNumber)
        {
            string ffDtc = "NO DATA";

            var readFreezeFrameDtcService = new ReadCurrentPowertrainDataService(OBDCommands.OBD2_MODE_02, OBDCommands.OBD2_PID_02, frameNumber, logger);
            int scanResult = await elmInterface.ExecuteVcommServiceAsync<List<JsonSensorUpdate>>(readFreezeFrameDtcService);

            if (scanResult == ResponseCodes.SUCCESS)
            {
                ffDtc = readFreezeFrameDtcService.ConvertedResponse[0].text;
            }

            return (scanResult, ffDtc);
        }

        /// <summary>
        /// Reads the MIL state from the monitor status, then three fixed parameters whose set
        /// depends on it: one set when the MIL is on and another when it is off. If the status read
        /// fails, the state is Unknown, no parameters are read and the failure code is returned.
        /// </summary>
        public async Task<(ResponseStatus, JsonMilInformation)> RetrieveMilInformationAsync()
        {
            JsonMilInformation jsonMilInformation = new JsonMilInformation();
            List<ushort> milInfoParams = new List<ushort>();
            var emissionsInfoTuple = await ReadObdMonitorStatusAsync(OBDCommands.OBD2_MODE_01);

            if (emissionsInfoTuple.Item1 == ResponseCodes.SUCCESS)
            {
                jsonMilInformation.milStatus = emissionsInfoTuple.Item2.Malfunction ? "On" : "Off";

                if (emissionsInfoTuple.Item2.Malfunction)
                {
                    milInfoParams = new List<ushort>() { 0x001F, 0x004D, 0x0030 };
                }
                else
                {
                    milInfoParams = new List<ushort>() { 0x004E, 0x0021, 0x0031 };
                }
            }
            else
            {
                jsonMilInformation.milStatus = "Unknown";
            }

            foreach (var paramId in milInfoParams)
            {
                // A parameter that cannot be read comes back as Not Supported or NO DATA instead
                // of failing, so each requested parameter still adds an entry.
                var milParameter = await ReadParameterInfoByDataIdentifierAsync(paramId);
                jsonMilInformation.milInformation.Add(milParameter);
            }

            return (new ResponseStatus(emissionsInfoTuple.Item1), jsonMilInformation);
        }

        /// <summary>
        /// Needs the id in ParameterDefinitions and the supported PID list from
        /// ConnectToVehicleAsync. The value is Not Supported with no unit when the PID is not
        /// advertised. It is NO DATA with a unit when the PID is advertised but no reply entry
        /// matches; otherwise it is the reply text. The service code is not checked: only the
        /// converted entries are scanned, and the last matching one wins.
        /// </summary>
        public async Task<JsonNVUInformation> ReadParameterInfoByDataIdentifierAsync(ushort parameterId)
        {
            ParameterInfo parameter = J1979Parameters.ParameterDefinitions[parameterId];
            JsonNVUInformation jsonParameter = new JsonNVUInformation() { name = parameter.DisplayText, unit = string.Empty, value = "Not Supported" };

            if (obdSystemDiagInfo.SupportedPidNumbers.Exists(x => x == parameter.PidNumber))
            {
                jsonParameter.value = "NO DATA";
                jsonParameter.unit = J1979Parameters.IsMetricUnits ? (parameter.SIUnits) : (parameter.ImperialUnits);
                var readParameterService = new ReadCurrentPowertrainDataService(OBDCommands.OBD2_MODE_01, (byte)parameter.PidNumber, logger: logger);
                await elmInterface.ExecuteVcommServiceAsync<List<JsonSensorUpdate>>(readParameterService);

                foreach (var jsonSensorInfo in readParameterService.ConvertedResponse)
                {
                    if (jsonSensorInfo.paramId == parameterId)
                    {
                        jsonParameter.value = jsonSensorInfo.text;
                    }
                }
            }

            return jsonParameter;
        }

        public async Task<ResponseStatus> ClearTroubleCodesAsync(string systems)
        {
            // The systems argument is not used, and a single mode 04 request is sent. The message
            // is the generic failure text unless the call succeeded or the adapter reported
            // invalid data; in that second case the service's own result message is used. The
            // cached diagnostic data is cleared whatever the result.
            var clearCodesService = new ObdService(OBDCommands.OBD2_MODE_04);
            int scanResult = await elmInterface.ExecuteVcommServiceAsync<string>(clearCodesService);

            string message = string.Format("Clearing emissions related diagnostic information unsuccessful. ({0})", ResponseCodes.GetStatusMessage(scanResult));
            if (scanResult == ResponseCodes.SUCCESS)
            {
                message = "Emissions related diagnostic information cleared successful";
            }
            else if (ResponseCodes.TRANSMIT_ERR_INVALID_DATA_RECEIVED == scanResult)
            {
                message = clearCodesService.ResultMessage;
            }

            ResponseStatus responseStatus = new ResponseStatus(scanResult) { Message = message };
            CheckReturnValueForError("Clear Codes", responseStatus);
            obdSystemDiagInfo.ClearDiagnosticData();
            return responseStatus;
        }

        /// <summary>
        /// Reads the monitor status using the given byte as the PID. The result is cached as
        /// MonitorsStatusSinceCodesCleared only when that byte equals OBD2_MODE_01. On failure an
        /// empty JsonEmissionMonitors is returned with the failure code.
        /// </summary>
        public async Task<(ResponseStatus, JsonEmissionMonitors)> RetrieveEmissionMonitorInformationAsync(byte mode)
        {
            JsonEmissionMonitors jsonMonitorData;
            var statusTuple = await ReadObdMonitorStatusAsync(mode);

            if (statusTuple.Item1 == ResponseCodes.SUCCESS)
            {
                if (mode == OBDCommands.OBD2_MODE_01)
                {
                    obdSystemDiagInfo.MonitorsStatusSinceCodesCleared = statusTuple.Item2;
                }

                jsonMonitorData = new JsonEmissionMonitors(statusTuple.Item2);
            }
            else
            {
                jsonMonitorData = new JsonEmissionMonitors();
            }

            return (new ResponseStatus(statusTuple.Item1), jsonMonitorData);
        }

        // PID 01 (MODE 01) is the only PID that supports the ignition key on that applies since last cleeared
        public async Task<(ResponseStatus, JsonEmissionMonitors)> RetrieveEmissionMonitorInformationAsync()
        {
            return await RetrieveEmissionMonitorInformationAsync(OBDCommands.OBD2_MODE_01);
        }

        /// <summary>
        /// Requests with OBD2_MODE_41 only when ConnectToVehicleAsync recorded PID 41 support.
        /// Otherwise it returns SERVICE_UNSUPPORTED without any request.
        /// </summary>
        public async Task<(ResponseStatus, JsonEmissionMonitors)> RetrieveEmissionMonitorInformationThisCycleAsync()
        {
            if (IsEmissionMonitorInformationThisCycleSupported())
            {
                return await RetrieveEmissionMonitorInformationAsync(OBDCommands.OBD2_MODE_41);
            }

            return await Task.Run(() => { return (new ResponseStatus(ResponseCodes.SERVICE_UNSUPPORTED), 
              new JsonEmissionMonitors()); });
        }

        public bool IsEmissionMonitorInformationThisCycleSupported()
        {
            return J1979Parameters.ObdPid41Supported;
        }

        /// <summary>
        /// The request is always mode 01 with the given PID. The returned code is the call result,
        /// but data is taken only when the service's own Result is SUCCESS, so on failure the data
        /// is null and callers must check the code before using it.
        /// </summary>
        public async Task<(int, ObdMonitorsStatus)> ReadObdMonitorStatusAsync(byte pid)
        {
            ObdMonitorsStatus monitorData = null;

            var readMonitorSinceCodesClearService = new ReadEmissionMonitorStatusService(OBDCommands.OBD2_MODE_01, pid, logger);
            var scanResult = await elmInterface.ExecuteVcommServiceAsync<ObdMonitorsStatus>(readMonitorSinceCodesClearService);

            if (readMonitorSinceCodesClearService.Result == ResponseCodes.SUCCESS)
            {
                monitorData = readMonitorSinceCodesClearService.ConvertedResponse;
            }

            return (scanResult, monitorData);
        }

        /// <summary>
        /// Reads the since-cleared monitors, then each mode 06 test ID found by
        /// ConnectToVehicleAsync, collecting every result. A failed test read is skipped without
        /// changing the returned code, which reflects the monitor read alone.
        /// </summary>
        public async Task<(ResponseStatus, JsonMonitorSet)> RetrieveOnboardTestInformationAsync()
        {
            int returnValue = ResponseCodes.ERR_FAILED;
            JsonMonitorSet jsonMonitorSet = new JsonMonitorSet();

            var emissionsMonitors = await RetrieveEmissionMonitorInformationAsync().ConfigureAwait(false);
            returnValue = emissionsMonitors.Item1.Code;

            if (returnValue == ResponseCodes.SUCCESS)
            {
                jsonMonitorSet.Continuous = emissionsMonitors.Item2.Continuous;
                jsonMonitorSet.NonContinuous = emissionsMonitors.Item2.NonContinuous;

                foreach (var testId in obdSystemDiagInfo.SupportedMonitorTestIds)
                {
                    var readOnboardTestService = new ReadOnboardTestInformationService((byte)testId, elmInterface.BusProtocol.IsCAN, logger);

                    var testResult = await elmInterface.ExecuteVcommServiceAsync<List<OnboardTestResult>>(readOnboardTestService);
                    if (testResult == ResponseCodes.SUCCESS)
                    {
                        foreach (var result in readOnboardTestService.ConvertedResponse)
                        {
                            jsonMonitorSet.OnboardTestResults.Add(result);
                        }
                    }
                }
            }

            var responseStatus = new ResponseStatus(returnValue);
            CheckReturnValueForError("Retrieve Onboard Test Info Error", responseStatus);

            return await Task.Run(() => { return (responseStatus, jsonMonitorSet); });
        }

        /// <summary>
        /// This and the next three reads are not offered on this connection. Each returns
        /// SERVICE_UNSUPPORTED with empty data.
        /// </summary>
        public Task<(ResponseStatus, List<JsonNVInformation>)> RetrieveInPerformanceTrackingAsync()
        {
            List<JsonNVInformation> jsonNVInformation = new List<JsonNVInformation>();
            return Task.FromResult((new ResponseStatus(ResponseCodes.SERVICE_UNSUPPORTED), jsonNVInformation));
        }

        public Task<(ResponseStatus, JsonModuleInformation)> RetrieveModuleInformationAsync()
        {
            JsonModuleInformation jsonModuleInformation = new JsonModuleInformation();
            return Task.FromResult((new ResponseStatus(ResponseCodes.SERVICE_UNSUPPORTED), jsonModuleInformation));
        }

        public Task<(ResponseStatus, List<JsonNVInformation>)> RetrieveFuelSystemStatusAsync()
        {
            List<JsonNVInformation> jsonNVInformation = new List<JsonNVInformation>();
            return Task.FromResult((new ResponseStatus(ResponseCodes.SERVICE_UNSUPPORTED), jsonNVInformation));
        }

        public Task<(ResponseStatus, List<JsonO2TestResults>)> RetrieveO2TestResultsAsync()
        {
            List<JsonO2TestResults> jsonNVInformation = new List<JsonO2TestResults>();
            return Task.FromResult((new ResponseStatus(ResponseCodes.SERVICE_UNSUPPORTED), jsonNVInformation));
        }

        public async Task<(ResponseStatus, string)> GetBatteryVoltageAsync()
        {
            var result = await elmInterface.GetBatteryVoltageAsync();
            return (new ResponseStatus(result.Item1), result.Item2);
        }

        /// <summary>
        /// Creates the timer only when none exists, so repeated calls add no second timer. It fires
        /// once after five seconds, and the handler rearms it after each read, so the next read
        /// comes five seconds after the previous one finished.
        /// </summary>
        public void StartBatteryVoltageMonitoring()
        {
            if (readBatteryVoltageTimer == null)
            {
                readBatteryVoltageTimer = new System.Timers.Timer(5 * 1000);
                readBatteryVoltageTimer.Elapsed += OnReadBatteryVoltageTimerEvent;
                readBatteryVoltageTimer.AutoReset = false;
                readBatteryVoltageTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Runs on a timer thread as async void. While paused it only rearms. A lost adapter goes
        /// to ConnectionLostCallback and the timer is not rearmed. Any other result publishes the
        /// reading, or NO DATA on failure, and rearms. After StopBatteryVoltageMonitoring the field
        /// is null, so an in-flight handler does not restart it.
        /// </summary>
        private async void OnReadBatteryVoltageTimerEvent(object sender, ElapsedEventArgs e)
        {
            string batteryVoltage = "NO DATA";
            if (pauseBatteryVoltageMonitoring == false)
            {
                var batteryVoltageResult = await GetBatteryVoltageAsync();
                if (batteryVoltageResult.Item1.Code == ResponseCodes.SUCCESS)
                {
                    batteryVoltage = batteryVoltageResult.Item2;
                }

                if (batteryVoltageResult.Item1.Code == ResponseCodes.LOST_COMMUNICATIONS_WITH_DEVICE)
                {
                    ConnectionLostCallback(this, batteryVoltageResult.Item1);
                }
                else
                {
                    OnBatteryVoltageUpdate?.Invoke(batteryVoltage);
                    // Stop followed by Start begins a new one-shot interval.
                    readBatteryVoltageTimer?.Stop();
                    readBatteryVoltageTimer?.Start();
                }
            }
            else
            {
                readBatteryVoltageTimer?.Stop();
                readBatteryVoltageTimer?.Start();
            }
        }

        public void StopBatteryVoltageMonitoring()
        {
            readBatteryVoltageTimer?.Stop();
            // Clearing the field also lets StartBatteryVoltageMonitoring create a new timer later.
            readBatteryVoltageTimer = null;
        }

        /// <summary>
        /// Forwards a voltage response received from outside the timer path through the same event.
        /// </summary>
        public void ReadBatteryVoltageRespEvent(object sender, RetrieveBatteryVoltageResponse batteryVoltageResp)
        {
            logger?.Log("VehicleData. Battery Voltage Response Received. Value " + batteryVoltageResp.value, LogType.VCI);
            OnBatteryVoltageUpdate?.Invoke(batteryVoltageResp.value);
        }

        /// <summary>
        /// The error text goes out through the voltage event in place of a reading, and monitoring
        /// stops.
        /// </summary>
        public void ReadBatteryVoltageErrorRespEvent(object sender, ResponseStatus errorStatus)
        {
            logger?.Log("VehicleData. Error reading battery voltage. Message " + errorStatus.Message, LogType.Error);
            OnBatteryVoltageUpdate?.Invoke(errorStatus.Message);
            StopBatteryVoltageMonitoring();
        }

        /// <summary>
        /// Activates each parameter in turn and reports SUCCESS even when some are unknown, since
        /// the per-parameter results are discarded.
        /// </summary>
        public async Task<ResponseStatus> ActivateSensorsAsync(List<ushort> paramIds)
        {
            foreach (var didNumber in paramIds)
            {
                await ActivateSensorAsync(didNumber);
            }

            return new ResponseStatus(ResponseCodes.SUCCESS);
        }

        /// <summary>
        /// A known parameter is added under its PID and polling starts if it is not running; an
        /// unknown one is logged and gives SERVICE_UNSUPPORTED. Adding the same parameter twice
        /// leaves one entry. Example: parameters a and b share PID p, giving p → [a, b], and one
        /// request per pass serves both.
        /// </summary>
        public Task<ResponseStatus> ActivateSensorAsync(ushort didNumber)
        {
            ResponseStatus status = new ResponseStatus(ResponseCodes.SERVICE_UNSUPPORTED);

            ParameterInfo paraminfo = null;
            if (J1979Parameters.ParameterDefinitions.TryGetValue(didNumber, out paraminfo))
            {
                status = new ResponseStatus(ResponseCodes.SUCCESS);

                logger?.Log("Added Sensor " + didNumber.ToString() + " To polling list.", LogType.VCI);
                var paramId = paraminfo.PidNumber;
                // The update delegate changes the existing list in place. ConcurrentDictionary may
                // run it more than once under contention, and the Contains check keeps that from
                // adding duplicates.
                activePIDsDict.AddOrUpdate(paramId, new List<ushort> { didNumber },
                  (pidNumber, didList) =>
                  {
                      if (!didList.Contains(didNumber))
                          didList.Add(didNumber);
                      return didList;
                  });
                StartSensorPolling();
            }
            else
            {
                logger?.Log("Requested DID number " + didNumber.ToString() + " Not supported.", LogType.VCI);
            }

            return Task.FromResult(status);
        }

        public async Task<ResponseStatus> DeactivateSensorsAsync(List<ushort> paramIds)
        {
            foreach (var didNumber in paramIds)
            {
                await DeactivateSensorAsync(didNumber);
            }

            return new ResponseStatus(ResponseCodes.SUCCESS);
        }

        /// <summary>
        /// Removes the parameter from its PID's list and drops the PID once no parameters remain;
        /// the poll loop then exits on its own when the dictionary is empty. A PID not being polled
        /// is ignored, and SUCCESS is returned either way.
        /// </summary>
        public Task<ResponseStatus> DeactivateSensorAsync(ushort paramId)
        {
            var paramInfo = J1979Parameters.ParameterDefinitions[paramId];
            var pidNumber = paramInfo.PidNumber;

            if (activePIDsDict.ContainsKey(pidNumber))
            {
                logger?.Log("Removed Sensor " + paramId.ToString() + " from list for PID." + pidNumber.ToString(), LogType.VCI);
                activePIDsDict[pidNumber].RemoveAll(number => number == paramId);
                if (activePIDsDict[pidNumber].Count == 0)
                {
                    logger?.Log("Removed PID " + paramId.ToString() + " from polling list.", LogType.VCI);
                    List<ushort> didlist = new List<ushort>();
                    activePIDsDict.TryRemove(pidNumber, out didlist);
                }
            }

            return Task.FromResult(new ResponseStatus(ResponseCodes.SUCCESS));
        }

        public async Task<ResponseStatus> StopAllSensorsAsync()
        {
            // Stopping the task before clearing means the next activation starts from an empty
            // dictionary.
            await StopSensorPollingAsync();
            activePIDsDict.Clear();

            return new ResponseStatus(ResponseCodes.SUCCESS);
        }

        /// <summary>
        /// Cancels, then blocks the calling thread until the poll task ends. The loop checks the
        /// token only between requests and its delays take no token, so this can take up to one
        /// in-flight request plus a delay. The returned task is already completed because all the
        /// work happens synchronously.
        /// </summary>
        public Task StopSensorPollingAsync()
        {
            if (_sensorCancelTokenSource != null)
            {
                _sensorCancelTokenSource.Cancel();
            }

            if (_sensorTask != null)
            {
                _sensorTask.Wait();
                _sensorTask = null;
            }

            logger?.Log("Cancelled Sensor Polling.", LogType.VCI);
            return Task.CompletedTask;
        }

        public async Task<ResponseStatus> PauseSensorsAsync()
        {
            // activePIDsDict is kept, so ResumeSensorsAsync restarts polling with the same
            // sensors.
            await StopSensorPollingAsync();

            return new ResponseStatus(ResponseCodes.SUCCESS);
        }

        public Task<ResponseStatus> ResumeSensorsAsync()
        {
            StartSensorPolling();

            return Task.Run(() => { return new ResponseStatus(ResponseCodes.SUCCESS); });
        }

        /// <summary>
        /// Starts a new task when none exists or the previous one has completed, and leaves a
        /// running task alone. The loop ends by itself once no PIDs remain, so a later activation
        /// starts a fresh one.
        /// </summary>
        protected void StartSensorPolling()
        {
            if (_sensorTask == null || (_sensorTask.IsCompleted && _sensorTask.Status != TaskStatus.Running))
            {
                _sensorCancelTokenSource = new CancellationTokenSource();
                _sensorTask = Task.Run(() => PollSensorTask(_sensorCancelTokenSource.Token));
                logger?.Log("Sensor Polling Started", LogType.VCI);
            }
        }

        /// <summary>
        /// Each pass reads every active PID once in mode 01, with 10 ms between requests and 20 ms
        /// between passes, and collects the values in a buffer. The buffer is published through
        /// OnJsonSensorUpdate once it holds five values, or at least as many values as there are
        /// active PIDs. Handlers receive that same list instance, which is cleared right after the
        /// event returns.
        /// </summary>
        protected async Task PollSensorTask(object cancelationToken)
        {
            try
            {
                CancellationToken token = (CancellationToken)cancelationToken;
                List<JsonSensorUpdate> jsonParameterValues = new List<JsonSensorUpdate>();
                
                while (!token.IsCancellationRequested && (activePIDsDict.Count > 0))
                {
                    // Keys returns a snapshot, so sensors added or removed during a pass take
                    // effect on the next pass.
                    foreach (ushort pid in activePIDsDict.Keys)
                    {
                        if (token.IsCancellationRequested)
                        {
                            break;
                        }
                        var readSensorService = new ReadCurrentPowertrainDataService(OBDCommands.OBD2_MODE_01, (byte)pid, logger: logger);
                        
                        int scanResult = await elmInterface.ExecuteVcommServiceAsync<List<JsonSensorUpdate>>(readSensorService, 1, false);
                            
                        if (scanResult != ResponseCodes.LOST_COMMUNICATIONS_WITH_DEVICE)
                        {
                            // A reply with a single entry is taken as it is. A reply with several
                            // entries is filtered to the parameters currently active for that PID;
                            // for example, of two values from one PID with only one active, one is
                            // kept.
                            if (readSensorService.ConvertedResponse.Count == 1)
                            {
                                jsonParameterValues.Add(readSensorService.ConvertedResponse[0]);
                            }
                            else
                            {
                                foreach (var jsonSensorInfo in readSensorService.ConvertedResponse)
                                {
                                    if (activePIDsDict.TryGetValue(pid, out List<ushort> didList) && didList.Contains(jsonSensorInfo.paramId))
                                    {
                                        jsonParameterValues.Add(jsonSensorInfo);
                                    }
                                }
                            }

                            // Example: with three active PIDs each giving one value, the buffer is
                            // published after the third value; with eight PIDs, after every fifth
                            // value.
                            if (jsonParameterValues.Count >= 5 || jsonParameterValues.Count >= activePIDsDict.Count)
                            {
                                OnJsonSensorUpdate?.Invoke(this, jsonParameterValues);
                                jsonParameterValues.Clear();
                            }
                        }
                        else
                        {
                            // A lost adapter clears all active sensors, which also ends the outer
                            // loop.
                            activePIDsDict.Clear();
                            break;
                        }
                        await Task.Delay(10);
                    }
                    await Task.Delay(20);
                }
            }
            catch(OperationCanceledException)
            {
                logger?.Log("PollSensersTask Exception. Sensors Stopped", LogType.Error);
            }
            catch (Exception ex)
            {
                logger?.Log("PollSensersTask Exception: " + ex.Message, LogType.Error);
            }
        }

        /// <summary>
        /// The actuation and system test requests from here on are not supported on this connection
        /// and return SERVICE_UNSUPPORTED.
        /// </summary>
        public async Task<ResponseStatus> ActivateActuationAsync(ushort index, string value)
        {
            int returnValue = ResponseCodes.SERVICE_UNSUPPORTED;
            return await Task.Run(() => { return new ResponseStatus(returnValue); });
        }

        public async Task<ResponseStatus> UpdateActuationAsync(ushort index, string value)
        {
            int returnValue = ResponseCodes.SERVICE_UNSUPPORTED;
            return await Task.Run(() => { return new ResponseStatus(returnValue); });
        }

        public async Task<ResponseStatus> DeactivateActuationAsync(ushort index)
        {
            int returnValue = ResponseCodes.SERVICE_UNSUPPORTED;
            return await Task.Run(() => { return new ResponseStatus(returnValue); });
        }

        public async Task<ResponseStatus> StopAllActuationsAsync()
        {
            int returnValue = ResponseCodes.SERVICE_UNSUPPORTED;
            return await Task.Run(() => { return new ResponseStatus(returnValue); });
        }

        public async Task<ResponseStatus> SystemTestUserInputUpdateAsync(SystemTestUserInputCommand systemTestUserInputCommand)
        {
            int returnValue = ResponseCodes.SERVICE_UNSUPPORTED;
            return await Task.Run(() => { return new ResponseStatus(returnValue); });
        }

        public async Task<ResponseStatus> SystemTestComboBoxSelectionUpdateAsync(string selectedComboboxIndex)
        {
            int returnValue = ResponseCodes.SERVICE_UNSUPPORTED;
            return await Task.Run(() => { return new ResponseStatus(returnValue); });
        }

        public async Task<ResponseStatus> ActivateSystemTestAsync(string indexString)
        {
            int returnValue = ResponseCodes.SERVICE_UNSUPPORTED;
            return await Task.Run(() => { return new ResponseStatus(returnValue); });
        }

        public async Task<ResponseStatus> DeactivateSystemTestAsync()
        {
            int returnValue = ResponseCodes.SERVICE_UNSUPPORTED;
            return await Task.Run(() => { return new ResponseStatus(returnValue); });
        }

        public void IssResponse(string command, bool result)
        {
        }

        public void IssAuthenticationResponse(string command, bool result, string data)
        {
        }

        /// <summary>
        /// Does nothing on SUCCESS. A lost adapter goes to ConnectionLostCallback; every other
        /// failure shows a message box with the given title and the status message.
        /// </summary>
        protected void CheckReturnValueForError(string messageboxTitle, ResponseStatus responseStatus)
        {
            if (responseStatus.Code != ResponseCodes.SUCCESS)
            {
                if (ResponseCodes.LOST_COMMUNICATIONS_WITH_DEVICE == responseStatus.Code)
                {
                    ConnectionLostCallback(this, responseStatus);
                }
                else
                {
                    DisplayMessageBox(new MessageResponse() { message = responseStatus.Message, title = messageboxTitle });
                }
            }
        }

        /// <summary>
        /// Wraps the progress response in its JSON form before raising the event. Like the other
        /// raise helpers here, it does nothing when no handler is attached.
        /// </summary>
        protected void DtcProgressUpdate(DtcProgressUpdateResponse dtcProgress)
        {
            OnDtcUpdateReceived?.Invoke(new JsonDtcProgressUpdate(dtcProgress));
        }

        protected void DisplayMessageBox(MessageResponse messageResp)
        {
            OnDisplayMessageBox?.Invoke(messageResp);
        }

        protected void DisplayPleaseWaitMessage(AE_PleaseWaitResponse pleaseWaitResp)
        {
            OnDisplayPleaseWait?.Invoke(new JsonPleaseWait(pleaseWaitResp));
        }

        /// <summary>
        /// Scans protocolScanningOrder, setting each protocol and probing it with mode 01 PID 00;
        /// the first answered probe wins. A protocol that is set but gets no answer moves the scan
        /// on, while a failure to set a protocol ends it. Before the fast-init protocol, auto
        /// detect is enabled and the scan waits 5.5 seconds; after the loop auto detect is turned
        /// off. Battery reads are paused throughout. Any failure other than a lost adapter is
        /// reported as NO_RESP_FROM_VEHICLE.
        /// </summary>
        protected async Task<int> InitializeVehicleCommunications()
        {
            int returnValue = ResponseCodes.NO_RESP_FROM_VEHICLE;
            isEcuCommEstablished = false;
            pauseBatteryVoltageMonitoring = true;
            
            foreach (var protocol in protocolScanningOrder)
            {
                if (protocol == ELM327Defines.ISO14230_FAST_INIT)
                {
                    elmInterface.AutoDetectProtocol = true;
                    await Task.Delay(5500);
                }

                returnValue = await elmInterface.WriteConfigurationParameterAsync(ConfigurationParameters.SET_PROTOCOL, protocol);
                
                if (returnValue == ResponseCodes.SUCCESS)
                {
                    var diagService = new DiagService(new ObdCommand(OBDCommands.OBD2_MODE_01, OBDCommands.OBD2_PID_00));

                    returnValue = await elmInterface.ExecuteVcommServiceAsync<string>(diagService);
                    if (ResponseCodes.SUCCESS.Equals(returnValue))
                    {
                        break;
                    }
                    
                    // A protocol that was set but gave no answer is recorded as no response, and
                    // the loop tries the next one.
                    returnValue = ResponseCodes.NO_RESP_FROM_VEHICLE;
                }
                else
                {
                    // Any failure to set a protocol stops the scan, and only a lost adapter keeps
                    // its own code.
                    if (returnValue == ResponseCodes.LOST_COMMUNICATIONS_WITH_DEVICE)
                    {
                        break;
                    }
                    else if (returnValue != ResponseCodes.LOST_COMMUNICATIONS_WITH_DEVICE)
                    {
                        returnValue = ResponseCodes.NO_RESP_FROM_VEHICLE;
                        break;
                    }
                }
            }

            elmInterface.AutoDetectProtocol = false;

            if (returnValue == ResponseCodes.SUCCESS)
            {
                // isEcuCommEstablished additionally requires the client to report a non-null bus
                // protocol.
                isEcuCommEstablished = (elmInterface.BusProtocol != null);
                logger?.Log("InitializeVehicleCommunications successful", LogType.VCI);
                logger?.Log("Protocol Name: " + elmInterface.BusProtocol?.Name, LogType.VCI);
                logger?.Log($"Protocol Is Can: {elmInterface.BusProtocol?.IsCAN}", LogType.VCI);
                logger?.Log($"Protocol Is 11-bit CAN: {elmInterface.BusProtocol?.IsCAN_11_Bit}", LogType.VCI);
                logger?.Log($"Protocol Baud Rate: {elmInterface.BusProtocol?.Baud}", LogType.VCI);
                logger?.Log($"Protocol Pins: {elmInterface.BusProtocol?.Pins}", LogType.VCI);
                
                // The headers the ECUs answered with choose the 29-bit CAN filter below.
                List<string> ecuHeaders = await elmInterface.LearnECUHeadersAsync();

                // On the success path the returned code comes from these configuration writes, not
                // from the probe.
                returnValue = await elmInterface.WriteConfigurationParameterAsync(ConfigurationParameters.ADAPTIVE_TIMING, (byte)1);
                returnValue |= await elmInterface.WriteConfigurationParameterAsync(ConfigurationParameters.TIMEOUT_MS, 500);
                
                if (elmInterface.BusProtocol.IsCAN)
                {
                    returnValue = await elmInterface.WriteConfigurationParameterAsync(ConfigurationParameters.ADAPTIVE_TIMING, (byte)1);

                    // 11-bit CAN uses one fixed mask and filter pair. 29-bit CAN starts from a
                    // default pair and switches to another when the learned headers contain one of
                    // the two listed values, with the first match taking precedence.
                    if (elmInterface.BusProtocol.IsCAN_11_Bit)
                    {
                        await elmInterface.WriteConfigurationParameterAsync(ConfigurationParameters.CAN_ID_MASK, "000007FF");
                        await elmInterface.WriteConfigurationParameterAsync(ConfigurationParameters.CAN_ID_FILTER, "000007E8");
                    }
                    else
                    {
                        string canIdFilter = "18DAF100";
                        string canIdMask = "1FFFFF00";

                        if (ecuHeaders.Contains("18DAF110"))
                        {
                            canIdFilter = "18DAF110";
                            canIdMask = "1FFFFFFE";
                        }
                        else if (ecuHeaders.Contains("18DAF111"))
                        {
                            canIdFilter = "18DAF111";
                            canIdMask = "1FFFFFFE";
                        }

                        await elmInterface.WriteConfigurationParameterAsync(ConfigurationParameters.CAN_ID_MASK, canIdMask);
                        await elmInterface.WriteConfigurationParameterAsync(ConfigurationParameters.CAN_ID_FILTER, canIdFilter);
                    }
                }
                else
                {
                    await elmInterface.WriteConfigurationParameterAsync(ConfigurationParameters.ADAPTIVE_TIMING, (byte)0);
                    await elmInterface.WriteConfigurationParameterAsync(ConfigurationParameters.TIMEOUT_MS, 500);
                }
            }
            else
            {
                logger?.Log($"InitializeVehicleCommunications failed. Result {returnValue}", LogType.VCI);
                returnValue = (returnValue == ResponseCodes.LOST_COMMUNICATIONS_WITH_DEVICE) ? returnValue : ResponseCodes.NO_RESP_FROM_VEHICLE;
            }

            var status = new ResponseStatus(returnValue);
            // On failure isEcuCommEstablished is still false, so ConnectionLostCallback does
            // nothing here and only the message box case takes effect.
            CheckReturnValueForError("Vehicle Connection Failed", status);
            // Battery reads are unpaused only after the error check, so timer reads stay skipped
            // until the message or connection-lost handling has been raised.
            pauseBatteryVoltageMonitoring = false;
            return returnValue;
        }

        protected void ConnectSystemProgressUpdate(string systemProgressUpdate)
        {
            // Raises the progress text to OnSystemConnectUpdate, doing nothing when no handler is
            // attached.
            OnSystemConnectUpdate?.Invoke(systemProgressUpdate);
        }

        /// <summary>
        /// Runs as async void. It acts only while ECU communication is established: it ends the
        /// session, clears the flag and raises OnConnectionLost with the status message. A second
        /// call after that finds the flag false and does nothing.
        /// </summary>
        protected async void ConnectionLostCallback(object sender, ResponseStatus status)
        {
            if (isEcuCommEstablished)
            {
                await EndSessionAsync();
                isEcuCommEstablished = false;
                OnConnectionLost?.Invoke(status.Message);
            }
        }

        /// <summary>
        /// Static defaults. Units follows the static unit flag at call time, and the year list runs
        /// from 2020 down to 1996. The constructor keeps one instance, which GetDeviceSettingsAsync
        /// updates and returns.
        /// </summary>
        public static JsonDeviceSettingsInfo GetDefaultDeviceSettings()
        {
            var deviceSettings = new JsonDeviceSettingsInfo()
            {
                DiagnosticInterfaceVersion = "ObdII V1.0",
                ProtocolVersion = string.Empty,
                ScantoolVersion = "ELM327",
                InterfaceType = "Auto Detect",
                InterfaceTypeList = new List<string>() { "Auto Detect" },
                InitializationType = "OBD-II Compliant",
                InitializationTypeList = new List<string>() { "OBD-II Compliant" },
                Units = J1979Parameters.IsMetricUnits ? "Metric" : "English",
                UnitsList = new List<string>() { "English", "Metric" },
                MakeList = new List<string>() { "Generic OBD-II" },
                YearList = new List<string>() {"2020", "2019", "2018",
                                               "2017", "2016", "2015",
                                               "2014", "2013", "2012",
                                               "2011", "2010", "2009",
                                               "2008","2007", "2006",
                                               "2005", "2004", "2003",
                                               "2002","2001", "2000",
                                               "1999", "1998", "1997", "1996"}
            };

            return deviceSettings;
        }

        /// <summary>
        /// A fresh settings object with the current calendar year and the Not Reported placeholder
        /// VIN, which makes ReadVehicleInfoAsync read the VIN again. It is created in the
        /// constructor and on every disconnect.
        /// </summary>
        protected static JsonVehicleSettings GetDefaultVehicleSettingsResponse()
        {
            var vehicleSettings = new JsonVehicleSettings()
            {
                year = DateTime.Now.Year.ToString(),
                make = "Generic OBD-II",
                model = "Generic Vehicle",
                engine = String.Empty,
                product_line = String.Empty,
                transmission = String.Empty,
                transfer_case = String.Empty,
                system = "Generic Powertrain",
                vin = "Not Reported",
                engine_type_used = false,
                transmission_used = false,
                product_line_used = false,
                transfer_case_used = false,
                transfer_case_title = "Transfer Case",
                engine_type_title = "Engine Type",
                transmission_title = "Transmission",
                product_line_title = "Product Line",
                engine_type_list = new List<string>() { },
                transmission_list = new List<string>() { },
                product_line_list = new List<string>() { },
                transfer_case_list = new List<string>() { },
                model_list = new List<string>() { "Generic Vehicle" },
                system_list = new ResponseSystemList()
                {
                    engine_group = new List<string> { "Generic Powertrain" },
                    transmission_group = new List<string> { },
                    brakes_group = new List<string> { },
                    safety_group = new List<string> { },
                    tpms_group = new List<string> { },
                    other_group = new List<string> { }
                }
            };

            return vehicleSettings;
        }
    }
}
