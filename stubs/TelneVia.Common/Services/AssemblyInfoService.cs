// Stand-in for TelneVia.Common's assembly information service: reads the entry assembly's attributes.
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using TelneVia.Common.Services.Interfaces;

namespace TelneVia.Common.Services
{
    public class AssemblyInfoService : IAssemblyInfoService
    {
        private static Assembly EntryAssembly => Assembly.GetEntryAssembly();

        public string GetEntryAssemblyTitle()
        {
            return EntryAssembly.GetCustomAttribute<AssemblyTitleAttribute>()?.Title;
        }

        public FileVersionInfo GetEntryAssemblyFileVersionInfo()
        {
            return FileVersionInfo.GetVersionInfo(EntryAssembly.Location);
        }

        public string GetLocalStoragePath()
        {
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                EntryAssembly.GetCustomAttribute<AssemblyCompanyAttribute>()?.Company ?? "",
                EntryAssembly.GetCustomAttribute<AssemblyProductAttribute>()?.Product ?? "");
            Directory.CreateDirectory(path);
            return path;
        }
    }
}
