/*
 * Exposes three device commands for the remote commands window: send a remote command, send a
 * measurement task request and read the system status. All three are enabled only while a device
 * interface exists and the device is not a dummy, and their enabled state is refreshed on every
 * device change. A status read stores the returned value, and a change is raised for both the enum
 * and its byte form so both bindings update.
 */
using TelneVia.Common.Commands;
using TelneVia.Common.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;
using TelneVia.Usb;
using static TelneVia.Usb.AS6031;
using System;
using static At2Tools.Shepherd.Logging.Log;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels
{
    /// <summary>
    /// The remote commands view model
    /// </summary>
    public class RemoteCommandsWindowViewModel : PicoProgViewModelBase, IRemoteCommandsWindowViewModel
    {
        /// <summary>
        /// Last status returned by ReloadSystemStatus. It holds the enum's default value until the
        /// first successful read.
        /// </summary>
        private SystemStatus systemStatus;
        /// <summary>
        /// Gets the system status byte
        /// </summary>
        public byte SystemStatusByte => (byte)SystemStatus;
        /// <summary>
        /// Gets or sets the system status
        /// </summary>
        public SystemStatus SystemStatus
        {
            get => systemStatus;
            set
            {
                SetProperty(ref systemStatus, value);
                // SystemStatusByte has no field of its own and is computed from SystemStatus, so
                // it must be announced explicitly on every set.
                OnPropertyChanged(nameof(SystemStatusByte));
            }
        }

        private MeasureTaskRequestParams measurementTaskRequestParams;
        /// <summary>
        /// Gets or sets the measurement task request params
        /// </summary>
        public MeasureTaskRequestParams MeasurementTaskRequestParams
        {
            get => measurementTaskRequestParams;
            set => SetProperty(ref measurementTaskRequestParams, value);
        }

        /// <summary>
        /// Takes the command value from the view, but the can-execute check ignores its argument
        /// and looks only at the device state.
        /// </summary>
        private DelegateCommand<RemoteCommand> remoteCommand;
        /// <summary>
        /// Sends the <see cref="RemoteCommand"/> command
        /// </summary>
        public DelegateCommand<RemoteCommand> RemoteCommand => remoteCommand
            ?? (remoteCommand = new DelegateCommand<RemoteCommand>(
                ExecuteRemoteCommand, command => DeviceInterface != null && !IsDummy));

        private DelegateCommand readSystemStatusCommand;
        /// <summary>
        /// Sends the ReloadSystemStatus command
        /// </summary>
        public DelegateCommand ReadSystemStatusCommand => readSystemStatusCommand
            ?? (readSystemStatusCommand = new DelegateCommand(
                ExecuteReadSystemStatusCommand, () => DeviceInterface != null && !IsDummy));

        /// <summary>
        /// The parameter type is nullable so the view can pass no value.
        /// ExecuteMeasurementTaskRequestCommand then sends nothing.
        /// </summary>
        private DelegateCommand<MeasureTaskRequestParams?> measurementTaskRequestCommand;
        /// <summary>
        /// Sends the <see cref="MeasureTaskRequest"/> command
        /// </summary>
        public DelegateCommand<MeasureTaskRequestParams?> MeasurementTaskRequestCommand => measurementTaskRequestCommand
            ?? (measurementTaskRequestCommand = new DelegateCommand<MeasureTaskRequestParams?>(
                ExecuteMeasurementTaskRequestCommand, requestParams => DeviceInterface != null && !IsDummy));

        /// <summary>
        /// Reading each command property here creates the command. The raise then gives bound
        /// buttons their initial enabled state.
        /// </summary>
        public RemoteCommandsWindowViewModel(IPicoProgService picoProgService, IAssemblyInfoService assemblyInfoService, IHelpService helpService)
            : base(picoProgService, assemblyInfoService, helpService)
        {
            RemoteCommand.RaiseCanExecuteChanged();
            ReadSystemStatusCommand.RaiseCanExecuteChanged();
            MeasurementTaskRequestCommand.RaiseCanExecuteChanged();
        }

        protected override void OnDeviceChanged(object sender, EventArgs e)
        {
            base.OnDeviceChanged(sender, e);

            RemoteCommand.RaiseCanExecuteChangedDispatched();
            ReadSystemStatusCommand.RaiseCanExecuteChangedDispatched();
            MeasurementTaskRequestCommand.RaiseCanExecuteChangedDispatched();
        }

        /// <summary>
        /// Executes the RemoteCommand command
        /// </summary>
        /// <param name="command">The command to execute</param>
        private void ExecuteRemoteCommand(RemoteCommand command)
        {
            PicoProgService.RemoteCommand(command, null);
        }

        /// <summary>
        /// Executes the MeasureTaskRequest command
        /// </summary>
        /// <param name="requestParams">The measurement params</param>
        private void ExecuteMeasurementTaskRequestCommand(MeasureTaskRequestParams? requestParams)
        {
            // A null parameter is ignored; otherwise the value is unwrapped and forwarded to the
            // service.
            if (requestParams != null)
                PicoProgService.MeasurementTaskRequest((MeasureTaskRequestParams)requestParams);
        }

        /// <summary>
        /// Executes the <see cref="ReadSystemStatusCommand"/> command
        /// </summary>
        private void ExecuteReadSystemStatusCommand()
        {
            try
            {
                // Only the USB exception type is caught and logged, which leaves the previous
                // status in place. Other exceptions leave this method.
                SystemStatus = DeviceInterface.ReloadSystemStatus();
            }
            catch (TelneViaUsbException ex)
            {
                Exception(ex);
            }
        }
    }
}
