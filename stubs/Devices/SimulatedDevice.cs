// Stand-in for a Bluetooth vehicle adapter: the base of the simulated devices. It gives the app the two
// streams of a serial link (what the app reads, what the app writes) and hands what the app writes to the
// device one message at a time. Unplug() drops the link as a real adapter does when it goes away.
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;

namespace Devices
{
    public abstract class SimulatedDevice
    {
        public string Name { get; }
        public string Address { get; }
        public bool IsConnected { get; private set; }

        private LinkStream _toApp;
        private LinkStream _fromApp;
        private readonly string _terminator;

        protected SimulatedDevice(string name, string address, string terminator)
        {
            Name = name;
            Address = address;
            _terminator = terminator;
        }

        /// <summary>Opens the link: returns the stream the app reads from and the one it writes to.</summary>
        public (Stream input, Stream output) Open()
        {
            Close();
            _toApp = new LinkStream();
            _fromApp = new LinkStream();
            IsConnected = true;
            OnOpen();
            var fromApp = _fromApp;
            Task.Run(() => ReadLoop(fromApp));
            return (_toApp, _fromApp);
        }

        /// <summary>The adapter goes away: the app's reads and writes fail from now on.</summary>
        public void Unplug()
        {
            IsConnected = false;
            _toApp?.Break();
            _fromApp?.Break();
        }

        /// <summary>The app closed its socket.</summary>
        public void Close()
        {
            IsConnected = false;
            _toApp?.Complete();
            _fromApp?.Complete();
            OnClose();
        }

        protected virtual void OnOpen() { }

        protected virtual void OnClose() { }

        /// <summary>One message from the app, without its terminator.</summary>
        protected abstract void OnMessage(string message);

        protected void Send(string text)
        {
            if (IsConnected)
            {
                _toApp?.Feed(Encoding.UTF8.GetBytes(text));
            }
        }

        private async Task ReadLoop(LinkStream fromApp)
        {
            var pending = new StringBuilder();
            var buffer = new byte[1024];
            try
            {
                int len;
                while ((len = await fromApp.ReadAsync(buffer, 0, buffer.Length, CancellationToken.None)) > 0)
                {
                    pending.Append(Encoding.UTF8.GetString(buffer, 0, len));
                    string text = pending.ToString();
                    int index;
                    while ((index = text.IndexOf(_terminator, StringComparison.Ordinal)) >= 0)
                    {
                        string message = text.Substring(0, index);
                        text = text.Substring(index + _terminator.Length);
                        lock (this)
                        {
                            OnMessage(message);
                        }
                    }
                    pending.Clear().Append(text);
                }
            }
            catch (IOException)
            {
            }
        }

        /// <summary>One direction of the link: bytes written are read on the other side, in order.</summary>
        private class LinkStream : Stream
        {
            private readonly Channel<byte[]> _channel = Channel.CreateUnbounded<byte[]>();
            private byte[] _current = Array.Empty<byte>();
            private int _offset;
            private volatile bool _broken;

            public void Feed(byte[] data) => _channel.Writer.TryWrite(data);

            public void Complete() => _channel.Writer.TryComplete();

            public void Break()
            {
                _broken = true;
                _channel.Writer.TryComplete(new IOException("Bluetooth link lost"));
            }

            public override async Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                while (_offset >= _current.Length)
                {
                    try
                    {
                        if (!await _channel.Reader.WaitToReadAsync(cancellationToken))
                        {
                            return 0;
                        }
                    }
                    catch (ChannelClosedException e)
                    {
                        throw new IOException(e.Message);
                    }
                    catch (OperationCanceledException)
                    {
                        throw new TaskCanceledException();
                    }
                    if (_channel.Reader.TryRead(out var next))
                    {
                        _current = next;
                        _offset = 0;
                    }
                }
                int n = Math.Min(count, _current.Length - _offset);
                Array.Copy(_current, _offset, buffer, offset, n);
                _offset += n;
                return n;
            }

            public override int Read(byte[] buffer, int offset, int count) =>
                ReadAsync(buffer, offset, count, CancellationToken.None).GetAwaiter().GetResult();

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (_broken)
                {
                    throw new IOException("Bluetooth link lost");
                }
                var data = new byte[count];
                Array.Copy(buffer, offset, data, 0, count);
                Feed(data);
            }

            public override void Flush() { }
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
