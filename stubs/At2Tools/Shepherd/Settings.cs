// Stand-in for At2Tools' application settings: the fixed values the program reads.
namespace At2Tools.Shepherd.Config
{
    public static class Settings
    {
        public static bool AllowDummyDevice { get; } = true;

        public static int MaxRecentConfigs { get; } = 10;

        public static string DefaultStoreDataFolder { get; } = "Data";

        public static bool DisposeWindows { get; } = true;
    }
}
