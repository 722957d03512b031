// Stand-in for TelneVia.Common's file system service: preset configurations beside the program and
// the recent configurations list, kept one path a line in a text file in the local storage folder.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using TelneVia.Common.Services.Interfaces;

namespace TelneVia.Common.Services
{
    public class FileSystemService : IFileSystemService
    {
        private const string RecentConfigurationsFileName = "RecentConfigurations.txt";

        private readonly ObservableCollection<string> recentConfigurationFiles = new ObservableCollection<string>();
        private string recentConfigurationsPath;

        public IList<string> GetPresetConfigurationFiles()
        {
            return Directory.GetFiles(AppContext.BaseDirectory, "*.cfg");
        }

        public IList<string> GetRecentConfigurationFiles(string localStoragePath)
        {
            recentConfigurationsPath = Path.Combine(localStoragePath, RecentConfigurationsFileName);
            recentConfigurationFiles.Clear();
            if (File.Exists(recentConfigurationsPath))
            {
                foreach (string path in File.ReadAllLines(recentConfigurationsPath))
                {
                    if (!string.IsNullOrWhiteSpace(path))
                    {
                        recentConfigurationFiles.Add(path);
                    }
                }
            }
            return recentConfigurationFiles;
        }

        public void AddRecentConfigurationFile(string path, int maxCount)
        {
            int index = recentConfigurationFiles.IndexOf(path);
            if (index >= 0)
            {
                recentConfigurationFiles.Move(index, 0);
            }
            else
            {
                recentConfigurationFiles.Insert(0, path);
            }
            while (recentConfigurationFiles.Count > maxCount)
            {
                recentConfigurationFiles.RemoveAt(recentConfigurationFiles.Count - 1);
            }
            Save();
        }

        public void ClearRecentConfigurationFiles()
        {
            recentConfigurationFiles.Clear();
            Save();
        }

        private void Save()
        {
            File.WriteAllLines(recentConfigurationsPath, recentConfigurationFiles);
        }
    }
}
