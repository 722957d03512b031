/*
 * Lets the user read or write one 4-byte value at a byte address on the connected device, in RAM
 * or in NVRAM depending on IsRam and IsFwd. A read puts the returned bytes in ReadData, and
 * ReadToWrite copies them into WriteValue so they can be edited and written back. RAM writes are
 * checked first, and a value flagged ErrorNum is written only after the user confirms. The read
 * and write commands need a non-dummy device and are re-evaluated on every device change; failures
 * are logged and shown as notifications rather than thrown.
 */
using System;
using System.Reflection;
using System.Windows;
using TelneVia.Common.Commands;
using TelneVia.Common.Extensions;
using TelneVia.Common.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.Localization;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;
using TelneVia.Usb;
using static TelneVia.Usb.AS6031;
using TelneVia.UltrasonicEvalSoftware.Extensions.NotificationServiceExtensions;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels {
	public class RamMemoryWindowViewModel : PicoProgViewModelBase, IRamMemoryWindowViewModel {
		#region Properties
		private bool isRam = true;
		public bool IsRam {
			get { return isRam; }
			// IsFwd is computed from isRam and has no field of its own, so its change notice must
			// be raised here or bindings to it would go stale.
			set { SetProperty(ref isRam, value); OnPropertyChanged(nameof(IsFwd)); }
		}
		public bool IsFwd {
			get { return !isRam; }
			// Going through IsRam means one assignment raises notices for both properties.
			set { IsRam = !value; }
		}

		private byte address;
		public byte Address {
			get { return address; }
			set { SetProperty(ref address, value); }
		}

		private uint writeValue;
		public uint WriteValue {
			get { return writeValue; }
			set { SetProperty(ref writeValue, value); }
		}

		/// <summary>
		/// Null until the first successful read, which ReadToWriteCommand relies on.
		/// </summary>
		private byte[] readData;
		public byte[] ReadData {
			get { return readData; }
			set { SetProperty(ref readData, value); }
		}

		private uint status;
		public uint Status {
			get { return status; }
			set { SetProperty(ref status, value); }
		}


		#endregion Properties

		#region Commands
		private DelegateCommand readRamCommand;
		public DelegateCommand ReadRamCommand {
			get {
				return readRamCommand
					?? (readRamCommand = new DelegateCommand(ExecuteReadRamCommand, () => {
						return DeviceInterface != null && !IsDummy;
					}));
			}
		}

		private DelegateCommand writeRamCommand;
		public DelegateCommand WriteRamCommand {
			get {
				return writeRamCommand
					?? (writeRamCommand = new DelegateCommand(ExecuteWriteRamCommand, () => {
						return DeviceInterface != null && !IsDummy;
					}));
			}
		}

		private DelegateCommand readToWriteCommand;
		public DelegateCommand ReadToWriteCommand {
			get {
				return readToWriteCommand
					?? (readToWriteCommand = new DelegateCommand(() => WriteValue = ReadData?.ToUInt32(0) ?? 0));
			}
		}
		#endregion Commands

		#region Constructors
		public RamMemoryWindowViewModel(IPicoProgService picoProgService, IAssemblyInfoService assemblyInfoService, IHelpService helpService, INotificationService notificationService, IDialogService dialogService)
			: base(picoProgService, assemblyInfoService, helpService) {
			DialogService = dialogService;
			NotificationService = notificationService;

			// Evaluates the enabled state once at construction, since no device-change event may
			// come for a device that is already attached.
			ReadRamCommand.RaiseCanExecuteChanged();
			WriteRamCommand.RaiseCanExecuteChanged();
		}
		#endregion Constructors

		#region Methods
		protected override void OnDeviceChanged(object sender, EventArgs e) {
			base.OnDeviceChanged(sender, e);
			// Re-evaluates both commands, because a new, missing or dummy device changes whether
			// they may run.
			ReadRamCommand.RaiseCanExecuteChangedDispatched();
			WriteRamCommand.RaiseCanExecuteChangedDispatched();
		}
		#endregion Methods

		#region Command functions
		private void ExecuteReadRamCommand() {
			try {
				RemoteCommand command = IsRam ? RemoteCommand.RC_RAA_RD_RAM : RemoteCommand.RC_RAA_RD_NVRAM;
				// Reads 4 bytes at Address with the read command chosen by IsRam and replaces
				// ReadData with the result.
				ReadData = DeviceInterface.Read(command, Address, 4);
			} catch (TelneViaUsbException e) {
				// USB failures get the USB-specific notification, and any other exception falls
				// through to the generic handler below.
				At2Tools.Shepherd.Logging.Log.Exception(e);
				NotificationService.UsbException(e);
			} catch (Exception e) {
				At2Tools.Shepherd.Logging.Log.Exception(e);
				NotificationService.Exception(e);
			}
		}

		private void ExecuteWriteRamCommand() {
			try {
				RemoteCommand command = IsRam ? RemoteCommand.RC_RAA_WR_RAM : RemoteCommand.RC_RAA_WR_NVRAM;
				bool writeConfig = false;
				if (IsRam) {
					// Only RAM writes are checked against Address; NVRAM writes skip the check in
					// the else branch.
					ConfigurationErrorFlags error = writeValue.VerifyConfiguration(Address);
					if (error == ConfigurationErrorFlags.NoError) {
						writeConfig = true;
					} else if (error == ConfigurationErrorFlags.ErrorNum && DialogService.Confirm(Strings.DialogConfigInvalidDivMode, Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxResult.No)) {
						writeConfig = true;
					}
				} else {
					writeConfig = true;
				}

				if (writeConfig) {
					byte[] data = writeValue.ToByteParam();
					// WriteValue is converted to parameter bytes and written at Address with the
					// command chosen by IsRam.
					DeviceInterface.Write(command, Address, data, 0xFFFF);
				}
			} catch (TelneViaUsbException e) {
				At2Tools.Shepherd.Logging.Log.Exception(e);
				NotificationService.UsbException(e);
			} catch (Exception e) {
				At2Tools.Shepherd.Logging.Log.Exception(e);
				NotificationService.Exception(e);
			}
		}
		#endregion Command functions

		#region Properties
		protected IDialogService DialogService { get; private set; }
		protected INotificationService NotificationService { get; private set; }
		#endregion Properties
	}
}
