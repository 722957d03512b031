// Stand-in for At2Tools' path helpers: files beside the program and pack Uris of WPF resources.
using System;
using System.IO;
using System.Reflection;

namespace At2Tools.Common.Utilities
{
    public static class Utils
    {
        /// <summary>
        /// Gets the full path of a file given relative to the program's folder.
        /// </summary>
        public static string getAbsolutePathFromRelative(string relPath)
        {
            return Path.Combine(AppContext.BaseDirectory, relPath);
        }

        /// <summary>
        /// Gets the pack Uri of a resource in the given assembly (null: the entry assembly).
        /// The absolute form needs the pack scheme, which WPF registers when it loads.
        /// </summary>
        public static Uri getAbsoluteResourceUri(string path, bool relative, string assemblyName)
        {
            string uri = $"/{assemblyName ?? Assembly.GetEntryAssembly().GetName().Name};component/{path}";
            return relative ? new Uri(uri, UriKind.Relative) : new Uri("pack://application:,,," + uri);
        }
    }
}
