/*
 * Drives a firmware update of a PicoProgLITE programmer from the expert settings window, and
 * starts an installer script for its USB bootloader driver. The update command asks the user to
 * confirm and tries to switch the device into its bootloader. It then runs the bundled STM32
 * programmer command-line tool on a worker thread twice: first to check that exactly one DFU
 * device is present, then to write and verify the chosen file. The tool's output is collected line
 * by line into one text buffer, which feeds the bound progress properties and decides the reported
 * result. Command availability is checked again whenever the selected device or the measurement
 * state changes.
 */
using TelneVia.Common.Commands;
using TelneVia.Common.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.Localization;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;
using TelneVia.Usb;
using System;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using static At2Tools.Common.Utilities.Utils;
using static At2Tools.Shepherd.Logging.Log;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels
{
    public class ExpertSettingsWindowViewModel : PicoProgViewModelBase, IExpertSettingsWindowViewModel
    {
        /// <summary>
        /// Outcome of one flashing run, derived only from the tool's text output in
        /// DownloadFirmware. ErasedButNotWritten covers a first-sector erase without the success
        /// markers, and it is reported with higher severity than NotErasedNotWritten.
        /// </summary>
        [Obsolete]
        internal enum PicoProgLiteFirmwareUpdateResult
        {
            Success,
            NotErasedNotWritten,
            ErasedButNotWritten
        }

        /// <summary>
        /// Holds the last percentage parsed from the tool output. ResetStates sets it back to 0
        /// before and after each update attempt.
        /// </summary>
        private int picoProgLiteFirmwareDownloadProgress;
        /// <summary>
        /// Gets or sets the download progress percentage
        /// </summary>
        [Obsolete]
        public int PicoProgLiteFirmwareDownloadProgress
        {
            get => picoProgLiteFirmwareDownloadProgress;
            set => SetProperty(ref picoProgLiteFirmwareDownloadProgress, value);
        }

        /// <summary>
        /// True only between the tool's "Download in Progress:" line and its "File download
        /// complete" line. Progress percentages are parsed only while it is set.
        /// </summary>
        private bool picoProgLiteFirmwareDownloadStarted;
        /// <summary>
        /// Gets or sets a value indicating whether the download has started
        /// </summary>
        [Obsolete]
        public bool PicoProgLiteFirmwareDownloadStarted
        {
            get => picoProgLiteFirmwareDownloadStarted;
            set => SetProperty(ref picoProgLiteFirmwareDownloadStarted, value);
        }

        /// <summary>
        /// Created on first access. The constructor reads it once so the command exists early, and
        /// its can-execute check only blocks while a measurement runs.
        /// </summary>
        private DelegateCommand updatePicoProgLiteFirmwareCommand;
        /// <summary>
        /// Flashes a selected firmware file on the PicoProgLITE
        /// </summary>
        [Obsolete]
        public DelegateCommand UpdatePicoProgLiteFirmwareCommand => updatePicoProgLiteFirmwareCommand
            ?? (updatePicoProgLiteFirmwareCommand = new DelegateCommand(
                ExecuteUpdatePicoProgLiteFirmwareCommand, CanUpdatePicoProgLiteFirmware));

        /// <summary>
        /// Has no can-execute check, so the driver install stays enabled whatever the device or
        /// measurement state.
        /// </summary>
        private DelegateCommand installStm32DriverCommand;
        /// <summary>
        /// Starts the install process of the stm32 usb driver 
        /// </summary>
        [Obsolete]
        public DelegateCommand InstallStm32DriverCommand => installStm32DriverCommand
            ?? (installStm32DriverCommand = new DelegateCommand(
                ExecuteInstallStm32DriverCommand));

        protected bool IsPicoProgLite
        {
            get
            {
                // Reads SelectedPicoProgDevice once into a local, so the null check and the type
                // check see the same instance.
                var device = SelectedPicoProgDevice;
                return (device != null) && (device.Type == PicoProgInterface.PicoProgInterfaceType.PicoProgLite);
            }
        }

        /// <summary>
        /// Gets the stm32 programmer cli path
        /// </summary>
        protected string Stm32ProgrammerCliPath
        {
            get
            {
                // The path is rebuilt on every read. The update flow reads it several times per
                // run: for existence checks, the process file name and error logs.
                var relativePathToStm32ProgCli = Path.Combine("3rdParty", "STM32", "STM32_Programmer", "STM32_Programmer_CLI.exe");
                return getAbsolutePathFromRelative(relativePathToStm32ProgCli);
            }
        }

        /// <summary>
        /// Gets the notification service
        /// </summary>
        protected INotificationService NotificationService { get; private set; }

        /// <summary>
        /// Gets the dialog service
        /// </summary>
        protected IDialogService DialogService { get; private set; }

        /// <summary>
        /// Stores both services before any command can run, because the update flow uses
        /// DialogService and NotificationService at every step.
        /// </summary>
        public ExpertSettingsWindowViewModel(IPicoProgService picoProgService, IAssemblyInfoService assemblyInfoService,
            IHelpService helpService, INotificationService notificationService, IDialogService dialogService)
            : base(picoProgService, assemblyInfoService, helpService)
        {
            NotificationService = notificationService;
            DialogService = dialogService;

            //Update firmware command
            UpdatePicoProgLiteFirmwareCommand.RaiseCanExecuteChanged();
        }

        /// <summary>
        /// Lets the base class handle the device change first, then refreshes the update command's
        /// enabled state.
        /// </summary>
        protected override void OnDeviceChanged(object sender, EventArgs e)
        {
            base.OnDeviceChanged(sender, e);
            UpdatePicoProgLiteFirmwareCommand.RaiseCanExecuteChangedDispatched();
        }

        /// <summary>
        /// CanUpdatePicoProgLiteFirmware depends on IsMeasuring, so every measurement state change
        /// must refresh the update button.
        /// </summary>
        protected override void OnMeasurementStateChanged(object sender, EventArgs e)
        {
            base.OnMeasurementStateChanged(sender, e);
            UpdatePicoProgLiteFirmwareCommand.RaiseCanExecuteChangedDispatched();
        }

        /// <summary>
        /// Only a running measurement blocks the update. A missing or non-LITE device is handled
        /// later, inside the command, by an extra confirmation.
        /// </summary>
        [Obsolete]
        private bool CanUpdatePicoProgLiteFirmware()
        {
            //Not when measuring
            if (IsMeasuring)
            {
                return false;
            }

            //Otherwise yes
            return true;
        }

        /// <summary>
        /// Concatenation of every non-null output line from the flashing tool, appended without
        /// separators by FirmwareUpdateOutputHandler. DownloadFirmware searches it for fixed
        /// phrases to classify the result.
        /// </summary>
        private string downloadOutput = "";
        [Obsolete]
        private void ResetStates()
        {
            // Called at the start and end of the update command and again just before each
            // flashing run, so neither progress nor output carries over from an earlier attempt.
            PicoProgLiteFirmwareDownloadProgress = 0;
            PicoProgLiteFirmwareDownloadStarted = false;
            downloadOutput = "";
        }

        /// <summary>
        /// Runs the bundled bootloader driver batch file through cmd.exe with the runas verb, which
        /// needs UseShellExecute and makes Windows ask for elevation. The calling thread then
        /// blocks until the script window closes.
        /// </summary>
        [Obsolete]
        private void ExecuteInstallStm32DriverCommand()
        {
            //File name
            var cmdFilePath = getAbsolutePathFromRelative(Path.Combine("3rdParty", "STM32", "DFU_Driver", "STM32Bootloader.bat"));

            //Exists?
            if (File.Exists(cmdFilePath))
            {
                //Create start process
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = "cmd.exe",
                    Verb = "runas",
                    UseShellExecute = true,
                    Arguments = $"/C \"{cmdFilePath}\""
                };

                //Try
                try
                {
                    //Start
                    using var process = new Process
                    {
                        StartInfo = processStartInfo
                    };
                    // Start throws if the process can't be launched, for example when the user
                    // declines the elevation prompt. The catch logs the exception together with
                    // the script path.
                    var procStarted = process.Start();
                    Info($"STM32 driver install process started: {procStarted}");

                    //Wait for the process to exit
                    process.WaitForExit();
                }
                catch (Exception e)
                {
                    Exception(e);
                    Error(cmdFilePath);
                }
            }
            else
            {
                // A missing script is only logged, and the user gets no notification.
                Error("File not found: " + cmdFilePath);
            }
        }

        /// <summary>
        /// Executes the <see cref="UpdatePicoProgLiteFirmwareCommand"/>
        /// </summary>
        [Obsolete]
        private async void ExecuteUpdatePicoProgLiteFirmwareCommand()
        {
            // Flow: confirm; confirm again if no LITE is selected; switch to the bootloader if the
            // command allows it; require exactly one DFU device; pick a file; check its name;
            // flash on a worker thread; then notify. Declining at any step skips ahead to the
            // final ResetStates.
            ResetStates();

            //Ok to update?
            var updateOkay = DialogService.Confirm(Strings.DialogPicoProgLiteFwUpdateMessage, Strings.DialogPicoProgLiteFwUpdateTitle, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxResult.No);

            if (updateOkay)
            {
                //Device may be inactive and thus not shown. Still ok to proceed
                var proceed = IsPicoProgLite ||
                    DialogService.Confirm(Strings.DialogPicoProgLiteFwUpdateNoDeviceMessage, Strings.DialogPicoProgLiteFwUpdateTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, MessageBoxResult.No);

                if (proceed)
                {
                    // When the bootloader command can't run, the flow does not stop. The device
                    // may already be in bootloader mode, so detection still follows, only without
                    // the five-second wait.
                    if (EnablePicoProgLiteBootloaderCommand.CanExecute(null))
                    {
                        //Yes -> start bootloader
                        EnablePicoProgLiteBootloaderCommand.Execute(null);

                        //Give device time to reboot into bootloader mode
                        await Task.Delay(5000);
                    }

                    //Check if a single bootloader device is detected
                    var detected = await Task.Run(IsSingleBootloaderDeviceDetected);
                    // Detection ran on a worker thread so the window stays responsive. Zero
                    // devices, several devices, a missing tool or a tool failure all end in the
                    // no-bootloader error, and no file dialog appears.
                    if (detected)
                    {
                        var fwPath = DialogService.OpenFile(Strings.DialogLoadPicoProgLiteFirmwareTitle, Strings.DialogLoadPicoProgLiteFirmwareFilter, FileDialog.FileDialogType.OpenFileDialog, "");
                        // An empty or whitespace path means the dialog was cancelled, and the
                        // update ends without a message.
                        if (!string.IsNullOrWhiteSpace(fwPath))
                        {
                            // Exceptions from the file checks or from awaiting the flashing task
                            // are only logged here; no notification is shown for them.
                            try
                            {
                                //Does file exist?
                                if (File.Exists(fwPath))
                                {
                                    //Valid filename?
                                    if (IsValidFirmwareFilename(Path.GetFileName(fwPath)) ||
                                        DialogService.Confirm(Strings.DialogPicoProgLiteFwUpdateInvalidFilenameMessage, Strings.DialogPicoProgLiteFwUpdateTitle, MessageBoxButton.YesNo, MessageBoxImage.Exclamation, MessageBoxResult.Yes, MessageBoxResult.No))
                                    {
                                        //Download
                                        var result = await Task.Run(() => DownloadFirmware(fwPath));

                                        //Show result
                                        switch (result)
                                        {
                                            // Severity rises with how far the flash was changed.
                                            // Success gives a success toast, no erase gives a
                                            // warning, and an erase without a confirmed write
                                            // gives an error.
                                            case PicoProgLiteFirmwareUpdateResult.Success:
                                                NotificationService.Success(Strings.DialogPicoProgLiteFwUpdateResultSuccess, Strings.DialogPicoProgLiteFwUpdateTitle);
                                                break;
                                            case PicoProgLiteFirmwareUpdateResult.NotErasedNotWritten:
                                                NotificationService.Warning(Strings.DialogPicoProgLiteFwUpdateResultNotErased, Strings.DialogPicoProgLiteFwUpdateTitle);
                                                break;
                                            case PicoProgLiteFirmwareUpdateResult.ErasedButNotWritten:
                                                NotificationService.Error(Strings.DialogPicoProgLiteFwUpdateResultErased, Strings.DialogPicoProgLiteFwUpdateTitle);
                                                break;
                                        }
                                    }
                                }
                                else
                                {
                                    Error("File not found: " + fwPath);
                                }
                            }
                            catch (Exception e)
                            {
                                Exception(e);
                            }
                        }
                    }
                    else
                    {
                        // Shown when detection returned false, whatever the reason behind it.
                        NotificationService.Error(Strings.DialogPicoProgLiteFwUpdateNoBootloaderMessage, Strings.DialogPicoProgLiteFwUpdateTitle);
                    }
                }
            }

            // Reached on every path that returns normally, including cancellations, so bound
            // progress indicators return to idle.
            ResetStates();
        }

        [Obsolete]
        private bool IsValidFirmwareFilename(string filename)
        {
            // Accepts names such as "PicoProgLITE_FW_V2.bin". The prefix and suffix checks are
            // case-sensitive, and a mismatch leads to an extra confirmation in the caller rather
            // than a refusal.
            return !string.IsNullOrWhiteSpace(filename) && ((filename.StartsWith("PicoProgLITE_FW_V")) && (filename.EndsWith(".bin")));
        }

        [Obsolete]
        private bool IsSingleBootloaderDeviceDetected()
        {
            // Runs the tool with "-l usb" in a hidden window and looks for the exact count line
            // ending in ": 1". Any other count, a missing tool or a failure returns false.
            if (File.Exists(Stm32ProgrammerCliPath))
            {
                //List devices
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = Stm32ProgrammerCliPath,
                    Arguments = "-l usb",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };

                // Standard output is read to its end before WaitForExit, so a full output pipe
                // can't stall the tool while this thread waits.
                try
                {
                    //Start
                    using var process = new Process
                    {
                        StartInfo = processStartInfo
                    };
                    var procStarted = process.Start();
                    Info($"PicoProgLite FW Update bootloader check started: {procStarted}");

                    //Read the StandardOutput ... sync
                    var stdout = process.StandardOutput.ReadToEnd();

                    //Wait for the process to exit
                    process.WaitForExit();

                    //Check if a single device in dfu mode is found
                    if (stdout.Contains("Total number of available STM32 device in DFU mode: 1"))
                    {
                        return true;
                    }
                }
                catch (Exception e)
                {
                    Exception(e);
                    Error(Stm32ProgrammerCliPath + " " + processStartInfo.Arguments);
                    return false;
                }
            }
            else
            {
                Error("File not found: " + Stm32ProgrammerCliPath);
            }

            return false;
        }

        [Obsolete]
        private PicoProgLiteFirmwareUpdateResult DownloadFirmware(string fwPath)
        {
            // Runs on a worker thread and clears the shared buffer right before the tool starts,
            // so only this run's output is classified. The arguments connect over USB by vendor
            // and product id, write the file at address 0x08000000 and ask for verification.
            ResetStates();

            //Executable and fw exist?
            if (File.Exists(Stm32ProgrammerCliPath) && File.Exists(fwPath))
            {
                //Create start process to
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = Stm32ProgrammerCliPath,
                    Arguments = $"-c port=usb1 pid=0xdf11 vid=0x0483 -d \"{fwPath}\" 0x08000000 -v",
                    CreateNoWindow = true,
                    UseShellExecute = false,
                    RedirectStandardOutput = true
                };

                try
                {
                    //Start
                    using var process = new Process
                    {
                        StartInfo = processStartInfo
                    };
                    // The handler is attached before Start, and line reading begins after it.
                    // Lines arrive on a thread-pool thread while this thread blocks. The
                    // parameterless WaitForExit also waits for redirected output to end, so
                    // downloadOutput is complete when it is checked.
                    process.OutputDataReceived += FirmwareUpdateOutputHandler;
                    var procStarted = process.Start();
                    Info($"PicoProgLite FW Update started: {procStarted}");

                    //For async processing
                    process.BeginOutputReadLine();

                    //Wait for the process to exit
                    process.WaitForExit();

                    //Check result
                    if (downloadOutput.Contains("File download complete") &&
                        downloadOutput.Contains("Device name : STM32F07x") &&
                        downloadOutput.Contains("Download verified successfully"))
                    {
                        // Success requires all three markers, including the STM32F07x device name
                        // line. Verification alone, or a download on another device name, does not
                        // count.
                        return PicoProgLiteFirmwareUpdateResult.Success;
                    }
                    else if (downloadOutput.Contains("erasing sector 0000 @: 0x08000000 done"))
                    {
                        // The first-sector erase marker without all the success markers means
                        // flash was changed but the write was not confirmed.
                        return PicoProgLiteFirmwareUpdateResult.ErasedButNotWritten;
                    }
                    else
                    {
                        return PicoProgLiteFirmwareUpdateResult.NotErasedNotWritten;
                    }
                }
                catch (Exception e)
                {
                    Exception(e);
                    Error(Stm32ProgrammerCliPath + " " + processStartInfo.Arguments);
                    return PicoProgLiteFirmwareUpdateResult.NotErasedNotWritten;
                }
            }
            else
            {
                Error("File not found, either: " + Stm32ProgrammerCliPath + " or " + fwPath);
                return PicoProgLiteFirmwareUpdateResult.NotErasedNotWritten;
            }
        }

        [Obsolete]
        private void FirmwareUpdateOutputHandler(object sender, DataReceivedEventArgs e)
        {
            // Called once per output line. A null Data marks the end of the stream and is skipped.
            var output = e.Data;
            if (output != null)
            {
                //Save output
                downloadOutput += output;

                //Pars progress
                if (PicoProgLiteFirmwareDownloadStarted)
                {
                    //Complete?
                    if (output.Contains("File download complete"))
                    {
                        // Clearing the flag stops progress parsing, so percent signs in later
                        // lines no longer change the reported progress.
                        PicoProgLiteFirmwareDownloadStarted = false;
                    }
                    //Percentage progress?
                    else if (output.Contains("%"))
                    {
                        // Takes the digits right before the percent sign; for example, a line
                        // ending in " 45%" gives 45. If nothing matches, TryParse fails and the
                        // progress is set to 0.
                        int.TryParse(Regex.Match(output, @"(\d+)\s*%").Groups[1].Value, out int percent);
                        PicoProgLiteFirmwareDownloadProgress = percent;
                    }
                }

                //Download started?
                if (output.Contains("Download in Progress:"))
                {
                    // This check comes after the progress block, so the start line itself is never
                    // parsed as a percentage.
                    PicoProgLiteFirmwareDownloadStarted = true;
                }
            }
        }
    }
}
