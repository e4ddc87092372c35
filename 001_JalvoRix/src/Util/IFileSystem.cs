using System.IO;
using System.Threading.Tasks;

namespace JalvoRix.Util
{
    public interface IFileSystem
    

    /**
     * <summary>This interface adds the native implementation specific IO functionality that
     * is not provided by Xamarin.Essentials.FileSystem</summary>
     */
    {
        string AppDataDirectory { get; }
        string CacheDirectory { get; }

        /// <summary>
        /// The caller receives the returned Stream and should dispose of it.
        /// </summary>
        Task<Stream> OpenAppPackageFileAsync(string fileName);
    }
}
