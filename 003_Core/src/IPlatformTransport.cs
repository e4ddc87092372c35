/*
 * Declares a command holding JSON text, a name and a timeout, and a device link that initializes,
 * sends text, reads bytes with cancellation and raises transmit-error events.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using VehicleDiagnostics.Defines;

namespace VehicleDiagnostics
{
    public interface ICommand
    {
        string CommandJson { get; set; }

        string Command { get; set; }

        int Timeout { get; set; }
    }

    public interface IDeviceCommunications
    {
        event EventHandler<string> TransmitErrorEvent;
        Task<bool> InitDeviceCommunications();
        int TransmitData(string txMsg);
        Task<int> ReadDataAsync(byte[] buffer, int count, CancellationToken cancelationToken);
    }
}
