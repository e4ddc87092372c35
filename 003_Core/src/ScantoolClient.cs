using JalvoRix.Shared;
using System;
using System.Collections.Concurrent;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using VehicleDiagnostics.Defines;
using VehicleDiagnostics.Services;

namespace VehicleDiagnostics
{
    /// <summary>
    /// Class used to communicate with the Vehicle Communications Module.
    /// 
    /// Each ScantoolClient must have one and ONLY one type of communication with the Vehicle Communication Module. You can only pass 
    /// messages to one at a time.
    /// 
    /// </summary>
    public abstract class ScantoolClient
    {
        public const string ELM327_RESET_CMD = "ATZ";
        public const string ELM327_ATRV = "ATRV";
        public const string ELM327_STI = "STI";
        public const string ELM327_STDI = "STDI";
        public const string ELM327_STMFR = "STMFR";
        public const string ELM327_STSN = "STSN";

        public ILogger Logger { get; set; }

        /// <summary>
        /// Event that occurs when the interface communication is no longer valid. 
        /// Message passed contains the reason.
        /// </summary>
        public event EventHandler<string> OnCommLostWithDevice;
        public event EventHandler<string> TransmitErrorEvent;

        protected IDeviceCommunications _deviceStream;
        protected object _commLock;
        /// <summary>
        /// Hand-off point between the read task, which adds through FormatResponse, and
        /// ReceiveMessage callers, which take.
        /// </summary>
        protected BlockingCollection<string> _messageBuffer;
        protected CancellationTokenSource _readCancelToken;
        protected Task _readTask;
        public string EOL { get; protected set; }
        public string EOM { get; protected set; }
        public int BufferSize { get; protected set; }
        protected bool _awaitingEOL;
        /// <summary>
        /// Static, so it serializes services across every ScantoolClient instance, not only this
        /// one.
        /// </summary>
        protected static object _serviceLock = new Object();

        protected ScantoolClient(ILogger _logger = null)
        {
            Logger = _logger;
            _commLock = new object();
            _messageBuffer = new BlockingCollection<string>();
            _readCancelToken = null;
            _readTask = null;
        }

        protected ScantoolClient(IDeviceCommunications deviceComm, ILogger _logger = null) : this (_logger)
        {
            _deviceStream = deviceComm;
            _deviceStream.TransmitErrorEvent += _deviceStream_TransmitErrorEvent;
        }

        private void _deviceStream_TransmitErrorEvent(object sender, string e)
        {
            TransmitErrorEvent?.Invoke(this, e);
        }

        /// <summary>
        /// Clears all responses coming from the device. 
        /// </summary>
        public virtual void ClearRespMsgBuffer()
        {
            string message = string.Empty;
            // Empties only what is queued at this moment. The read task can still add lines once
            // the loop has ended.
            while (_messageBuffer.Count > 0)
            {
                if (_messageBuffer.TryTake(out message))
                {
                    Logger?.Log($"ClearRespMsgBuffer: Took {message} out of buffer while clearing");
                }
            }
        }

        /// <summary>
        /// Starts the read thread to grab the responses coming from the device. 
        /// </summary>
        /// <returns> Status: 0 no error </returns>
        public virtual int StartReading()
        {
            if (_deviceStream != null)
            {
                // A new read task starts only when none exists or the last one has finished.
                // StartNew with an async delegate returns Task<Task>, and Unwrap gives the task
                // that ends when ReceiveDataTask returns.
                if (_readTask == null || _readTask.IsCompleted)
                {
                    _readCancelToken = new CancellationTokenSource();
                    _readTask = Task.Factory.StartNew(ReceiveDataTask, _readCancelToken.Token).Unwrap();
                    Logger?.Log("Reading task started.", LogType.VCI);
                    return ResponseCodes.SUCCESS;
                }
                Logger?.Log("Device is already in use.", LogType.VCI);
                return ResponseCodes.DEVICE_IN_USE;
            }
            return ResponseCodes.ERR_DEVICE_NOT_CONNECTED;
        }

