/*
 * Per-platform services: storage path, version string, asynchronous thumbnail creation and
 * quitting.
 */
using System.Threading.Tasks;

namespace CaldaNo.Helpers
{
	public interface IPlatformTools
	{
		string GetStoragePath();
		string GetVersion();
		Task<bool> CreateThumbnail(string source, string destination, int width);
		void Quit();
	}
}
