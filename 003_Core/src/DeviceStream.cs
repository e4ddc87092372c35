using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using System.Threading;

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
            return Task.FromResult(true);
        }

        public int TransmitData(string txMsg)
        {
            int result = -1; 

            try
            {
                using (var _writer = new BinaryWriter(_outputStream, Encoding.UTF8, true))
                {
                    _writer.Write(txMsg.ToCharArray());
                }

                result = 0;
            }
            catch (ArgumentException)
            {
                result = 274;
            }
            catch (Exception)
            {
                result = 263;
            }

            return result;
        }

        public async Task<int> ReadDataAsync(byte[] buffer, int count, CancellationToken cancelationToken)
        {
            int inLength = 0;

            try
            {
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
