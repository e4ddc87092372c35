/*
 * Platform resource access: a base URL and image source, saving a MemoryStream, opening by content
 * type, mapping subdirectories locally.
 */
using System.IO;
using System.Threading.Tasks;

namespace JalvoRix.Model
{
    public interface IResources
    {
        string BaseUrl { get; }
        string ImageSource { get; }
        Task SaveAsync(string filename, string contentType, MemoryStream stream);
        Task<string> OpenAsync(string title, string contentType);
        string MapDirectoryToLocal(string subDirectory);
    }
}
