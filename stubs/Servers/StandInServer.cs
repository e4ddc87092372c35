// Stand-in for a server the app reaches over HTTP: the base of the server stand-ins. It listens on 127.0.0.1 only,
// on a free port (Url), and answers each request with what Handle gives: a status and a reply, sent as JSON
// unless it is a string.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Servers
{
    public abstract class StandInServer : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        /// <summary>The address the server answers on, e.g. http://127.0.0.1:41234 (set by Start).</summary>
        public string Url { get; private set; }

        public void Start()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port;
            _listener.Prefixes.Add(Url + "/");
            _listener.Start();
            Task.Run(ServeAsync);
        }

        public void Dispose() => _listener.Close();

        /// <summary>Answers one request: method, path, Authorization header (or null) and body.</summary>
        protected abstract (int status, object reply) Handle(string method, string path, string authorization, string body);

        private async Task ServeAsync()
        {
            while (true)
            {
                HttpListenerContext context;
                try
                {
                    context = await _listener.GetContextAsync();
                }
                catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                {
                    return;
                }
                _ = Task.Run(() => Answer(context));
            }
        }

        private void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
            {
                body = reader.ReadToEnd();
            }
            var (status, reply) = Handle(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"], body);
            byte[] data = Encoding.UTF8.GetBytes(reply == null ? string.Empty : reply as string ?? JsonConvert.SerializeObject(reply));
            context.Response.StatusCode = status;
            context.Response.StatusDescription = status == 200 ? "OK" : "Error " + status;
            context.Response.ContentType = "application/json";
            context.Response.ContentLength64 = data.Length;
            context.Response.OutputStream.Write(data, 0, data.Length);
            context.Response.Close();
        }
    }
}
