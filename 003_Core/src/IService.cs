using System;
using System.Threading.Tasks;
using VehicleDiagnostics.Defines;

namespace VehicleDiagnostics
{
    /// <summary>
    /// This interface has no access modifier, so it is internal to this assembly. T is the
    /// converted response type shared by ConvertedResponse and ResponseEvent.
    /// </summary>
    interface IService<T>
    {
        /// <summary>
        /// The command associated with this service.
        /// </summary>
        ICommand Command { get; }

        /// <summary>
        /// The String response for this service.
        /// </summary>
        string Response { get; }

        /// <summary>
        /// The Service Runner Result.
        /// </summary>
        int Result { get; }

        /// <summary>
        ///  Returns the string message associated with the -1 service runner result value.
        /// </summary>
        string ResultMessage { get; }

        /// <summary>
        /// The cycle time this service takes to complete.  This value is only returned
        /// for Single Shot Services or inits.  Monitoring Services do not return this
        /// value.
        /// </summary>
        int CycleTime { get; }

        /// <summary>
        /// The number of times to retry receiving this service
        /// </summary>
        int NumRxRetries { get; set; }

        /// <summary>
        /// The service's type
        /// </summary>
        ServiceType ServiceType { get; }

        /// <summary>
        /// The service's status
        /// </summary>
        ServiceStatus ServiceStatus { get; }

        /// <summary>
        /// An instance of the converted object that contains the response for this service.
        /// The caller will need to dynamically convert this object into the appropriate
        /// type or converter will need to have a method that will convert the response
        /// as a specific type.
        /// </summary>
        T ConvertedResponse { get; }

        /// <summary>
        /// Raised with the same type T as ConvertedResponse, so handlers receive the converted
        /// object directly.
        /// </summary>
        event EventHandler<T> ResponseEvent;

        /// <summary>
        /// Errors arrive as a ResponseStatus through this separate event rather than through the
        /// typed response event.
        /// </summary>
        event EventHandler<ResponseStatus> ErrorResponseEvent;

        /// <summary>
        /// The number of service cycles this service will execute.  Once created via
        /// the service creator, this service will be executed the specified number of
        /// cycles.  This property defaults to Single Shot Services and may be set to any
        /// value for each type of service that supports more than one cycle.
        /// </summary>
        int NumServiceCycles { get; set; }

        /// <summary>
        /// Call to execute this service and wait for the associated response(s).
        /// Command serialization (priority ordering of responses) is guaranteed.
        /// </summary>
        Task<int> ExecuteServiceAsync();

        /// <summary>
        /// Call to cancel this service if its processing or waiting. Otherwise,
        /// this method has no affect.
        /// </summary>
        void CancelService();
    }
}
