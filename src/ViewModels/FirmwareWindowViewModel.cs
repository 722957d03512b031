/*
 * Manages the user-code and user-data firmware images of a connected device: loading them from
 * files, compiling assembler source, downloading, verifying, erasing and recalling them, saving
 * them, copying the configuration register, and loading and saving custom flag sets. Each command
 * is created lazily. Most commands are enabled only while DeviceInterface is present, and some
 * also require that no measurement is running and that the device is not a dummy. Device-change
 * and measurement-state events from the base class re-evaluate those conditions. Most handlers
 * wrap the device calls in a try block that logs the error and reports TelneViaUsbException
 * separately from other exceptions. Data downloads first check the firmware configuration and may
 * ask the user to confirm, and a combined download can be followed by a system reset and a
 * measurement start.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Windows;
using At2Tools.Shepherd.Logging;
using TelneVia.Common.Commands;
using TelneVia.Common.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.Extensions.NotificationServiceExtensions;
using TelneVia.UltrasonicEvalSoftware.Localization;
using TelneVia.UltrasonicEvalSoftware.Models;
using TelneVia.UltrasonicEvalSoftware.Properties;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;
using TelneVia.Usb;
using static TelneVia.Usb.AS6031;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels
{
    /// <summary>
    /// DeviceInterface, IsMeasuring, IsDummy, SystemResetCommand, StartMeasurementCommand,
    /// MonitoredCustomFlags, LocalStoragePath and DefaultMeasurementTimerMode come from
    /// PicoProgViewModelBase; this class only layers firmware commands on top of them.
    /// </summary>
    public class FirmwareWindowViewModel : PicoProgViewModelBase, IFirmwareWindowViewModel
    {
        /// <summary>
        /// These file paths are set only after a load, save or compile has gone through. Setting
        /// them goes through SetProperty, so a bound view sees each change.
        /// </summary>
        private string currentUserCodeFile;
        private string currentFirmwareDataFile;
        private string currentCustomFlagsFile;
        /// <summary>
        /// Read only at the end of ExecuteDownloadCodeAndDataCommand, where it decides whether a
        /// reset and a measurement start follow a download that completed.
        /// </summary>
        private bool resetAndStartAfterDownload;
        private bool lockAfterDownload;

        /// <summary>
        /// Backing fields for the command properties below. Each getter creates its command once
        /// through ??, so later reads return the same instance and RaiseCanExecuteChanged reaches
        /// whatever the view bound to.
        /// </summary>
        private DelegateCommand verifyFirmwareCommand;
        private DelegateCommand eraseFirmwareCommand;
        private DelegateCommand recallFirmwareCommand;
        private DelegateCommand<string> loadUserCodeFromFileCommand;
        private DelegateCommand<string> loadUserDataFromFileCommand;
        private DelegateCommand<string> saveUserDataToFileCommand;
        private DelegateCommand<string> saveUserDataToHexFileCommand;
        private DelegateCommand downloadCodeCommand;
        private DelegateCommand downloadDataCommand;
        private DelegateCommand<bool> downloadCodeAndDataCommand;
        private DelegateCommand resetAndStartMeasurementCommand;
        private DelegateCommand readFromConfigurationRegisterCommand;
        private DelegateCommand writeToConfigurationRegisterCommand;
        private DelegateCommand setBooloaderReleaseCodeCommand;
        private DelegateCommand reloadFirmwareDataCommand;
        private DelegateCommand<string> compileFirmwareCommand;
        private DelegateCommand openAssemblerHelpCommand;
        private DelegateCommand removeAllCustomFlagsCommand;
        private DelegateCommand<string> loadCustomFlagsFromFileCommand;
        private DelegateCommand<string> saveCustomFlagsToFileCommand;

        /// <summary>
        /// File name under LocalStoragePath where the embedded help resource is written the first
        /// time help is opened.
        /// </summary>
        private const string assemblerHelpFilename = "UFC_Assembler.chm";

        public string CurrentUserCodeFile
        {
            get => currentUserCodeFile;
            set => SetProperty(ref currentUserCodeFile, value);
        }

        public string CurrentFirmwareDataFile
        {
            get => currentFirmwareDataFile;
            set => SetProperty(ref currentFirmwareDataFile, value);
        }

        public string CurrentCustomFlagsFile
        {
            get => currentCustomFlagsFile;
            set => SetProperty(ref currentCustomFlagsFile, value);
        }

        public bool ResetAndStartAfterDownload
        {
            get => resetAndStartAfterDownload;
            set => SetProperty(ref resetAndStartAfterDownload, value);
        }

        public bool LockAfterDownload
        {
            get => lockAfterDownload;
            set => SetProperty(ref lockAfterDownload, value);
        }

        /// <summary>
        /// Verify needs only a device and an idle measurement, so unlike erase and recall it stays
        /// available for a dummy device.
        /// </summary>
        public DelegateCommand VerifyFirmwareCommand => verifyFirmwareCommand ?? (verifyFirmwareCommand = new DelegateCommand(ExecuteVerifyFirmwareCommand, () => DeviceInterface != null && !IsMeasuring));
        public DelegateCommand EraseFirmwareCommand => eraseFirmwareCommand ?? (eraseFirmwareCommand = new DelegateCommand(ExecuteEraseFirmwareCommand, () => DeviceInterface != null && !IsMeasuring && !IsDummy));
        public DelegateCommand RecallFirmwareCommand => recallFirmwareCommand ?? (recallFirmwareCommand = new DelegateCommand(ExecuteRecallFirmwareCommand, () => DeviceInterface != null && !IsMeasuring && !IsDummy));
        /// <summary>
        /// The predicate checks File.Exists on the command parameter, so a null or missing path
        /// disables the command. The handler checks again because the file can disappear between
        /// evaluation and execution.
        /// </summary>
        public DelegateCommand<string> LoadUserCodeFromFileCommand => loadUserCodeFromFileCommand ?? (loadUserCodeFromFileCommand = new DelegateCommand<string>(ExecuteLoadUserCodeFromFileCommand, (path) => File.Exists(path) && DeviceInterface != null));
        public DelegateCommand<string> LoadUserDataFromFileCommand => loadUserDataFromFileCommand ?? (loadUserDataFromFileCommand = new DelegateCommand<string>(ExecuteLoadUserDataFromFileCommand, (path) => File.Exists(path) && DeviceInterface != null));
        /// <summary>
        /// Saving needs only a device. The path parameter is not inspected here; the handler
        /// ignores null or whitespace paths.
        /// </summary>
        public DelegateCommand<string> SaveUserDataToFileCommand => saveUserDataToFileCommand ?? (saveUserDataToFileCommand = new DelegateCommand<string>(ExecuteSaveUserDataToFileCommand, (path) => DeviceInterface != null));
        public DelegateCommand<string> SaveUserDataToHexFileCommand => saveUserDataToHexFileCommand ?? (saveUserDataToHexFileCommand = new DelegateCommand<string>(ExecuteSaveUserDataToHexFileCommand, (path) => DeviceInterface != null));
        /// <summary>
        /// The &amp;&amp; chain tests DeviceInterface for null before it reads
        /// Firmware.CodeUser.Data.Count, which avoids a null dereference. With an empty image
        /// (Count 0) the command stays disabled until code is loaded or compiled.
        /// </summary>
        public DelegateCommand DownloadCodeCommand => downloadCodeCommand ?? (downloadCodeCommand = new DelegateCommand(ExecuteDownloadCodeCommand, () => DeviceInterface != null && !IsMeasuring && !IsDummy && DeviceInterface.Firmware.CodeUser.Data.Count > 0));
        public DelegateCommand DownloadDataCommand => downloadDataCommand ?? (downloadDataCommand = new DelegateCommand(ExecuteDownloadDataCommand, () => DeviceInterface != null && !IsMeasuring && !IsDummy && DeviceInterface.Firmware.DataUser.Data.Count > 0));
        /// <summary>
        /// Both the code image and the data image must be non-empty. An empty data image alone, for
        /// example, keeps the combined download disabled even when code is loaded.
        /// </summary>
        public DelegateCommand<bool> DownloadCodeAndDataCommand => downloadCodeAndDataCommand ?? (downloadCodeAndDataCommand = new DelegateCommand<bool>(ExecuteDownloadCodeAndDataCommand, (bool lockFirmware) => DeviceInterface != null && !IsMeasuring && !IsDummy && DeviceInterface.Firmware.CodeUser.Data.Count > 0 && DeviceInterface.Firmware.DataUser.Data.Count > 0));
        /// <summary>
        /// ResetAndStartAfterDownload also calls CanExecute on this command, so the same condition
        /// (device present, not measuring) gates the automatic start after a download.
        /// </summary>
        public DelegateCommand ResetAndStartMeasurementCommand => resetAndStartMeasurementCommand ?? (resetAndStartMeasurementCommand = new DelegateCommand(ExecuteResetAndStartMeasurementCommand, () => DeviceInterface != null && !IsMeasuring));
        /// <summary>
        /// Register copy, release code and flag commands have no IsMeasuring or IsDummy condition,
        /// so they stay enabled during a measurement.
        /// </summary>
        public DelegateCommand ReadFromConfigurationRegisterCommand => readFromConfigurationRegisterCommand ?? (readFromConfigurationRegisterCommand = new DelegateCommand(ExecuteReadFromConfigurationRegisterCommand, () => DeviceInterface != null));
        public DelegateCommand WriteToConfigurationRegisterCommand => writeToConfigurationRegisterCommand ?? (writeToConfigurationRegisterCommand = new DelegateCommand(ExecuteWriteToConfigurationRegisterCommand, () => DeviceInterface != null));
        public DelegateCommand SetBooloaderReleaseCodeCommand => setBooloaderReleaseCodeCommand ?? (setBooloaderReleaseCodeCommand = new DelegateCommand(ExecuteSetBooloaderReleaseCodeCommand, () => DeviceInterface != null));
        public DelegateCommand ReloadFirmwareDataCommand => reloadFirmwareDataCommand ?? (reloadFirmwareDataCommand = new DelegateCommand(ExecuteReloadFirmwareDataCommand, () => DeviceInterface != null && !IsMeasuring && !IsDummy));
        /// <summary>
        /// Compile, assembler help and remove-all-flags have no predicate and are always enabled.
        /// Compiling works without a device; in that case it only produces the hex file.
        /// </summary>
        public DelegateCommand<string> CompileFirmwareCommand => compileFirmwareCommand ?? (compileFirmwareCommand = new DelegateCommand<string>(ExecuteCompileFirmwareCommand));
        public DelegateCommand OpenAssemblerHelpCommand => openAssemblerHelpCommand ?? (openAssemblerHelpCommand = new DelegateCommand(ExecuteOpenAssemblerHelpCommand));
        public DelegateCommand RemoveAllCustomFlagsCommand => removeAllCustomFlagsCommand ?? (removeAllCustomFlagsCommand = new DelegateCommand(ExecuteRemoveAllCustomFlagsCommand));
        public DelegateCommand<string> LoadCustomFlagsFromFileCommand => loadCustomFlagsFromFileCommand ?? (loadCustomFlagsFromFileCommand = new DelegateCommand<string>(ExecuteLoadCustomFlagsFromFileCommand, (path) => File.Exists(path) && DeviceInterface != null));
        public DelegateCommand<string> SaveCustomFlagsToFileCommand => saveCustomFlagsToFileCommand ?? (saveCustomFlagsToFileCommand = new DelegateCommand<string>(ExecuteSaveCustomFlagsToFileCommand, (path) => DeviceInterface != null));

        /// <summary>
        /// Services injected through the constructor, used for session files, user notifications
        /// and confirmation dialogs respectively.
        /// </summary>
        protected ISessionService SessionService { get; private set; }
        protected INotificationService NotificationService { get; private set; }
        protected IDialogService DialogService { get; private set; }

        public FirmwareWindowViewModel(IPicoProgService picoProgService,
            IAssemblyInfoService assemblyInfoService,
            IHelpService helpService,
            ISessionService sessionService,
            INotificationService notificationService,
            IDialogService dialogService) :
                base(picoProgService,
                    assemblyInfoService,
                    helpService)
        {
            SessionService = sessionService;
            NotificationService = notificationService;
            DialogService = dialogService;

            // Reading these properties here creates the commands, and the direct raise publishes
            // their initial state. It also assumes the constructor runs where direct raising is
            // valid.
            DownloadCodeCommand.RaiseCanExecuteChanged();
            DownloadDataCommand.RaiseCanExecuteChanged();
            DownloadCodeAndDataCommand.RaiseCanExecuteChanged();
            ResetAndStartMeasurementCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Runs when the base class reports a different device, including a disconnect, where
        /// DeviceInterface becomes null and the null-conditional skips the reload.
        /// </summary>
        protected override void OnDeviceChanged(object sender, EventArgs e)
        {
            base.OnDeviceChanged(sender, e);

            // The new device's firmware images are reloaded before any predicates are
            // re-evaluated, because the download predicates read Data.Count from these images.
            DeviceInterface?.Firmware.Reload();

            // Every command with a predicate that reads DeviceInterface is re-evaluated here,
            // through the Dispatched variant rather than the direct raise used in the command
            // handlers.
            DownloadCodeCommand.RaiseCanExecuteChangedDispatched();
            DownloadDataCommand.RaiseCanExecuteChangedDispatched();
            DownloadCodeAndDataCommand.RaiseCanExecuteChangedDispatched();
            ResetAndStartMeasurementCommand.RaiseCanExecuteChangedDispatched();
            EraseFirmwareCommand.RaiseCanExecuteChangedDispatched();

            LoadUserCodeFromFileCommand.RaiseCanExecuteChangedDispatched();
            LoadUserDataFromFileCommand.RaiseCanExecuteChangedDispatched();
            SaveUserDataToFileCommand.RaiseCanExecuteChangedDispatched();
            SaveUserDataToHexFileCommand.RaiseCanExecuteChangedDispatched();

            RecallFirmwareCommand.RaiseCanExecuteChangedDispatched();
            VerifyFirmwareCommand.RaiseCanExecuteChangedDispatched();
            CompileFirmwareCommand.RaiseCanExecuteChangedDispatched();

            ReadFromConfigurationRegisterCommand.RaiseCanExecuteChangedDispatched();
            ReloadFirmwareDataCommand.RaiseCanExecuteChangedDispatched();
            SetBooloaderReleaseCodeCommand.RaiseCanExecuteChangedDispatched();
            WriteToConfigurationRegisterCommand.RaiseCanExecuteChangedDispatched();

            LoadCustomFlagsFromFileCommand.RaiseCanExecuteChangedDispatched();
            SaveCustomFlagsToFileCommand.RaiseCanExecuteChangedDispatched();
        }

        /// <summary>
        /// Only the commands whose predicates read IsMeasuring are re-raised here. The others do
        /// not depend on the measurement state, so a state change cannot alter their result.
        /// </summary>
        protected override void OnMeasurementStateChanged(object sender, EventArgs e)
        {
            base.OnMeasurementStateChanged(sender, e);

            DownloadCodeCommand.RaiseCanExecuteChangedDispatched();
            DownloadDataCommand.RaiseCanExecuteChangedDispatched();
            DownloadCodeAndDataCommand.RaiseCanExecuteChangedDispatched();
            ResetAndStartMeasurementCommand.RaiseCanExecuteChangedDispatched();
            EraseFirmwareCommand.RaiseCanExecuteChangedDispatched();
            RecallFirmwareCommand.RaiseCanExecuteChangedDispatched();
            ReloadFirmwareDataCommand.RaiseCanExecuteChangedDispatched();
            VerifyFirmwareCommand.RaiseCanExecuteChangedDispatched();
        }

        private void ExecuteVerifyFirmwareCommand()
        {
            try
            {
                // Nothing is returned or shown on success; only a thrown exception produces user
                // feedback, through the catch blocks.
                DeviceInterface.Firmware.VerifyFirmware();
            }
            catch (TelneViaUsbException usbException)
            {
                Log.Exception(usbException);
                NotificationService.UsbException(usbException, "Error");
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
                NotificationService.Exception(exception, "", "", "Error");
            }
        }

        private void ExecuteEraseFirmwareCommand()
        {
            try
            {
                // If EraseFirmware throws, the raises below are skipped and the commands keep
                // their previous enabled state.
                DeviceInterface.Firmware.EraseFirmware();

                // Erasing can change the image contents that the download predicates count, so
                // those three commands are re-evaluated right away.
                DownloadCodeCommand.RaiseCanExecuteChanged();
                DownloadDataCommand.RaiseCanExecuteChanged();
                DownloadCodeAndDataCommand.RaiseCanExecuteChanged();
            }
            catch (TelneViaUsbException usbException)
            {
                Log.Exception(usbException);
                NotificationService.UsbException(usbException, "Error");
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
                NotificationService.Exception(exception, "", "", "Error");
            }
        }

        private void ExecuteRecallFirmwareCommand()
        {
            try
            {
                DeviceInterface.Firmware.RecallFirmwareData();
            }
            catch (TelneViaUsbException usbException)
            {
                Log.Exception(usbException);
                NotificationService.UsbException(usbException, "Error");
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
                NotificationService.Exception(exception, "", "", "Error");
            }
        }

        private void ExecuteLoadUserCodeFromFileCommand(string path)
        {
            try
            {
                // This repeats the predicate's file check in case the file was removed after the
                // button was enabled; a missing file produces a not-found message instead of an
                // exception.
                if (File.Exists(path))
                {
                    DeviceInterface.Firmware.CodeUser.LoadFromFile(path);

                    // The path is recorded only after LoadFromFile returns; if that call throws,
                    // the previous path stays displayed.
                    CurrentUserCodeFile = path;

                    LoadUserCodeFromFileCommand.RaiseCanExecuteChanged();

                    // A non-empty code image can enable the code download and, together with
                    // loaded data, the combined download.
                    DownloadCodeCommand.RaiseCanExecuteChanged();
                    DownloadCodeAndDataCommand.RaiseCanExecuteChanged();
                }
                else
                {
                    NotificationService.Error(string.Format(Strings.ErrorFileNotFoundMessage, path), Strings.ErrorFileNotFoundTitle);
                }
            }
            catch (TelneViaUsbException usbException)
            {
                Log.Exception(usbException);
                NotificationService.UsbException(usbException, "Error");
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
                NotificationService.Exception(exception, "", "", "Error");
            }
        }

        private void ExecuteLoadUserDataFromFileCommand(string path)
        {
            // A null or whitespace path returns silently without any notification, unlike a path
            // that simply does not exist.
            if (!string.IsNullOrWhiteSpace(path))
            {
                if (File.Exists(path))
                {
                    FileInfo fileInfo = new FileInfo(path);
                    // The extension comparison is exact and case-sensitive. "x.ufc" goes through
                    // the session service, while "x.UFC" or any other extension is loaded as a raw
                    // data image.
                    if (fileInfo.Extension == ".ufc")
                    {
                        // The result has three states: true records the path, false shows a load
                        // error, and null leaves everything unchanged with no message.
                        bool? success = SessionService.LoadFirmwareData(DeviceInterface, path);
                        if (success == true)
                        {
                            CurrentFirmwareDataFile = path;
                        }
                        else if (success == false)
                        {
                            // Error loading session
                            NotificationService.Error(Strings.ErrorSessionLoadMessage, Strings.ErrorSessionLoadTitle);
                        }
                    }
                    else
                    {
                        // Only this raw-file branch has exception handling; exceptions from
                        // SessionService.LoadFirmwareData propagate to whatever invoked the
                        // command.
                        try
                        {
                            DeviceInterface.Firmware.DataUser.LoadFromFile(path);
                            CurrentFirmwareDataFile = path;
                        }
                        catch (TelneViaUsbException usbException)
                        {
                            Log.Exception(usbException);
                            NotificationService.UsbException(usbException, "Error");
                        }
                        catch (Exception exception)
                        {
                            Log.Exception(exception);
                            NotificationService.Exception(exception, "", "", "Error");
                        }
                    }

                    // These run on every outcome of an existing file, success or failure, so the
                    // enabled state always matches the current image.
                    LoadUserDataFromFileCommand.RaiseCanExecuteChanged();

                    DownloadDataCommand.RaiseCanExecuteChanged();
                    DownloadCodeAndDataCommand.RaiseCanExecuteChanged();
                }
                else
                {
                    NotificationService.Error(string.Format(Strings.ErrorFileNotFoundMessage, path), Strings.ErrorFileNotFoundTitle);
                }
            }
        }

        private void ExecuteSaveUserDataToFileCommand(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                // This handler has no try/catch. Failure is reported only through the false return
                // value, and any exception from the service propagates.
                bool success = SessionService.SaveFirmwareData(DeviceInterface, path);

                if (!success)
                {
                    NotificationService.Error(Strings.ErrorSessionSaveMessage, Strings.ErrorSessionSaveTitle);
                }
            }
        }

        private void ExecuteSaveUserDataToHexFileCommand(string path)
        {
            try
            {
                if (!string.IsNullOrWhiteSpace(path))
                {
                    // Writes the device's user-data image through SaveFWDUAsLegacyDat. A null or
                    // whitespace path does nothing.
                    DeviceInterface.SaveFWDUAsLegacyDat(path);
                }
            }
            catch (TelneViaUsbException usbException)
            {
                Log.Exception(usbException);
                NotificationService.UsbException(usbException, "Error");
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
                NotificationService.Exception(exception, "", "", "Error");
            }
        }

        private void ExecuteReadFromConfigurationRegisterCommand()
        {
            // Copies register contents from DeviceInterface.ConfigurationRegister into the data
            // image; the write command below goes the other way. Neither catches exceptions, so
            // device errors propagate to the invoker.
            DeviceInterface?.Firmware.DataUser.ReadFromConfigurationRegister(DeviceInterface.ConfigurationRegister);
        }

        private void ExecuteWriteToConfigurationRegisterCommand()
        {
            DeviceInterface?.Firmware.DataUser.WriteToConfigurationRegister(DeviceInterface.ConfigurationRegister);
        }

        private void ExecuteSetBooloaderReleaseCodeCommand()
        {
            // Acts on the user-data image only, with no download of its own; nothing in this
            // handler sends it to the device.
            DeviceInterface?.Firmware.DataUser.SetBootLoaderReleaseCode();
        }

        private void ExecuteReloadFirmwareDataCommand()
        {
            try
            {
                // Reloads just the user-data image, whereas OnDeviceChanged reloads the whole
                // firmware.
                DeviceInterface?.Firmware.DataUser.Reload();
            }
            catch (TelneViaUsbException usbException)
            {
                Log.Exception(usbException);
                NotificationService.UsbException(usbException, "Error");
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
                NotificationService.Exception(exception, "", "", "Error");
            }
        }

        private void ExecuteDownloadCodeCommand()
        {
            try
            {
                // Unlike the data downloads, code is sent without VerifyFirmwareConfiguration and
                // without any confirmation.
                DeviceInterface?.Firmware.DownloadCode();
            }
            catch (TelneViaUsbException usbException)
            {
                Log.Exception(usbException);
                NotificationService.UsbException(usbException, "Error");
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
                NotificationService.Exception(exception, "", "", "Error");
            }
        }

        private void ExecuteDownloadDataCommand()
        {
            try
            {
                if (DeviceInterface != null)
                {
                    // The configuration is checked before anything is sent. NoError downloads
                    // directly, and DivModeIncorrect asks the user first. Because the checks are
                    // equality comparisons, any other value, including a combination of flags,
                    // returns without a download or a message.
                    ConfigurationErrorFlags error = DeviceInterface.Firmware.VerifyFirmwareConfiguration();
                    if (error == ConfigurationErrorFlags.NoError)
                    {
                        DeviceInterface.Firmware.DownloadData();
                    }
                    else if (error == ConfigurationErrorFlags.DivModeIncorrect)
                    {
                        // The dialog title is the entry assembly's AssemblyTitleAttribute. Only a
                        // Yes answer leads to the download.
                        if (DialogService.Confirm(Strings.DialogFirmwareInvalidDivMode, Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxResult.No))
                        {
                            DeviceInterface?.Firmware.DownloadData();
                        }
                    }
                }
            }
            catch (TelneViaUsbException usbException)
            {
                Log.Exception(usbException);
                NotificationService.UsbException(usbException, "Error");
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
                NotificationService.Exception(exception, "", "", "Error");
            }
        }

        private void ExecuteDownloadCodeAndDataCommand(bool lockFirmware)
        {
            // Becomes true only after DownloadCodeAndData returns without throwing, so the
            // reset-and-start step below follows only a completed download.
            bool downloaded = false;
            try
            {
                if (DeviceInterface != null)
                {
                    ConfigurationErrorFlags error = DeviceInterface.Firmware.VerifyFirmwareConfiguration();
                    if (error == ConfigurationErrorFlags.NoError)
                    {
                        // lockFirmware comes straight from the command parameter, not from the
                        // LockAfterDownload property.
                        DeviceInterface.Firmware.DownloadCodeAndData(lockFirmware);
                        downloaded = true;
                    }
                    else if (error == ConfigurationErrorFlags.DivModeIncorrect)
                    {
                        if (DialogService.Confirm(Strings.DialogFirmwareInvalidDivMode, Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxResult.No))
                        {
                            DeviceInterface?.Firmware.DownloadCodeAndData(lockFirmware);
                            downloaded = true;
                        }
                    }
                }
            }
            catch (TelneViaUsbException usbException)
            {
                Log.Exception(usbException);
                NotificationService.UsbException(usbException, "Error");
            }
            catch (Exception exception)
            {
                Log.Exception(exception);
                NotificationService.Exception(exception, "", "", "Error");
            }

            // This runs outside the try block, so exceptions from the reset or the measurement
            // start are not caught here. The command's own CanExecute is checked first, so no
            // start is attempted while a measurement is already running.
            if (downloaded && ResetAndStartAfterDownload && ResetAndStartMeasurementCommand.CanExecute(null))
            {
                ResetAndStartMeasurementCommand.Execute(null);
            }
        }

        private void ExecuteResetAndStartMeasurementCommand()
        {
            // The base class's DefaultMeasurementTimerMode is captured once, so the CanExecute
            // check and the Execute call use the same mode.
            MeasurementTimerMode timerMode = DefaultMeasurementTimerMode;

            // Both commands are checked before either runs. This keeps the device from being reset
            // when the measurement could not then be started.
            if (SystemResetCommand.CanExecute(null) &&
                StartMeasurementCommand.CanExecute(timerMode))
            {
                SystemResetCommand.Execute(null);
                StartMeasurementCommand.Execute(timerMode);
            }
        }

        private void ExecuteCompileFirmwareCommand(string path)
        {
            try
            {
                if (File.Exists(path))
                {
                    // CompileFirmware is static and returns the path of the generated hex file, so
                    // compiling does not need a connected device.
                    string hexFile = FirmwareCodeUserMemory.CompileFirmware(path);

                    // Without a device the hex file is produced but not loaded,
                    // CurrentUserCodeFile keeps its old value, and the success message is still
                    // shown.
                    if (DeviceInterface != null)
                    {
                        DeviceInterface.Firmware.CodeUser.LoadFromFile(hexFile);
                        CurrentUserCodeFile = hexFile;
                    }

                    // Raised whether or not a device was present; with no device the predicates
                    // return false anyway.
                    DownloadCodeCommand.RaiseCanExecuteChanged();
                    DownloadCodeAndDataCommand.RaiseCanExecuteChanged();

                    NotificationService.Success(string.Format(Strings.FirmwareWindowCompileSuccessMessage, new FileInfo(path).Name), Strings.FirmwareWindowCompileSuccessTitle);
                }
                else
                {
                    NotificationService.Error(string.Format(Strings.ErrorFileNotFoundMessage, path), Strings.ErrorFileNotFoundTitle);
                }
            }
            catch (TelneViaUsbException usbException)
            {
                // The compile errors are not logged here, unlike in the other handlers. An
                // ExternalError code is shown with a "Compile Error" title and other USB errors
                // with "Error", while any other exception is always titled "Compile Error".
                if (usbException.Code == TelneViaUsbException.ErrorCode.ExternalError)
                    NotificationService.UsbException(usbException, "Compile Error");
                else
                    NotificationService.UsbException(usbException, "Error");
            }
            catch (Exception exception)
            {
                NotificationService.Exception(exception, "", "", "Compile Error");
            }
        }

        private void ExecuteOpenAssemblerHelpCommand()
        {
            // The help file is extracted into LocalStoragePath on first use.
            string pathToStorageFile = Path.Combine(LocalStoragePath, assemblerHelpFilename);

            // An existing file is opened as it is and not rewritten, so after the first run the
            // copy on disk is what gets shown.
            if (!File.Exists(pathToStorageFile))
            {
                // Write resource
                using (FileStream fs = new FileStream(pathToStorageFile, FileMode.Create, FileAccess.Write))
                using (BinaryWriter writer = new BinaryWriter(fs))
                {
                    writer.Write(Resources.UFC_Assembler_Help);
                }
            }

            // Open help file
            ProcessStartInfo startInfo = new ProcessStartInfo(pathToStorageFile) { UseShellExecute = true };
            Process.Start(startInfo);
        }

        private void ExecuteRemoveAllCustomFlagsCommand()
        {
            // A null MonitoredCustomFlags collection is skipped. Otherwise only the monitored
            // collection is cleared; no file or device call is made.
            if (MonitoredCustomFlags != null)
            {
                MonitoredCustomFlags.Clear();
            }
        }

        private void ExecuteLoadCustomFlagsFromFileCommand(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                // The same three-state result as the data load applies: true applies the flags,
                // false shows the session-load error text, and null does nothing.
                bool? success = SessionService.LoadCustomFlags(DeviceInterface, path);
                if (success == true)
                {
                    CurrentCustomFlagsFile = path;

                    // Called after the load so that the monitored collection reflects the flags
                    // just loaded into the device.
                    UpdateMonitoredCustomFlags();

                    LoadCustomFlagsFromFileCommand.RaiseCanExecuteChanged();
                }
                else if (success == false)
                {
                    // Error loading custom flags
                    NotificationService.Error(Strings.ErrorSessionLoadMessage, Strings.ErrorSessionLoadTitle);
                }
            }
        }

        private void ExecuteSaveCustomFlagsToFileCommand(string path)
        {
            if (!string.IsNullOrWhiteSpace(path))
            {
                // On success the saved file becomes the current flags file, just as after a load.
                // On failure the path stays unchanged and the session-save error is shown.
                if (SessionService.SaveCustomFlags(DeviceInterface, path))
                {
                    CurrentCustomFlagsFile = path;

                    LoadCustomFlagsFromFileCommand.RaiseCanExecuteChanged();
                }
                else
                {
                    NotificationService.Error(Strings.ErrorSessionSaveMessage, Strings.ErrorSessionSaveTitle);
                }
            }
        }
    }

    /// <summary>
    /// Holds a name together with a collection of double-valued series buffers. It has no behaviour
    /// beyond its two settable properties.
    /// </summary>
    public class PlotBufferType
    {
        public string Name { get; set; }

        public ICollection<SeriesBuffer<double>> BufferType { get; set; }

        public PlotBufferType() { }
    }
}