        /// <summary>
        /// Stops the read thread to grab the responses coming from the device. 
        /// </summary>
        public virtual void StopReading()
        {
            if (_readTask != null && _readCancelToken != null)
            {
                _readCancelToken.Cancel();
                // Blocks the caller until the read loop exits. This must not run on the read task
                // itself.
                _readTask.Wait();
                _readTask = null;
                Logger?.Log("Reading Stopped.", LogType.VCI);
            }
            else
            {
                Logger?.Log("Device Reading already stopped.", LogType.VCI);
            }
        }

        /// <summary>
        /// Transmits messages to the device.
        /// </summary>
        /// <param name="message">Message to Transmit to device.</param>
        public virtual int TransmitMessage(string message, bool isLogging = true)
        {
            int status = ResponseCodes.ERR_BUFFER_EMPTY;

            status = WriteMessage(message);
            if (status == ResponseCodes.LOST_COMMUNICATIONS_WITH_DEVICE)
            {
                OnCommLostWithDevice?.Invoke(this, "Lost communications with vehicle interface");
            }
            // Messages containing "retrieve_vehicle_battery_voltage" are never logged.
            if (isLogging && (message != null) && (!message.Contains("retrieve_vehicle_battery_voltage")))
            {
                Logger?.Log("WriteMessage " + message + ": " + ResponseCodes.GetStatusMessage(status), LogType.VCI);
            }
            return status;
        }

        /// <summary>
        /// Transmits a command to the device.
        /// </summary>
        /// <param name="command">Command to transmit to device.</param>
        public virtual int TransmitCommand(string command, bool isLogging = true)
        {
            int status = ResponseCodes.ERR_FAILED;

            status = WriteCommand(command);
            if (isLogging)
            {
                 Logger?.Log($"WriteCommand {command}: {ResponseCodes.GetStatusMessage(status)}", LogType.VCI);
            }

            return status;
        }

        /// <summary>
        /// Receives messages coming from the device.
        /// </summary>
        /// <param name="response">The response that came from the device.</param>
        /// <param name="timeout">Optional value for the minimum amount of time it'll take to complete a transaction.</param>
        /// <param name="numRetries">The number of retries after a timeout. (0 = no retries, 1 = 1 retry, etc...)</param>
        /// <param name="isLogging">Flag to control logging</param>
        public virtual int ReceiveMessage(out string response, int? timeout = null, int numRetries = 0, bool isLogging = true)
        {
            int status = ResponseCodes.ERR_FAILED;
            bool cont = true;

            response = string.Empty;
            while (cont)
            {
                // Only ERR_BUFFER_EMPTY is retried, so there are up to numRetries + 1 waits. For
                // example, a timeout of 500 with numRetries 2 waits up to about 1500 ms.
                status = ReadMessageFromMessageBuffer(out response, timeout);

                if (status != ResponseCodes.ERR_BUFFER_EMPTY)
                {
                    break;
                }

                numRetries--;
                if (numRetries < 0)
                {
                    break;
                }
            }

            return status;
        }

        /// <summary>
        /// Writes messages to the device.
        /// </summary>
        /// <param name="message">Message to write to device.</param>
        /// <returns>Status. 0 is good</returns>
        protected virtual int WriteMessage(string message)
        {
            int status = ResponseCodes.ERR_FAILED;

            // WriteMessage holds _commLock and WriteCommand does not. Because reads hold the same
            // lock while waiting, a message write can wait up to a read timeout.
            lock (_commLock)
            {
                status = _deviceStream.TransmitData(message + EOM);
            }

            return status;
        }

        /// <summary>
        /// Writes commands to the device.
        /// </summary>
        /// <param name="message">Command to write to device.</param>
        /// <returns>Status. 0 is good</returns>
        protected virtual int WriteCommand(string message)
        {
            return _deviceStream.TransmitData(message + EOM);
        }


