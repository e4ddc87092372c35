// Stand-in for the cloud upload endpoint CloudStorage talks to: PUT /<name> keeps the body (a session log or the
// VCI log files, as JSON) under its name; a second upload of a name replaces the first.
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Servers
{
    public class CloudServer : StandInServer
    {
        private readonly ConcurrentDictionary<string, string> _uploads = new ConcurrentDictionary<string, string>();

        /// <summary>What was uploaded, by name.</summary>
        public IReadOnlyDictionary<string, string> Uploads => _uploads;

        protected override (int status, object reply) Handle(string method, string path, string authorization, string body)
        {
            string name = path.TrimStart('/');
            if (method != "PUT" || name.Length == 0 || name.Contains('/'))
            {
                return (404, new { message = "Not found" });
            }
            _uploads[name] = body;
            return (200, null);
        }
    }
}
