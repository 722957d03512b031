/*
 * Contract for the remote commands window. It holds measurement task request parameters, the
 * system status with its raw byte, and commands to send a task request, read the status again and
 * issue a given remote command.
 */
using TelneVia.Common.Commands;
using static TelneVia.Usb.AS6031;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces
{
    public interface IRemoteCommandsWindowViewModel
    {
        MeasureTaskRequestParams MeasurementTaskRequestParams { get; set; }
        SystemStatus SystemStatus { get; set; }
        byte SystemStatusByte { get; }

        /// <summary>
        /// The parameter is nullable, so the command can also be invoked without a value.
        /// </summary>
        DelegateCommand<MeasureTaskRequestParams?> MeasurementTaskRequestCommand { get; }
        DelegateCommand ReadSystemStatusCommand { get; }
        DelegateCommand<RemoteCommand> RemoteCommand { get; }
    }
}
