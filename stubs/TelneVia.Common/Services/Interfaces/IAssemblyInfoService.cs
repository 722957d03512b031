// Stand-in for TelneVia.Common's assembly information service interface.
using System.Diagnostics;

namespace TelneVia.Common.Services.Interfaces
{
    public interface IAssemblyInfoService
    {
        string GetEntryAssemblyTitle();

        FileVersionInfo GetEntryAssemblyFileVersionInfo();

        /// <summary>
        /// Gets the program's folder in the user's local application data (created when missing).
        /// </summary>
        string GetLocalStoragePath();
    }
}
