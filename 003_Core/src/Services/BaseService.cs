/*
 * Runs one request and reply exchange over a shared ScantoolClient and hands the parsed result to
 * subscribers through events. ExecuteServiceAsync chooses a path by ServiceType. The single-shot
 * types run ExecuteService once on a pool thread, while SEND_RECEIVE_MULTIPLE repeats it in
 * ExecuteSendReceiveMultiple until the cycle count runs out, a cycle fails or cancellation is
 * seen. ExecuteService transmits Command.CommandJson, then ReceiveServiceResponse reads with
 * retries and calls ProcessResponse, where derived classes validate the reply and convert it into
 * ConvertedResponse. Result and ServiceStatus are shared state that each step overwrites, and the
 * client object is locked so services sharing one client run their exchanges one at a time.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VehicleDiagnostics.Defines;
using VehicleDiagnostics.Diag.Obd2;
using VehicleDiagnostics.Services.DiagServices;
using VehicleDiagnostics.Services.ELM327Services;
using JalvoRix.Shared;

namespace VehicleDiagnostics.Services
{
    public abstract class BaseService<T> : IService<T> where T : class
    {

        /// <summary>
        /// Raised by ExecuteService with ConvertedResponse after a successful receive, on whatever
        /// thread ran ExecuteService, which is a pool thread under ExecuteServiceAsync.
        /// </summary>
        public event EventHandler<T> ResponseEvent;
        /// <summary>
        /// Raised instead of ResponseEvent with the failing Result whenever ExecuteService ends
        /// without SUCCESS, transmit failures included; a SEND_ONLY service returns before either
        /// event is raised.
        /// </summary>
        public event EventHandler<ResponseStatus> ErrorResponseEvent;


        public ICommand Command { get; protected set;  }
        public string Response { get; set; }
        public string ResultMessage { get; set; }
        /// <summary>
        /// Outcome code of the latest step: most methods reset it to ERR_FAILED first and then
        /// overwrite it, so it never reflects earlier steps.
        /// </summary>
        public int Result { get; set; }
        /// <summary>
        /// Pause between cycles, passed to Task.Delay and so in milliseconds;
        /// ExecuteSendReceiveMultiple cuts it into ten integer slices, so 95 gives 9 per slice and
        /// 90 in total, and anything under 10 gives no wait.
        /// </summary>
        public int CycleTime { get; set; }
        /// <summary>
        /// Repetition count for the multiple-cycle paths, 1 by default; the value
        /// Definitions.SEND_RECV_CONTINUOUS means repeat until a failure or cancellation.
        /// </summary>
        public int NumServiceCycles { get; set; }
        /// <summary>
        /// Extra receive attempts for replies that ProcessResponse rates VCI_RESPONSE_ERROR; 0 or
        /// less is treated as 1.
        /// </summary>
        public int NumRxRetries {get;set;}
        public ServiceType ServiceType { get; protected set; }
        public ServiceStatus ServiceStatus { get;set;}
        /// <summary>
        /// Caller-supplied token source, cancelled by CancelService but never checked inside this
        /// class.
        /// </summary>
        public CancellationTokenSource ServiceCancelTokenSource { get; set;}
        public ILogger Logger { get; set; }


        private ScantoolClient _vciInterface;
        /// <summary>
        /// Created fresh for each multiple-cycle run, so CancelService only affects the run
        /// currently in progress.
        /// </summary>
        private CancellationTokenSource _serviceCancelTokenSource;


        /// <summary>
        /// Guards ConvertedResponse, because a pool thread writes it while callers may read it at
        /// the same time.
        /// </summary>
        private object _responseLock;
        private T _convertedResponse;

        public T ConvertedResponse
        {
            get
            {
                lock (_responseLock)
                {
                    return (_convertedResponse);
                }

            }

            protected set
            {
                lock (_responseLock)
                {
                    _convertedResponse = value;                
                }
            }
        }
        /// <summary>
        /// Runs the parameterless constructor first for the defaults, then overrides the command,
        /// type, client and logger.
        /// </summary>
        public BaseService(ICommand command, ScantoolClient _interface, ServiceType serviceType = ServiceType.SEND_RECEIVE, ILogger logger = null) 
            : this()
        {
            Command = command;
            this.ServiceType = serviceType;
            _vciInterface = _interface;
            Logger = logger;
        }

 
        /// <summary>
        /// Without a client, every execute and receive method returns at once with Result still
        /// ERR_FAILED.
        /// </summary>
        public BaseService()
        {
            Command = null;
            Result = ResponseCodes.ERR_FAILED;
            this.ServiceType = ServiceType.SEND_RECEIVE;
            this.ServiceStatus = ServiceStatus.SERVICE_CREATED;
            NumRxRetries = 0;
            _vciInterface = null;
            CycleTime = 0;
            NumServiceCycles = 1;
            _responseLock = new object();
            Logger = null;
        }

        public async Task<int> ExecuteServiceAsync()
        {
            // Status becomes SERVICE_RUNNING before dispatch; a ServiceType with no case here
            // leaves it that way and returns ERR_FAILED.
            Result = ResponseCodes.ERR_FAILED;
            ServiceStatus = ServiceStatus.SERVICE_RUNNING;

            switch (ServiceType)
            {              
                case ServiceType.SEND_RECEIVE:
                    {
                        ServiceStatus = ServiceStatus.SERVICE_RUNNING;
                        await Task.Run(() => ExecuteService());
                        ServiceStatus = ServiceStatus.SERVICE_FINISHED;
                        break;
                    }
                case ServiceType.SEND_ONLY:
                    {
                        ServiceStatus = ServiceStatus.SERVICE_RUNNING;
                        await Task.Run(() => ExecuteService());
                        ServiceStatus = ServiceStatus.SERVICE_FINISHED;
                        break;
                    }
                case ServiceType.RECEIVE_ONLY:
                    {
                        ServiceStatus = ServiceStatus.SERVICE_RUNNING;
                        await Task.Run(() => ExecuteService());
                        ServiceStatus = ServiceStatus.SERVICE_FINISHED;
                        break;
                    }
                case ServiceType.SEND_RECEIVE_MULTIPLE:
                    {
                        // Task.Run with an async lambda unwraps the inner task, so this await
                        // lasts until every cycle ends; that method sets its own final status.
                        await Task.Run(() => ExecuteSendReceiveMultiple());
                        break;
                    }

            }

            return (Result);
        }

        // Cancels an ongoing service execution requested by user
        public void CancelService()
        {
            // Only sets the flag: running loops notice it at their next check, and a receive
            // already in progress is not interrupted.
            ServiceCancelTokenSource?.Cancel();
            _serviceCancelTokenSource?.Cancel();
        }

        // Method that specific services must implement that validates response; 
        // concrete class can perform any protocol specific validation based on business requirements in this method;
        protected abstract void ValidateResponse();

        // Method that specific services must implement that converts response to relevant data;
        protected abstract void ConvertResponse();

        public virtual void ProcessResponse()
        {
            ValidateResponse();
            // Conversion runs only when validation left Result equal to ResponseCodes.SUCCESS;
            // otherwise ConvertedResponse keeps its previous value.
            if (ResponseCodes.SUCCESS == Result) ConvertResponse();
        }

        protected virtual void ExecuteService()
        {
            Result = ResponseCodes.ERR_FAILED;
            if (_vciInterface == null) return;

            // Held for the whole transmit, receive and event sequence, so event handlers also run
            // while other services on this client wait.
            lock (_vciInterface)
            {
                // transmit data as required by service only after receipt of data is not the required service mode
                if (!(ServiceType.RECEIVE_ONLY == ServiceType) && (Command != null))
                {
                    // Result now holds the transmit outcome; SEND_ONLY stops here, inside the
                    // lock, without raising an event.
                    Result = _vciInterface.TransmitMessage(Command.CommandJson,true);
                    if (ServiceType.SEND_ONLY == ServiceType) return;

                }

                // RECEIVE_ONLY reads even though Result is still ERR_FAILED; the other types read
                // only after a successful transmit, so a null Command means nothing is read.
                if (ResponseCodes.SUCCESS == Result || (ServiceType.RECEIVE_ONLY == ServiceType))
                {
                    Result = ReceiveServiceResponse();
                }

                if (ResponseCodes.SUCCESS == Result)
                {
                    ResponseEvent?.Invoke(this, ConvertedResponse);
                }
                else
                {
                    ErrorResponseEvent?.Invoke(this, new ResponseStatus(Result));
                }
            }
        }

        /// <summary>
        /// Repeats whole ExecuteService exchanges with a wait after each successful one; any failed
        /// cycle ends the loop as SERVICE_FINISHED with Result keeping the failure code. Example:
        /// NumServiceCycles 3 and CycleTime 1000 give three exchanges with about 1000 ms waits
        /// after the first two, because the count check comes before the delay.
        /// </summary>
        protected virtual async Task ExecuteSendReceiveMultiple()
        {
            Result = ResponseCodes.ERR_FAILED;
            int cycles = NumServiceCycles;
            // make task cancellable to cancel service
            _serviceCancelTokenSource = new CancellationTokenSource();
            CancellationToken p_cancel = _serviceCancelTokenSource.Token;

            bool sendRecvInfinte = ((NumServiceCycles == Definitions.SEND_RECV_CONTINUOUS) ? true : false);
            int numInterCycleSegments = 10;

            int serviceDelayTime = this.CycleTime / numInterCycleSegments;
            ServiceStatus = ServiceStatus.SERVICE_RUNNING;
            while (ServiceStatus == ServiceStatus.SERVICE_RUNNING)
            {
                if (p_cancel.IsCancellationRequested)
                {
                    Result = (int)ErrorCode.VCI_ERR_ASYNC_CALL_CANCELLED;
                    ServiceStatus = ServiceStatus.SERVICE_CANCELLED;
                    break;
                }

                ExecuteService();
                if (Result == ResponseCodes.SUCCESS)
                {
                    // if num cycles goes to zero break after running for the given number of cycles
                    if (!sendRecvInfinte)
                    {
                        // Pre-decrement: the cycle that takes the count to zero finishes at once,
                        // with no trailing delay.
                        if (--cycles <= 0) { ServiceStatus = ServiceStatus.SERVICE_FINISHED; break; }
                    }


                    // for each service cycle check if service cancellation has been requested at regular intervals to cancel the service
                    for (int i = 0; i < numInterCycleSegments; i++)
                    {
                        // The break below only leaves this for loop; the outer while then sees
                        // SERVICE_CANCELLED and stops.
                        await Task.Delay(serviceDelayTime);
                        if (p_cancel.IsCancellationRequested)
                        {
                            Result = (int)ErrorCode.VCI_ERR_ASYNC_CALL_CANCELLED;
                            ServiceStatus = ServiceStatus.SERVICE_CANCELLED;
                            break;
                        }
                    }
 
                }
                else ServiceStatus = ServiceStatus.SERVICE_FINISHED;
            }
        }


        /// <summary>
        /// Transmits once and then keeps reading replies under the client lock, blocking the
        /// calling thread with Task.Delay(...).Wait() between reads. Example: NumServiceCycles 2
        /// gives two reads and one delay, since the post-decrement check passes at 2 and 1 and the
        /// read that leaves the count at 0 marks the service finished.
        /// </summary>
        protected virtual void ExecuteSendOnceReceiveMultiple()
        {
            bool sendRecvInfinte = ((NumServiceCycles == Definitions.SEND_RECV_CONTINUOUS) ? true : false);
            int cycles = NumServiceCycles;
            Result = ResponseCodes.ERR_FAILED;
            if (_vciInterface == null) return;


            // make task cancellable to cancel service
            _serviceCancelTokenSource = new CancellationTokenSource();
            CancellationToken p_cancel = _serviceCancelTokenSource.Token;

            ServiceStatus = ServiceStatus.SERVICE_RUNNING;

            lock (_vciInterface)
            {
                // for the first time we need to transmit the command
                if (Command != null)
                {
                    Result = _vciInterface.TransmitMessage(Command.CommandJson, true);
                    if (Result != ResponseCodes.SUCCESS) { ServiceStatus = ServiceStatus.SERVICE_FINISHED; return ;}

                }

                while (ServiceStatus == ServiceStatus.SERVICE_RUNNING)
                {
                
                    // if cancellation of service is requested before any duration or time check it immediately and exit loop
                    if (p_cancel.IsCancellationRequested)
                    {
                        Result = (int)ErrorCode.VCI_ERR_ASYNC_CALL_CANCELLED;
                        ServiceStatus = ServiceStatus.SERVICE_CANCELLED;
                        break;
                    }

                    // if num cycles goes to zero break after running for the given number of cycles
                    if ((!sendRecvInfinte) && (cycles-- < 0)) { ServiceStatus = ServiceStatus.SERVICE_FINISHED; break; }
 
                    Result = ReceiveServiceResponse();


                    if (Result == ResponseCodes.SUCCESS)
                    {
                        if (sendRecvInfinte || (cycles > 0))
                        {
  
                            // delay for the cycle time before the next response-cycle 
                            Task.Delay(CycleTime).Wait();    
                            
                        }
                        else ServiceStatus = ServiceStatus.SERVICE_FINISHED;
                    }

                    else ServiceStatus = ServiceStatus.SERVICE_FINISHED;
                }
            }

        }

        /// <summary>
        /// Returns the receive or validation result and stops retrying when ServiceStatus leaves
        /// SERVICE_RUNNING. Example: NumRxRetries 2 allows up to three reads when each reply is
        /// rated VCI_RESPONSE_ERROR, while a failed read ends the loop at once.
        /// </summary>
        protected virtual int ReceiveServiceResponse()
        {
            string response = string.Empty;
            int retryCount = (NumRxRetries > 0) ? NumRxRetries : 1;
            bool retry = true;
            Result = ResponseCodes.ERR_FAILED;
            Response = string.Empty;
            if (_vciInterface == null) return (Result);

            while (retry && (ServiceStatus == ServiceStatus.SERVICE_RUNNING))
            {
                // Command?.Timeout passes null when there is no command.
                Result = _vciInterface.ReceiveMessage(out response, Command?.Timeout,0, true);
                if (ResponseCodes.SUCCESS == Result)
                {
                    // Set before ProcessResponse because the derived validators read Response.
                    Response = response;
                    ProcessResponse();
                    if ((int)ErrorCode.VCI_RESPONSE_ERROR != Result)
                    {
                        retry = false;
                    }
                }
                else
                {
                    retry = false;
                }

                // Post-decrement, so the count is checked before it drops: the loop stops once a
                // check sees zero.
                if ((ResponseCodes.SUCCESS == Result) || (0 == retryCount--)) retry = false;
            }

            return (Result);
        }

    }
}