        /// <summary>
        /// Reads data from the device. Loops until it is exited by cancellation token.
        /// </summary>
        /// <param name="cancellationToken"></param>
        protected virtual async Task ReceiveDataTask(object cancellationToken)
        {
            // The buffer is sized from BufferSize when the task starts, so it must be set before
            // StartReading.
            byte[] buf = new byte[BufferSize];
            StringBuilder message = new StringBuilder();

            try
            {
                CancellationToken token = (CancellationToken)cancellationToken;

                while (!token.IsCancellationRequested)
                {
                    int len = await _deviceStream.ReadDataAsync(buf, buf.Length, token);
                    if (len > 0)
                    {
                        string str = Encoding.UTF8.GetString(buf, 0, len);
                        if (str.EndsWith(EOL) || str.Contains(EOL))
                        {
                            // EOL is treated as a regex pattern. With EOL "\r", the chunk
                            // "A\rB\rC" yields "A" and "B" as complete lines and holds "C" as a
                            // partial line. A chunk ending in EOL leaves nothing held.
                            string[] responses = Regex.Split(str, EOL);
                            if (message.Length > 0)
                            {
                                // A partial line from earlier reads is joined onto the first piece
                                // of this chunk.
                                responses[0] = message.ToString() + responses[0];
                            }

                            message = new StringBuilder();
                            if (!String.IsNullOrEmpty(responses[responses.Length - 1]))
                            {
                                message.Append(responses[responses.Length - 1]);
                            }

                            for (int i = 0; i < (responses.Length - 1); ++i)
                            {
                                FormatResponse(responses[i]);
                            }
                        }
                        else
                        {
                            message.Append(str);
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Only exceptions whose message differs from this text are logged and reported as
                // lost communication.
                if (!e.Message.Equals ("A task was canceled.")) {
                    Logger?.Log("Exception in ReceiveData: " + e.Message, LogType.Error);
                    // raised off the reading task, so that a handler can stop reading (and wait for this task)
                    _ = Task.Run(() => OnCommLostWithDevice?.Invoke(this, "Lost communications with vehicle interface"));
                }
            }
            Logger?.Log("ReceiveData task ending", LogType.VCI);
        }

        protected virtual void FormatResponse(string response)
        {
            // Hook for subclasses. By default each complete line is queued as it is.
            _messageBuffer?.Add(response);
        }

        /// <summary>
        /// Copies the message buffer content to a string. This method has a built in timeout.
        /// </summary>
        /// <param name="response">The response from the device</param>
        /// <param name="timeout">Optional value for the minimum amount of time it'll take to complete a transaction. 
        /// Default value with 0 and will return immediately after finding a response in the buffer.</param>
        /// <returns>Status. 0 is a good response.</returns>
        protected virtual int ReadMessageFromMessageBuffer(out string response, int? timeout = null)
        {
            response = string.Empty;
            // A null timeout means 0, so TryTake returns at once. -1 waits indefinitely, and
            // values below -1 throw and return ERR_INVALID_PARAMETERS.
            int timeoutToUse = timeout ?? 0;
            
            try
            {
                lock (_commLock)
                {
                    // The lock is held for the whole wait, which also blocks WriteMessage during
                    // that time.
                    if (_messageBuffer.TryTake(out response, timeoutToUse))
                    {
                        return ResponseCodes.SUCCESS;
                    }
                    else
                    {
                        // A failed take while items remain returns ERR_FAILED, which
                        // ReceiveMessage does not retry.
                        return (_messageBuffer.Count == 0) ? ResponseCodes.ERR_BUFFER_EMPTY : ResponseCodes.ERR_FAILED;
                    }
                }
            }
            catch (NullReferenceException)
            {
                Logger?.Log($"Exception in ReadMessage. Message Buffer was null.", LogType.Error);
                return ResponseCodes.ERR_DEVICE_NOT_CONNECTED;
            }
            catch (ObjectDisposedException)
            {
                Logger?.Log($"Object Disposed Exception in ReadMessage.", LogType.Error);
                return ResponseCodes.ERR_DEVICE_NOT_CONNECTED;
            }

            catch (InvalidOperationException)
            {
                Logger?.Log($"Invalid Operation Exception in ReadMessage.", LogType.Error);
                return ResponseCodes.ERR_DEVICE_NOT_CONNECTED;
            }
            catch (ArgumentOutOfRangeException)
            {
                Logger?.Log($"Exception in ReadMessage. Timer argument out of range.", LogType.Error);
                return ResponseCodes.ERR_INVALID_PARAMETERS;
            }
            catch (Exception e)
            {
                Logger?.Log($"Exception in ReadMessage. Message: " + e.Message, LogType.Error);
                return ResponseCodes.ERR_FAILED;
            }
        }

        /// <summary>
        /// Executes service
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="service"></param>
        protected virtual async Task<int> ExecuteServiceAsync<T> (BaseService<T> service, bool isLogging = true) where T : class
        {
            // Every case runs the same call. A ServiceType outside the switch returns ERR_FAILED
            // without running.
            service.Result = ResponseCodes.ERR_FAILED;


            service.ServiceStatus = ServiceStatus.SERVICE_RUNNING;
            switch (service.ServiceType)
            {
                case ServiceType.SEND_RECEIVE:
                    service.ServiceStatus = ServiceStatus.SERVICE_RUNNING;
                    await Task.Run(() => { ExecuteService(service, isLogging); });
                break;
                case ServiceType.SEND_ONLY:
                    service.ServiceStatus = ServiceStatus.SERVICE_RUNNING;
                    await Task.Run(() => { ExecuteService(service, isLogging); });
                    break;
                case ServiceType.RECEIVE_ONLY:
                    service.ServiceStatus = ServiceStatus.SERVICE_RUNNING;
                    await Task.Run(() => { ExecuteService(service, isLogging); });
                break;
            }
            return service.Result;
        }

        /// <summary>
        /// Executes service
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="service"></param>
        protected virtual void ExecuteService<T>(BaseService<T> service, bool isLogging = true) where T : class
        {
            service.Result = ResponseCodes.ERR_FAILED;
            string response = string.Empty;

            // Each run gets a new token source. Cancellation is checked only after a negative
            // response.
            service.ServiceCancelTokenSource = new CancellationTokenSource();
            CancellationToken cancellationToken = service.ServiceCancelTokenSource.Token;

            //
            // Make sure only one service is executing at a time.
            //
            lock (_serviceLock)
            {
                //
                // Send the message
                //
                if ((ServiceType.RECEIVE_ONLY != service.ServiceType) && (service.Command.CommandJson != null))
                {
                    // A null CommandJson skips sending and leaves Result as ERR_FAILED, so a
                    // SEND_RECEIVE service then skips receiving too. SEND_ONLY returns with the
                    // transmit status.
                    service.Result = TransmitMessage(service.Command.CommandJson, isLogging);
                    if (ServiceType.SEND_ONLY == service.ServiceType)
                    {
                        return;
                    }
                }

                //
                // Receive the message
                //
                if ((service.Result == ResponseCodes.SUCCESS) || (ServiceType.RECEIVE_ONLY == service.ServiceType))
                {
                    if (ServiceType.SEND_ONLY != service.ServiceType)
                    {
                        bool cancel = true;
                        // Reading continues while ProcessResponse leaves Result at NEGATIVE_RESP
                        // or NEGATIVE_RESP_PENDING. It ends on any other result, on a receive
                        // failure, or on cancellation.
                        while (cancel)
                        {
                            service.Result = ReceiveMessage(out response, service.Command.Timeout, service.NumRxRetries, isLogging);
                            if (service.Result == ResponseCodes.SUCCESS)
                            {
                                service.Response = response;
                                // ProcessResponse can change Result, so Result is read again after
                                // it.
                                service.ProcessResponse();
                                if ((service.Result == ResponseCodes.NEGATIVE_RESP) || (service.Result == ResponseCodes.NEGATIVE_RESP_PENDING))
                                {
                                    if (cancellationToken.IsCancellationRequested)
                                    {
                                        service.Result = ResponseCodes.ERR_REQUEST_CANCELLED;
                                        service.ServiceStatus = ServiceStatus.SERVICE_CANCELLED;
                                        cancel = false;
                                    }
                                }
                                else
                                {
                                    cancel = false;
                                }
                            }
                            else
                            {
                                cancel = false;
                            }
                        }
                    }
                    
                }
            }
        }
    }
}
