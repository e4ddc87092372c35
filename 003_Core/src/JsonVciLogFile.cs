/*
 * Holds one log file's name and text contents, both starting as empty strings.
 */
namespace VehicleDiagnostics
{
    public class JsonVciLogFile
    {
        public string filename;
        public string filedata;
        
        public JsonVciLogFile()
        {
            filename = string.Empty;
            filedata = string.Empty;
        }
    }
}
