/*
 * Contract for the firmware window view model. It holds three file paths, for user code, firmware
 * data and custom flags, and two options tied to downloading: reset and start, and lock. Its
 * commands download, verify, recall, erase and compile firmware, read and write the configuration
 * register, and load and save user data and custom flags.
 */
using TelneVia.Common.Commands;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces
{
    public interface IFirmwareWindowViewModel
    {
        string CurrentUserCodeFile { get; set; }
        string CurrentFirmwareDataFile { get; set; }
        string CurrentCustomFlagsFile { get; set; }

        bool ResetAndStartAfterDownload { get; set; }
        bool LockAfterDownload { get; set; }

        /// <summary>
        /// This is the only download command that takes an argument, a bool.
        /// </summary>
        DelegateCommand<bool> DownloadCodeAndDataCommand { get; }
        DelegateCommand DownloadCodeCommand { get; }
        DelegateCommand DownloadDataCommand { get; }
        DelegateCommand ResetAndStartMeasurementCommand { get; }
        DelegateCommand EraseFirmwareCommand { get; }
        /// <summary>
        /// The file commands and the compile command take their string argument from the caller.
        /// For the load and save commands, the names point to a file path.
        /// </summary>
        DelegateCommand<string> LoadUserCodeFromFileCommand { get; }
        DelegateCommand<string> LoadUserDataFromFileCommand { get; }
        DelegateCommand<string> SaveUserDataToFileCommand { get; }
        DelegateCommand<string> SaveUserDataToHexFileCommand { get; }
        DelegateCommand RecallFirmwareCommand { get; }
        DelegateCommand VerifyFirmwareCommand { get; }
        DelegateCommand<string> CompileFirmwareCommand { get; }
        DelegateCommand ReadFromConfigurationRegisterCommand { get; }
        DelegateCommand ReloadFirmwareDataCommand { get; }
        DelegateCommand SetBooloaderReleaseCodeCommand { get; }
        DelegateCommand WriteToConfigurationRegisterCommand { get; }
        DelegateCommand OpenAssemblerHelpCommand { get; }
        DelegateCommand RemoveAllCustomFlagsCommand { get; }
        DelegateCommand<string> LoadCustomFlagsFromFileCommand { get; }
        DelegateCommand<string> SaveCustomFlagsToFileCommand { get; }
    }
}
