/*
 * Shows the device's configuration registers (C0 to CE) and special handling registers (D0, D1,
 * D2, DA, DB) in two parallel lists. One list holds the device-bound register objects the user
 * edits; the other holds plain DWord copies at the same addresses, filled by reading the device.
 * The copies are also gathered in a MemoryGroup so they can all be reloaded at once. Both lists
 * are rebuilt at construction and on each device change. Writing one register validates and
 * commits it, then re-reads its copy. Writing all goes through the PicoProg service and then
 * reloads the group. ReadAndTransfer briefly adds the device's own register objects to the group
 * so a single reload refreshes them as well. Errors are logged and reported as notifications.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Windows;
using TelneVia.Common.Commands;
using TelneVia.Common.Extensions;
using TelneVia.Common.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.Localization;
using TelneVia.UltrasonicEvalSoftware.Services;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;
using TelneVia.Usb;
using static TelneVia.Usb.AS6031;
using TelneVia.UltrasonicEvalSoftware.Extensions.NotificationServiceExtensions;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels {
	public class RegistersWindowViewModel : PicoProgViewModelBase, IRegistersWindowViewModel {
		#region Properties
		/// <summary>
		/// Filled in the same order as ConfigRegistersRam (configuration addresses first, then
		/// special handling addresses), so entry i in each list shares an address. That gives 20
		/// entries each when a device is present and none otherwise.
		/// </summary>
		public ICollection<DWord> ConfigRegistersUi { get; } = new ObservableCollection<DWord>();
		/// <summary>
		/// These copies start at 0 and only get device values when the group is reloaded.
		/// </summary>
		public ICollection<DWord> ConfigRegistersRam { get; } = new ObservableCollection<DWord>();
		#endregion Properties

		#region Commands
		private DelegateCommand reloadRamRegistersCommand;
		public DelegateCommand ReloadRamRegistersCommand {
			get {
				return reloadRamRegistersCommand
					?? (reloadRamRegistersCommand = new DelegateCommand(ExecuteReloadRamRegistersCommand, () => {
						return DeviceInterface != null && !IsDummy;
					}));
			}
		}

		private DelegateCommand<DWord> writeToRamCommand;
		public DelegateCommand<DWord> WriteToRamCommand {
			get {
				return writeToRamCommand
					?? (writeToRamCommand = new DelegateCommand<DWord>(ExecuteWriteToRamCommand, (DWord register) => {
						return DeviceInterface != null && !IsDummy;
					}));
			}
		}

		private DelegateCommand writeAllToRamCommand;
		public DelegateCommand WriteAllToRamCommand {
			get {
				return writeAllToRamCommand
					?? (writeAllToRamCommand = new DelegateCommand(ExecuteWriteAllToRamCommand, () => {
						return DeviceInterface != null && !IsDummy;
					}));
			}
		}

		private DelegateCommand readAndTransferCommand;
		public DelegateCommand ReadAndTransferCommand {
			get {
				return readAndTransferCommand
					?? (readAndTransferCommand = new DelegateCommand(ExecuteReadAndTransferCommand, () => {
						return DeviceInterface != null && !IsDummy;
					}));
			}
		}
		#endregion Commands

		#region Constructors
		public RegistersWindowViewModel(IPicoProgService picoProgService, IAssemblyInfoService assemblyInfoService, IHelpService helpService, INotificationService notificationService, IDialogService dialogService)
			: base(picoProgService, assemblyInfoService, helpService) {
			DialogService = dialogService;
			NotificationService = notificationService;

			// The address tables must be assigned before InitializeRegisters runs, because it
			// loops over them whenever a device is present.
			configRegisterAddrs = new ConfigurationRegisterAddress[] {
				ConfigurationRegisterAddress.BankAddress_0x000000C0,
				ConfigurationRegisterAddress.BankAddress_0x000000C1,
				ConfigurationRegisterAddress.BankAddress_0x000000C2,
				ConfigurationRegisterAddress.BankAddress_0x000000C3,
				ConfigurationRegisterAddress.BankAddress_0x000000C4,
				ConfigurationRegisterAddress.BankAddress_0x000000C5,
				ConfigurationRegisterAddress.BankAddress_0x000000C6,
				ConfigurationRegisterAddress.BankAddress_0x000000C7,
				ConfigurationRegisterAddress.BankAddress_0x000000C8,
				ConfigurationRegisterAddress.BankAddress_0x000000C9,
				ConfigurationRegisterAddress.BankAddress_0x000000CA,
				ConfigurationRegisterAddress.BankAddress_0x000000CB,
				ConfigurationRegisterAddress.BankAddress_0x000000CC,
				ConfigurationRegisterAddress.BankAddress_0x000000CD,
				ConfigurationRegisterAddress.BankAddress_0x000000CE
			};
			shrRegisterAddrs = new SpecialHandlingRegisterAddress[] {
				SpecialHandlingRegisterAddress.BankAddress_0x000000D0,
				SpecialHandlingRegisterAddress.BankAddress_0x000000D1,
				SpecialHandlingRegisterAddress.BankAddress_0x000000D2,
				SpecialHandlingRegisterAddress.BankAddress_0x000000DA,
				SpecialHandlingRegisterAddress.BankAddress_0x000000DB
			};

			InitializeRegisters();
		}
		#endregion Constructors

		#region Methods
		protected override void OnDeviceChanged(object sender, EventArgs e) {
			base.OnDeviceChanged(sender, e);
			// InitializeRegisters clears and refills collections that the view binds to, so it
			// runs on the UI dispatcher. Invoke waits for it to finish, so the command refresh
			// below already sees the new registers.
			Application.Current.Dispatcher.Invoke(InitializeRegisters);
			ReloadRamRegistersCommand.RaiseCanExecuteChangedDispatched();
			WriteToRamCommand.RaiseCanExecuteChangedDispatched();
			WriteAllToRamCommand.RaiseCanExecuteChangedDispatched();
            ReadAndTransferCommand.RaiseCanExecuteChangedDispatched();
		}

		protected void InitializeRegisters() {
			// Clearing first keeps registers of a previous device out of the lists; when no device
			// is present, both lists stay empty.
			ConfigRegistersUi.Clear();
			ConfigRegistersRam.Clear();

			if (DeviceInterface != null) {
				// A new group for each device, so Reload reads only copies bound to the current
				// DeviceInterface.
				ConfigRegistersGroupRam = new MemoryGroup(DeviceInterface);

				foreach (ConfigurationRegisterAddress addr in configRegisterAddrs) {
					ConfigRegistersUi.Add(new ConfigurationRegister_DWord(DeviceInterface, addr, uint.MaxValue));
					// The copy takes the enum's numeric value, narrowed to ushort, as its address;
					// ExecuteWriteToRamCommand later matches on that address.
					DWord regRam = new DWord(DeviceInterface, (ushort)addr, 0x00000000, "", addr.ToString(), "", 1.0, "");
					ConfigRegistersRam.Add(regRam);
					ConfigRegistersGroupRam.Add(regRam);
				}
				foreach (SpecialHandlingRegisterAddress addr in shrRegisterAddrs) {
					string name = addr.ToString();
					// DA and DB get fixed display names instead of their enum names, and both
					// lists use the same name.
					if (addr == SpecialHandlingRegisterAddress.BankAddress_0x000000DA) {
						name = "SHR_FHL_U";
					} else if (addr == SpecialHandlingRegisterAddress.BankAddress_0x000000DB) {
						name = "SHR_FHL_D";
					}
					
					ConfigRegistersUi.Add(new SpecialHandlingRegister_DWord(DeviceInterface, addr, uint.MaxValue, name));
					DWord regRam = new DWord(DeviceInterface, (ushort)addr, 0x00000000, "", name, "", 1.0, "");
					ConfigRegistersRam.Add(regRam);
					ConfigRegistersGroupRam.Add(regRam);
				}
			}
		}
		#endregion Methods

		#region Command functions
		private void ExecuteReloadRamRegistersCommand() {
			try {
				// If no device was present when the lists were built, the group is null and
				// nothing is read.
				ConfigRegistersGroupRam?.Reload();
			} catch (TelneViaUsbException e) {
				At2Tools.Shepherd.Logging.Log.Exception(e);
				NotificationService.UsbException(e);
			} catch (Exception e) {
				At2Tools.Shepherd.Logging.Log.Exception(e);
				NotificationService.Exception(e);
			}
		}

		private void ExecuteWriteToRamCommand(DWord register) {
			try {
				if (register != null) {
					bool writeConfig = false;
					// Checks the register's own value. Only NoError, or ErrorNum confirmed by the
					// user, leads to a commit; any other flag skips the write without a message.
					ConfigurationErrorFlags error = register.VerifyConfiguration();
					if (error == ConfigurationErrorFlags.NoError) {
						register.Commit();
						writeConfig = true;
					} else if (error == ConfigurationErrorFlags.ErrorNum && DialogService.Confirm(Strings.DialogConfigInvalidDivMode, Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.Yes, MessageBoxResult.No)) {
						register.Commit();
						writeConfig = true;
					}

					if (writeConfig) {
						// Re-reads the copy at the same address so the second list shows what the
						// device now holds. First throws if no copy matches, and the generic
						// handler reports it.
						ConfigRegistersRam.First(r => r.Address == register.Address)?.Reload();
					}
				}
			} catch (TelneViaUsbException e) {
				At2Tools.Shepherd.Logging.Log.Exception(e);
				NotificationService.UsbException(e);
			} catch (Exception e) {
				At2Tools.Shepherd.Logging.Log.Exception(e);
				NotificationService.Exception(e);
			}
		}

		private void ExecuteWriteAllToRamCommand() {
			try {
				// Once the service has written the configuration, the whole group is reloaded so
				// every copy reflects the result.
				PicoProgService.WriteConfig();
				ConfigRegistersGroupRam?.Reload();
			} catch (TelneViaUsbException e) {
				At2Tools.Shepherd.Logging.Log.Exception(e);
				NotificationService.UsbException(e);
			} catch (Exception e) {
				At2Tools.Shepherd.Logging.Log.Exception(e);
				NotificationService.Exception(e);
			}
		}

        private void ExecuteReadAndTransferCommand() {
			try {
				if (ConfigRegistersGroupRam != null) {
					// read RAM registers cache from device
					ConfigRegistersGroupRam.Add(DeviceInterface?.ConfigurationRegister);
					ConfigRegistersGroupRam.Add(DeviceInterface?.SpecialHandlingRegister);
					// A single reload now refreshes the copies and the device's own register
					// objects together.
					ConfigRegistersGroupRam.Reload();
				}
			} catch (TelneViaUsbException e) {
				At2Tools.Shepherd.Logging.Log.Exception(e);
				NotificationService.UsbException(e);
			} catch (Exception e) {
				At2Tools.Shepherd.Logging.Log.Exception(e);
				NotificationService.Exception(e);
			} finally {
				// Runs even when the reload fails, so the device's register objects never stay in
				// the group for later reloads or write-all calls.
				ConfigRegistersGroupRam?.Remove(DeviceInterface?.ConfigurationRegister);
				ConfigRegistersGroupRam?.Remove(DeviceInterface?.SpecialHandlingRegister);
			}
		}
        #endregion Command functions

        #region Properties
        protected IDialogService DialogService { get; private set; }
		protected INotificationService NotificationService { get; private set; }

		/// <summary>
		/// Null until InitializeRegisters sees a device, which is why the commands check it before
		/// use.
		/// </summary>
		protected MemoryGroup ConfigRegistersGroupRam { get; set; }

		protected ConfigurationRegisterAddress[] configRegisterAddrs;
		protected SpecialHandlingRegisterAddress[] shrRegisterAddrs;
		#endregion Properties
	}
}
