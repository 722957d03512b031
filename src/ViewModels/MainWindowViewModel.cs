/*
 * View model for the main window: it exposes the result buffers of the connected device as
 * bindable collections, plus commands to load and save projects and configurations and to choose
 * where measurement data is logged. Every file command except clearing the recent list is enabled
 * only while DeviceInterface is non-null. OnDeviceChanged re-queries those commands, raises change
 * notifications for all result collections, and resets the log file to the default dated path. A
 * blank path passed to a command opens a dialog. Project and .ufc files go through SessionService,
 * and other configuration files go through PicoProgService.
 */
using At2Tools.Shepherd.Config;
using At2Tools.Shepherd.Logging;
using TelneVia.Common.Commands;
using TelneVia.Common.Converters;
using TelneVia.Common.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.Extensions.NotificationServiceExtensions;
using TelneVia.UltrasonicEvalSoftware.Localization;
using TelneVia.UltrasonicEvalSoftware.Models;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;
using TelneVia.Usb;
using static TelneVia.Usb.AS6031;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels
{
    public class MainWindowViewModel : PicoProgViewModelBase, IMainWindowViewModel
    {
        private NavigationContext activeContext;
        private bool showTofDetails;
        private string selectedPresetConfigurationFile;
        private string selectedRecentConfigurationFile;

        /// <summary>
        /// Backing fields for the command properties below. Each command is created on first access
        /// and then reused, so CanExecute notifications reach the same instance the view bound to.
        /// </summary>
        private DelegateCommand<string> loadProjectCommand;
        private DelegateCommand<string> saveProjectCommand;
        private DelegateCommand<string> loadConfigCommand;
        private DelegateCommand<string> saveConfigCommand;
        private DelegateCommand<string> saveConfigHexCommand;
        private DelegateCommand clearRecentConfigsCommand;
        private DelegateCommand<string> changeStoreDataFileCommand;
        private DelegateCommand setDefaultStoreDataFileCommand;
        private DelegateCommand openStoreDataFolderCommand;

        /// <summary>
        /// Joins the two base values with " v", so AppTitle "Eval" and AppVersion "1.0" give "Eval
        /// v1.0".
        /// </summary>
        public string Title => AppTitle + " v" + AppVersion;

        public NavigationContext ActiveContext
        {
            get { return activeContext; }
            set { SetProperty(ref activeContext, value); }
        }

        public bool ShowTofDetails
        {
            get { return showTofDetails; }
            set { SetProperty(ref showTofDetails, value); }
        }

        public string SelectedPresetConfigurationFile
        {
            get { return selectedPresetConfigurationFile; }
            set { SetProperty(ref selectedPresetConfigurationFile, value); }
        }

        public string SelectedRecentConfigurationFile
        {
            get { return selectedRecentConfigurationFile; }
            set { SetProperty(ref selectedRecentConfigurationFile, value); }
        }

        /// <summary>
        /// Asks FileSystemService again on every read; nothing is cached here.
        /// </summary>
        public IList<string> PresetConfigurationFiles => FileSystemService.GetPresetConfigurationFiles();

        /// <summary>
        /// Assigned once in the constructor from LocalStoragePath; the property always returns that
        /// same list instance.
        /// </summary>
        public IList<string> RecentConfigurationFiles { get; }

        /// <summary>
        /// Builds a new converter on each read and returns only the first four items of the
        /// TemperaturePauseTime enum. It returns null when the converter result is not an
        /// IEnumerable&lt;object&gt;.
        /// </summary>
        public IEnumerable<object> TemperaturePauseValues
        {
            get
            {
                IEnumerable<object> list = new EnumToItemsSourceConverter().Convert(typeof(TemperaturePauseTime), typeof(IEnumerable<object>), null, CultureInfo.InvariantCulture)
                        as IEnumerable<object>;

                if(list != null)
                    return list.Take(4);

                return null;
            }
        }
        /// <summary>
        /// The first two entries of the amplitude buffer, or null when no device is connected.
        /// </summary>
        public IEnumerable<FDBItem> AmplitudeResultItems => DeviceInterface?.FrontendDataBufferAM.Data.Take(2);
        /// <summary>
        /// The first four TOF entries are the summary results; entries after them feed
        /// TofDetailResultItems.
        /// </summary>
        public IEnumerable<FDBItem> TofResultItems => DeviceInterface?.FrontendDataBufferTOF.Data.Take(4);
        /// <summary>
        /// Skips the four summary entries and splits the rest by Tag: 0 is up, 1 is down and 2 is
        /// diff. It pairs them by position, so tags [0,1,2,0,1,2] give two items, each holding the
        /// n-th up, down and diff. The item count equals the number of ups, and ElementAt throws if
        /// there are fewer downs or diffs than ups.
        /// </summary>
        public IEnumerable<TofDetailResultItem> TofDetailResultItems
        {
            get
            {
                if(DeviceInterface != null)
                {
                    IEnumerable<FDBItem> source = DeviceInterface.FrontendDataBufferTOF.Data.Skip(4);
                    IEnumerable<FDBItem> ups = source.Where(i => i.Tag == 0);
                    IEnumerable<FDBItem> downs = source.Where(i => i.Tag == 1);
                    IEnumerable<FDBItem> diffs = source.Where(i => i.Tag == 2);
                    IList<TofDetailResultItem> items = new List<TofDetailResultItem>();

                    for(int i = 0; i < ups.Count(); i++)
                    {
                        items.Add(new TofDetailResultItem
                        {
                            Up = ups.ElementAt(i),
                            Down = downs.ElementAt(i),
                            Diff = diffs.ElementAt(i)
                        });
                    }

                    // Returned as a filled list rather than a deferred query, so the view gets a
                    // fixed snapshot.
                    return items;
                }

                return null;
            }
        }
        /// <summary>
        /// The temperature views filter the TM2W buffers by Tag: 1 selects task 1 and 2 selects
        /// task 2. Raw entries are FDBItemUint, while calculated entries are FDBItem. The queries
        /// are deferred and read the buffer each time they are enumerated.
        /// </summary>
        public IEnumerable<FDBItemUint> TemperatureTask1RawResultItems => DeviceInterface?.FrontendDataBufferTM2W.RawData.Where(i => i.Tag == 1);
        public IEnumerable<FDBItemUint> TemperatureTask2RawResultItems => DeviceInterface?.FrontendDataBufferTM2W.RawData.Where(i => i.Tag == 2);
        public IEnumerable<FDBItem> TemperatureTask1CalculatedResultItems => DeviceInterface?.FrontendDataBufferTM2W.CalculatedData.Where(i => i.Tag == 1);
        public IEnumerable<FDBItem> TemperatureTask2CalculatedResultItems => DeviceInterface?.FrontendDataBufferTM2W.CalculatedData.Where(i => i.Tag == 2);

        /// <summary>
        /// CanExecute checks only that a device is present; the path argument is ignored by the
        /// predicate.
        /// </summary>
        public DelegateCommand<string> LoadProjectCommand => loadProjectCommand ?? (loadProjectCommand = new DelegateCommand<string>(ExecuteLoadProjectCommand, path => DeviceInterface != null));
        public DelegateCommand<string> SaveProjectCommand => saveProjectCommand ?? (saveProjectCommand = new DelegateCommand<string>(ExecuteSaveProjectCommand, path => DeviceInterface != null));
        public DelegateCommand<string> LoadConfigCommand => loadConfigCommand ?? (loadConfigCommand = new DelegateCommand<string>(ExecuteLoadConfigCommand, path => DeviceInterface != null));
        public DelegateCommand<string> SaveConfigCommand => saveConfigCommand ?? (saveConfigCommand = new DelegateCommand<string>(ExecuteSaveConfigCommand, path => DeviceInterface != null));
        public DelegateCommand<string> SaveConfigHexCommand => saveConfigHexCommand ?? (saveConfigHexCommand = new DelegateCommand<string>(ExecuteSaveConfigHexCommand, path => DeviceInterface != null));
        /// <summary>
        /// Has no CanExecute predicate, so it stays enabled with or without a device.
        /// </summary>
        public DelegateCommand ClearRecentConfigsCommand => clearRecentConfigsCommand ?? (clearRecentConfigsCommand = new DelegateCommand(() => FileSystemService.ClearRecentConfigurationFiles()));
        public DelegateCommand<string> ChangeStoreDataFileCommand => changeStoreDataFileCommand ?? (changeStoreDataFileCommand = new DelegateCommand<string>(ExecuteChangeStoreDataFileCommand, path => DeviceInterface != null));
        public DelegateCommand SetDefaultStoreDataFileCommand => setDefaultStoreDataFileCommand ?? (setDefaultStoreDataFileCommand = new DelegateCommand(ExecuteSetDefaultStoreDataFileCommand, () => DeviceInterface != null));
        /// <summary>
        /// Also requires a logger with a non-blank Path, since the command opens that file's
        /// folder.
        /// </summary>
        public DelegateCommand OpenStoreDataFolderCommand => openStoreDataFolderCommand ?? (openStoreDataFolderCommand = new DelegateCommand(ExecuteOpenStoreDataFolderCommand, () => DeviceInterface != null && DeviceInterface.Logger != null && !string.IsNullOrWhiteSpace(DeviceInterface.Logger.Path)));

        /// <summary>
        /// Injected services, set only in the constructor.
        /// </summary>
        protected IFileSystemService FileSystemService { get; private set; }
        protected IDataCacheService DataCacheService { get; private set; }
        protected ISessionService SessionService { get; private set; }
        protected IDialogService DialogService { get; private set; }
        protected INotificationService NotificationService { get; private set; }

        public MainWindowViewModel(IPicoProgService picoProgService, IAssemblyInfoService assemblyInfoService, IHelpService helpService, IFileSystemService fileSystemService, IDataCacheService dataCacheService,
                                   ISessionService sessionService, IDialogService dialogService, INotificationService notificationService)
            : base(picoProgService, assemblyInfoService, helpService)
        {
            FileSystemService = fileSystemService;
            DataCacheService = dataCacheService;
            SessionService = sessionService;
            DialogService = dialogService;
            NotificationService = notificationService;

            // Initialize runs once, before the recent configuration list is read.
            PicoProgService.Initialize();

            RecentConfigurationFiles = FileSystemService.GetRecentConfigurationFiles(LocalStoragePath);
        }

        /// <summary>
        /// Device switches change which commands are usable and which buffers the result properties
        /// read, so both are refreshed here after the base handler runs.
        /// </summary>
        protected override void OnDeviceChanged(object sender, EventArgs e)
        {
            base.OnDeviceChanged(sender, e);

            // All commands whose predicates read DeviceInterface are re-queried.
            // ClearRecentConfigsCommand does not depend on the device, so it is not re-queried.
            LoadProjectCommand.RaiseCanExecuteChangedDispatched();
            SaveProjectCommand.RaiseCanExecuteChangedDispatched();
            LoadConfigCommand.RaiseCanExecuteChangedDispatched();
            SaveConfigCommand.RaiseCanExecuteChangedDispatched();
            SaveConfigHexCommand.RaiseCanExecuteChangedDispatched();
            ChangeStoreDataFileCommand.RaiseCanExecuteChangedDispatched();
            SetDefaultStoreDataFileCommand.RaiseCanExecuteChangedDispatched();
            OpenStoreDataFolderCommand.RaiseCanExecuteChangedDispatched();

            // These strings must match the property names exactly; a renamed property would
            // otherwise stop refreshing in the view.
            OnPropertyChanged("TofResultItems");
            OnPropertyChanged("TofDetailResultItems");
            OnPropertyChanged("AmplitudeResultItems");
            OnPropertyChanged("TemperatureTask1RawResultItems");
            OnPropertyChanged("TemperatureTask2RawResultItems");
            OnPropertyChanged("TemperatureTask1CalculatedResultItems");
            OnPropertyChanged("TemperatureTask2CalculatedResultItems");

            // Points the logger at the dated default file for the new device. This does nothing if
            // there is no device, no logger or no default folder.
            ExecuteSetDefaultStoreDataFileCommand();

            if(DeviceInterface != null && DeviceInterface.Logger != null)
            {
                // Set after the path so every new device logs with the TOF flag on and with a
                // point, not a comma, as decimal separator.
                DeviceInterface.Logger.TOF = true;
                DeviceInterface.Logger.UseCommaAsDecimalSeparator = false;
            }
        }
        /// <summary>
        /// LoadAll returns a nullable result. True refreshes the monitored memory items and custom
        /// flags from the loaded project, false shows an error, and null does neither.
        /// </summary>
        private void ExecuteLoadProjectCommand(string path)
        {
            if(DeviceInterface != null)
            {
                // A blank parameter opens the dialog; a blank dialog result then skips loading.
                if(string.IsNullOrWhiteSpace(path))
                    path = DialogService.OpenFile(Strings.DialogLoadProjectTitle, Strings.DialogLoadProjectFilter);

                if(!string.IsNullOrWhiteSpace(path))
                {
                    bool? result = SessionService.LoadAll(DeviceInterface, path);

                    if(result == true)
                    {
                        UpdateMonitoredMemoryItems();
                        UpdateMonitoredCustomFlags();
                    }
                    else if(result == false)
                        NotificationService.Error(Strings.ErrorSessionLoadMessage, Strings.ErrorSessionLoadTitle);
                }
            }
        }
        /// <summary>
        /// The dialog suggests the .ufc extension. An error is shown only when SaveAll returns
        /// false.
        /// </summary>
        private void ExecuteSaveProjectCommand(string path)
        {
            if(DeviceInterface != null)
            {
                if(string.IsNullOrWhiteSpace(path))
                    path = DialogService.SaveFileAs(Strings.DialogSaveProjectTitle, Strings.DialogSaveProjectFilter, "ufc");

                if(!string.IsNullOrWhiteSpace(path) && !SessionService.SaveAll(DeviceInterface, path))
                    NotificationService.Error(Strings.ErrorSessionSaveMessage, Strings.ErrorSessionSaveTitle);
            }
        }
        /// <summary>
        /// Loads only a file that exists. A missing file shows an error with the path formatted
        /// into the message.
        /// </summary>
        private void ExecuteLoadConfigCommand(string path)
        {
            if(DeviceInterface != null)
            {
                if(string.IsNullOrWhiteSpace(path))
                    path = DialogService.OpenFile(Strings.DialogLoadConfigTitle, Strings.DialogLoadConfigFilter);

                if(!string.IsNullOrWhiteSpace(path))
                {
                    if(File.Exists(path))
                    {
                        FileInfo file = new FileInfo(path);

                        // The extension comparison is exact, so only lowercase .ufc is loaded
                        // through SessionService; every other extension goes to PicoProgService.
                        if(file.Extension == ".ufc")
                        {
                            bool? result = SessionService.LoadConfig(DeviceInterface, path);

                            // Only an explicit false is reported; a null result shows nothing.
                            if(result == false)
                                NotificationService.Error(Strings.ErrorSessionLoadMessage, Strings.ErrorSessionLoadTitle);
                        }
                        else
                        {
                            // USB-specific exceptions are caught first so they get their own
                            // notification; anything else is logged and reported generically.
                            try
                            {
                                PicoProgService.LoadConfig(path);
                            }
                            catch(TelneViaUsbException usbEx)
                            {
                                Log.Exception(usbEx);
                                NotificationService.UsbException(usbEx, "Error");
                            }
                            catch(Exception ex)
                            {
                                Log.Exception(ex);
                                NotificationService.Exception(ex, "", "", "Error");
                            }
                        }

                        // Added to the recent list after either load branch has run, passing
                        // Settings.MaxRecentConfigs.
                        FileSystemService.AddRecentConfigurationFile(path, Settings.MaxRecentConfigs);
                    }
                    else
                        NotificationService.Error(string.Format(Strings.ErrorFileNotFoundMessage, path), Strings.ErrorFileNotFoundTitle);
                }
            }
        }
        /// <summary>
        /// The dialog suggests .ufc. The path enters the recent list only when SaveConfig succeeds.
        /// </summary>
        private void ExecuteSaveConfigCommand(string path)
        {
            if(DeviceInterface != null)
            {
                if(string.IsNullOrWhiteSpace(path))
                    path = DialogService.SaveFileAs(Strings.DialogSaveConfigTitle, Strings.DialogSaveConfigFilter, "ufc");

                if(!string.IsNullOrWhiteSpace(path))
                {
                    if(!SessionService.SaveConfig(DeviceInterface, path))
                        NotificationService.Error(Strings.ErrorSessionSaveMessage, Strings.ErrorSessionSaveTitle);
                    else
                        FileSystemService.AddRecentConfigurationFile(path, Settings.MaxRecentConfigs);
                }
            }
        }
        /// <summary>
        /// Writes the legacy .cfg format straight through DeviceInterface.
        /// </summary>
        private void ExecuteSaveConfigHexCommand(string path)
        {
            if(DeviceInterface != null)
            {
                if(string.IsNullOrWhiteSpace(path))
                    path = DialogService.SaveFileAs(Strings.DialogSaveConfigTitle, Strings.DialogSaveConfigHexFilter, "cfg");

                if(!string.IsNullOrWhiteSpace(path))
                {
                    try
                    {
                        DeviceInterface.SaveConfigAsLegacyCfg(path);

                        // Reached only if the save threw nothing, so failed saves are not recorded
                        // as recent.
                        FileSystemService.AddRecentConfigurationFile(path, Settings.MaxRecentConfigs);
                    }
                    catch(TelneViaUsbException usbEx)
                    {
                        Log.Exception(usbEx);
                        NotificationService.UsbException(usbEx, "Error");
                    }
                    catch(Exception ex)
                    {
                        Log.Exception(ex);
                        NotificationService.Exception(ex, "", "", "Error");
                    }
                }
            }
        }
        /// <summary>
        /// The parameter only preselects the dialog; the dialog is always shown. For
        /// "C:\data\run.csv" with C:\data present, the dialog opens in C:\data with run.csv as the
        /// name. If the folder is absent, only the name is preselected.
        /// </summary>
        private void ExecuteChangeStoreDataFileCommand(string path)
        {
            if(DeviceInterface != null && DeviceInterface.Logger != null)
            {
                string initialDirectory = "";
                string initialFileName = "";

                if(!string.IsNullOrWhiteSpace(path))
                {
                    FileInfo file = new FileInfo(path);

                    if(file.Exists || Directory.Exists(file.DirectoryName))
                        initialDirectory = file.DirectoryName;

                    initialFileName = file.Name;
                }

                path = DialogService.SaveFileAs(Strings.DialogStoreDataChangeFileTitle, Strings.DialogStoreDataChangeFileFilter, "csv", initialDirectory, initialFileName, false);

                // Cancelling the dialog leaves the logger path unchanged.
                if(!string.IsNullOrWhiteSpace(path))
                {
                    DeviceInterface.Logger.Path = path;
                    // The path is now non-blank, so the open-folder command may become enabled.
                    OpenStoreDataFolderCommand.RaiseCanExecuteChanged();
                }
            }
        }
        /// <summary>
        /// Sets the logger path to LocalStoragePath, then Settings.DefaultStoreDataFolder, then a
        /// file named year_month_day plus "_data.csv". The folder is not created: if it does not
        /// exist, the previous path stays. Exceptions are only logged, because this also runs on
        /// every device change.
        /// </summary>
        private void ExecuteSetDefaultStoreDataFileCommand()
        {
            if(DeviceInterface != null && DeviceInterface.Logger != null)
            {
                try
                {
                    DirectoryInfo defaultDir = new DirectoryInfo(Path.Combine(LocalStoragePath, Settings.DefaultStoreDataFolder));

                    if(defaultDir.Exists)
                    {
                        string dateTimeString = DateTime.Now.ToString("yyyy_MM_dd");
                        DeviceInterface.Logger.Path = Path.Combine(defaultDir.FullName, dateTimeString + "_data.csv");

                        OpenStoreDataFolderCommand.RaiseCanExecuteChanged();
                    }
                }
                catch(Exception ex)
                {
                    Log.Exception(ex);
                }
            }
        }
        /// <summary>
        /// Opens the folder containing the current log file.
        /// </summary>
        private void ExecuteOpenStoreDataFolderCommand()
        {
            if(DeviceInterface != null && DeviceInterface.Logger != null)
            {
                try
                {
                    string logFilePath = DeviceInterface.Logger.Path;

                    if(!string.IsNullOrWhiteSpace(logFilePath))
                    {
                        FileInfo logFile = new FileInfo(logFilePath);
                        // UseShellExecute lets the shell open a directory path in the file
                        // manager. Any failure, such as a missing folder, is only logged.
                        Process.Start(new ProcessStartInfo(logFile.DirectoryName) { UseShellExecute = true });
                    }
                }
                catch(Exception ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        /// <summary>
        /// One row of TOF detail results: the matching up, down and diff entries at the same
        /// position. The setters are internal, so only this assembly fills them.
        /// </summary>
        public class TofDetailResultItem
        {
            public FDBItem Up { get; internal set; }
            public FDBItem Down { get; internal set; }
            public FDBItem Diff { get; internal set; }
        }
    }
}
