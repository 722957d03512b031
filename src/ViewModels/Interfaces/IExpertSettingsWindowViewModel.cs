/*
 * Lists what the expert settings window binds to: the firmware download progress and started flag,
 * and two commands.
 */
using TelneVia.Common.Commands;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces
{
    public interface IExpertSettingsWindowViewModel
    {
        int PicoProgLiteFirmwareDownloadProgress { get; }
        bool PicoProgLiteFirmwareDownloadStarted { get; }

        DelegateCommand UpdatePicoProgLiteFirmwareCommand { get; }
        DelegateCommand InstallStm32DriverCommand { get; }
    }
}
