/*
 * Wraps a pair of streams as the device link. TransmitData writes a text message to the output
 * stream and turns any exception into a response code. ReadDataAsync pulls bytes from the input
 * stream and lets exceptions reach the caller. Either stream may be null at construction, and the
 * first call that uses a null stream fails.
 */
using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Threading;
using VehicleDiagnostics.Defines;

namespace VehicleDiagnostics
{
    /// <summary>
    /// Encapsulates all device communications.
    /// </summary>
    public class DeviceStream : IDeviceCommunications
    {
        private Stream _inputStream { get; set; }
        private Stream _outputStream { get; set; }

        public event EventHandler<string> TransmitErrorEvent;

        public DeviceStream(Stream inputStream = null, Stream outputStream = null)
        {
            _inputStream = inputStream;
            _outputStream = outputStream;
        }

        public Task<bool> InitDeviceCommunications()
        {
            // Completes at once with true; no stream setup happens here.
            return Task.FromResult(true);
        }

        public int TransmitData(string txMsg)
        {
            int result = ResponseCodes.ERR_FAILED; 

            try
            {
                // The leave-open flag keeps the output stream usable after the writer is disposed.
                // Write(char[]) sends the UTF-8 bytes with no length prefix.
                using (var _writer = new BinaryWriter(_outputStream, Encoding.UTF8, true))
                {
                    _writer.Write(txMsg.ToCharArray());
                }

                result = ResponseCodes.SUCCESS;
            }
            catch (ArgumentException)
            {
                // A null or non-writable output stream makes the writer constructor throw an
                // ArgumentException subtype, which lands here.
                result = ResponseCodes.ERR_INVALID_PARAMETERS;
            }
            catch (Exception)
            {
                // Any other exception, such as an IO failure while writing, is reported as a lost
                // connection.
                result = ResponseCodes.LOST_COMMUNICATIONS_WITH_DEVICE;
            }

            return result;
        }

        public async Task<int> ReadDataAsync(byte[] buffer, int count, CancellationToken cancelationToken)
        {
            int inLength = 0;

            try
            {
                // Fills buffer from offset 0 with at most count bytes. The result may be smaller
                // than count, and 0 means the stream has ended.
                inLength = await _inputStream.ReadAsync(buffer, 0, count, cancelationToken);
            }
            catch(Exception e)
            {
                throw e;
            }

            return inLength;
        }
    }
}
