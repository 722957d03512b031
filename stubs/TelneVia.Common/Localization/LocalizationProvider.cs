// Stand-in for TelneVia.Common's localization provider: looks keys up in the program's resources.
using System.Resources;

namespace TelneVia.Common.Localization
{
    public static class LocalizationProvider
    {
        /// <summary>
        /// The resources the keys are looked up in; the program sets it at startup.
        /// </summary>
        public static ResourceManager ResourceManager { get; set; }

        /// <summary>
        /// Gets the text for the key, or the key itself when there is none.
        /// </summary>
        public static string Localize(string key)
        {
            return ResourceManager?.GetString(key) ?? key;
        }
    }
}
