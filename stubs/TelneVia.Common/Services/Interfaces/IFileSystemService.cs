// Stand-in for TelneVia.Common's file system service interface: preset and recent configuration files.
using System.Collections.Generic;

namespace TelneVia.Common.Services.Interfaces
{
    public interface IFileSystemService
    {
        /// <summary>
        /// Gets the full paths of the .cfg files beside the program.
        /// </summary>
        IList<string> GetPresetConfigurationFiles();

        /// <summary>
        /// Loads the recent configuration files kept in the given folder and returns the live list, newest first.
        /// </summary>
        IList<string> GetRecentConfigurationFiles(string localStoragePath);

        /// <summary>
        /// Puts the path at the top of the recent list, keeps at most maxCount entries and saves the list.
        /// </summary>
        void AddRecentConfigurationFile(string path, int maxCount);

        void ClearRecentConfigurationFiles();
    }
}
