/*
 * Contract for supplying file contents as a MemoryStream, either synchronously or as a Task.
 */
using System.Threading.Tasks;
using System.IO;

namespace JalvoRix.Shared
{
	public interface IFileHelperService
    {
		MemoryStream GetFileStream ();
		Task<MemoryStream> GetFileStreamAsync ();
    }
}
