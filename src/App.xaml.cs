/*
 * Sets up the program at start: it points the localization lookup at the program's string
 * resources, creates one instance of each service and makes sure the local data folder exists. It
 * then opens the main window with a view model built from those services. The services stay in
 * properties, so MainWindow can read them through Application.Current and pass the same instances
 * to each window it opens.
 */
using At2Tools.Shepherd.Config;
using System.IO;
using System.Windows;
using TelneVia.Common.Localization;
using TelneVia.Common.Services;
using TelneVia.Common.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.Localization;
using TelneVia.UltrasonicEvalSoftware.Services;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.ViewModels;
using TelneVia.UltrasonicEvalSoftware.Views.Windows;

namespace TelneVia.UltrasonicEvalSoftware
{
    /// <summary>
    /// Starts the program: creates each service once and shows the main window.
    /// </summary>
    public partial class App : Application
    {
        #region Properties (Services)

        /// <summary>
        /// Each service is assigned once in OnStartup and is null until then; the setters are
        /// private, so only this class replaces them.
        /// </summary>
        public INotificationService NotificationService { get; private set; }
        public IDialogService DialogService { get; private set; }
        public IAssemblyInfoService AssemblyInfoService { get; private set; }
        public IFileSystemService FileSystemService { get; private set; }
        public IHelpService HelpService { get; private set; }
        public IDataCacheService DataCacheService { get; private set; }
        public ISessionService SessionService { get; private set; }
        public IPicoProgService PicoProgService { get; private set; }
        public IWizardNavigationService WizardNavigationService { get; private set; }

        #endregion

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            // This is set before any window is built, so the windows' string lookups use this
            // program's resources.
            LocalizationProvider.ResourceManager = Strings.ResourceManager;

            NotificationService = new NotificationService();
            DialogService = new DialogService();
            AssemblyInfoService = new AssemblyInfoService();
            FileSystemService = new FileSystemService();
            HelpService = new HelpService();
            DataCacheService = new DataCacheService();
            // Services that take other services are created after the ones they need; moving these
            // lines higher would pass null into their constructors.
            SessionService = new SessionService(NotificationService, DialogService);
            PicoProgService = new PicoProgService(NotificationService, DialogService, DataCacheService);
            WizardNavigationService = new WizardNavigationService();

            // CreateDirectory does nothing when the folder already exists, so this can run on
            // every start.
            Directory.CreateDirectory(Path.Combine(AssemblyInfoService.GetLocalStoragePath(), Settings.DefaultStoreDataFolder));

            // The main window's view model gets the same instances as the properties above, so it
            // shares their state with every tool window.
            MainWindow = new MainWindow(new MainWindowViewModel(PicoProgService, AssemblyInfoService, HelpService, FileSystemService,
                DataCacheService, SessionService, DialogService, NotificationService));
            MainWindow.Show();
        }
    }
}
