/*
 * Shared base for view models that drive an AS6031 device through IPicoProgService. It mirrors two
 * service states, the current device interface and whether a measurement runs, and the service's
 * DeviceChanged and MeasurementStateChanged events refresh them. Their setters then re-query the
 * lazily built commands whose CanExecute predicates read them. The device list, monitored memory
 * words and monitored custom flags are collections handed out by the service and edited here in
 * place. Dispose detaches the event handlers, which otherwise keep this instance reachable from
 * the service.
 */
using TelneVia.Common.Commands;
using TelneVia.Common.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.Models;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using TelneVia.Usb;
using static TelneVia.Usb.AS6031;
using System;
using System.Collections.ObjectModel;
using System.Windows.Data;
using At2Tools.Shepherd.Logging;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels
{
    public class PicoProgViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Null while no device is connected; it is assigned only through the DeviceInterface
        /// setter, so command states follow it.
        /// </summary>
        AS6031 deviceInterface;

        bool isMeasuring;

        /// <summary>
        /// Command fields start null; each command property creates its command on first read and
        /// caches it here.
        /// </summary>
        DelegateCommand writeConfigCommand;
        DelegateCommand systemResetCommand;
        DelegateCommand clearResetFlagCommand;
        DelegateCommand clearErrorFlagCommand;
        DelegateCommand reloadSystemStatusCommand;
        DelegateCommand reloadVccCommand;
        DelegateCommand reloadErrorFlagsCommand;
        DelegateCommand reloadCustomFlagsCommand;
        DelegateCommand<MeasurementTimerMode> startMeasurementCommand;
        DelegateCommand stopMeasurementCommand;
        DelegateCommand<bool> watchdogCommand;
        DelegateCommand reinitializeChipCommand;
        DelegateCommand<DWord> addMonitoredMemoryCommand;
        DelegateCommand<DWord> removeMonitoredMemoryCommand;
        DelegateCommand<CustomFlagFacade> addMonitoredCustomFlagCommand;
        DelegateCommand<CustomFlagFacade> removeMonitoredCustomFlagCommand;
        DelegateCommand<int> updateGeneralPurposeSelectionCommand;
        DelegateCommand enablePicoProgLiteBootloaderCommand;

        public PicoProgInfo PicoProgInfo { get; }

        public ObservableCollection<PicoProgInterface> PicoProgDevices { get; }

        public ObservableCollection<DWord> MonitoredMemoryItems { get; }
        public ObservableCollection<CustomFlagFacade> MonitoredCustomFlags { get; }

        public MeasurementTimerMode DefaultMeasurementTimerMode => MeasurementTimerMode.InternalHighPerformance;

        public AS6031 DeviceInterface
        {
            get
            {
                return deviceInterface;
            }
            protected set
            {
                // Command states are re-evaluated only on an actual change: every refreshed
                // command has a predicate that reads DeviceInterface, IsDummy (itself derived from
                // the device) or, for the bootloader command, SelectedPicoProgDevice.
                if (SetProperty(ref deviceInterface, value))
                {
                    WriteConfigCommand.RaiseCanExecuteChangedDispatched();
                    SystemResetCommand.RaiseCanExecuteChangedDispatched();
                    ClearResetFlagCommand.RaiseCanExecuteChangedDispatched();
                    ClearErrorFlagCommand.RaiseCanExecuteChangedDispatched();
                    ReloadSystemStatusCommand.RaiseCanExecuteChangedDispatched();
                    ReloadVccCommand.RaiseCanExecuteChangedDispatched();
                    ReloadErrorFlagsCommand.RaiseCanExecuteChangedDispatched();
                    ReloadCustomFlagsCommand.RaiseCanExecuteChangedDispatched();
                    StartMeasurementCommand.RaiseCanExecuteChangedDispatched();
                    StopMeasurementCommand.RaiseCanExecuteChangedDispatched();
                    WatchdogCommand.RaiseCanExecuteChangedDispatched();
                    EnablePicoProgLiteBootloaderCommand.RaiseCanExecuteChangedDispatched();
                    // SelectedPicoProgDevice has no field of its own and is read from
                    // DeviceInterface, so its change notice is raised here.
                    OnPropertyChanged(nameof(SelectedPicoProgDevice));
                }
            }
        }
        public bool IsMeasuring
        {
            get
            {
                return isMeasuring;
            }
            protected set
            {
                // Refreshes exactly the seven commands whose predicates test IsMeasuring; the
                // other commands do not depend on it.
                if (SetProperty(ref isMeasuring, value))
                {
                    WriteConfigCommand.RaiseCanExecuteChangedDispatched();
                    SystemResetCommand.RaiseCanExecuteChangedDispatched();
                    ReloadErrorFlagsCommand.RaiseCanExecuteChangedDispatched();
                    ReloadCustomFlagsCommand.RaiseCanExecuteChangedDispatched();
                    StartMeasurementCommand.RaiseCanExecuteChangedDispatched();
                    StopMeasurementCommand.RaiseCanExecuteChangedDispatched();
                    EnablePicoProgLiteBootloaderCommand.RaiseCanExecuteChangedDispatched();
                }
            }
        }
        public PicoProgInterface SelectedPicoProgDevice
        {
            get
            {
                return DeviceInterface?.PicoProgInterface;
            }
            set
            {
                // Setting stores nothing here: the service is asked to select the device, and the
                // getter shows it only after DeviceInterface is replaced, as OnDeviceChanged does.
                PicoProgService.SelectPicoProgDevice(value);
            }
        }

        /// <summary>
        /// Gives false rather than null when there is no device, so predicates can combine it
        /// directly.
        /// </summary>
        public bool IsDummy => DeviceInterface?.IsDummy ?? false;

        internal IPicoProgService PicoProgService { get; private set; }

        /// <summary>
        /// Writing the configuration needs a device that is idle and not a dummy; a dummy device
        /// keeps this command disabled even while no measurement runs.
        /// </summary>
        public DelegateCommand WriteConfigCommand => writeConfigCommand ?? (writeConfigCommand = new DelegateCommand(PicoProgService.WriteConfig, () => DeviceInterface != null && !IsMeasuring && !IsDummy));
        public DelegateCommand SystemResetCommand => systemResetCommand ?? (systemResetCommand = new DelegateCommand(PicoProgService.ResetDeviceSystem, () => DeviceInterface != null && !IsMeasuring && !IsDummy));
        /// <summary>
        /// Clearing flags and reloading status only need a device, so they stay available during a
        /// measurement.
        /// </summary>
        public DelegateCommand ClearResetFlagCommand => clearResetFlagCommand ?? (clearResetFlagCommand = new DelegateCommand(PicoProgService.ClearResetFlag, () => DeviceInterface != null));
        public DelegateCommand ClearErrorFlagCommand => clearErrorFlagCommand ?? (clearErrorFlagCommand = new DelegateCommand(PicoProgService.ClearErrorFlag, () => DeviceInterface != null));
        public DelegateCommand ReloadSystemStatusCommand => reloadSystemStatusCommand ?? (reloadSystemStatusCommand = new DelegateCommand(PicoProgService.ReloadSystemStatus, () => DeviceInterface != null));
        /// <summary>
        /// A VCC reload is blocked on dummy devices but allowed while measuring.
        /// </summary>
        public DelegateCommand ReloadVccCommand => reloadVccCommand ?? (reloadVccCommand = new DelegateCommand(PicoProgService.ReloadVcc, () => DeviceInterface != null && !IsDummy));
        public DelegateCommand ReloadErrorFlagsCommand => reloadErrorFlagsCommand ?? (reloadErrorFlagsCommand = new DelegateCommand(PicoProgService.ReloadErrorFlags, () => DeviceInterface != null && !IsMeasuring));
        /// <summary>
        /// Besides a device and no running measurement, a custom flags facade must exist on the
        /// device.
        /// </summary>
        public DelegateCommand ReloadCustomFlagsCommand => reloadCustomFlagsCommand ?? (reloadCustomFlagsCommand = new DelegateCommand(PicoProgService.ReloadCustomFlags, () => DeviceInterface != null && DeviceInterface.CustomFlagsFacade != null && !IsMeasuring));
        public DelegateCommand<MeasurementTimerMode> StartMeasurementCommand
        {
            get
            {
                return startMeasurementCommand ?? (startMeasurementCommand =
                    new DelegateCommand<MeasurementTimerMode>(
                        PicoProgService.StartMeasurement,
                        (MeasurementTimerMode timerMode) =>
                            {
                                // The requested timer mode plays no part in whether a start is
                                // allowed.
                                return DeviceInterface != null && !IsMeasuring && !IsDummy;
                            }
                        )
                    );
            }
        }
        /// <summary>
        /// Mirror image of start: available only while a measurement runs, and only on a device
        /// that is not a dummy.
        /// </summary>
        public DelegateCommand StopMeasurementCommand => stopMeasurementCommand ?? (stopMeasurementCommand = new DelegateCommand(PicoProgService.StopMeasurement, () => DeviceInterface != null && IsMeasuring && !IsDummy));
        /// <summary>
        /// The bool parameter picks enable or disable; see ExecuteWatchdogCommand.
        /// </summary>
        public DelegateCommand<bool> WatchdogCommand => watchdogCommand ?? (watchdogCommand = new DelegateCommand<bool>(ExecuteWatchdogCommand, (bool enable) => DeviceInterface != null && !IsDummy));
        /// <summary>
        /// No CanExecute predicate is given, and ExecuteReinitializeCommand handles the no-device
        /// case itself.
        /// </summary>
        public DelegateCommand ReinitializeChipCommand => reinitializeChipCommand ?? (reinitializeChipCommand = new DelegateCommand(ExecuteReinitializeCommand));
        /// <summary>
        /// The memory and custom-flag list commands take no predicate; their handlers cope with a
        /// null parameter.
        /// </summary>
        public DelegateCommand<DWord> AddMonitoredMemoryCommand => addMonitoredMemoryCommand ?? (addMonitoredMemoryCommand = new DelegateCommand<DWord>(ExecuteAddMonitoredMemoryCommand));
        public DelegateCommand<DWord> RemoveMonitoredMemoryCommand => removeMonitoredMemoryCommand ?? (removeMonitoredMemoryCommand = new DelegateCommand<DWord>(ExecuteRemoveMonitoredMemoryCommand));
        public DelegateCommand<CustomFlagFacade> AddMonitoredCustomFlagCommand => addMonitoredCustomFlagCommand ?? (addMonitoredCustomFlagCommand = new DelegateCommand<CustomFlagFacade>(ExecuteAddMonitoredCustomFlagCommand));
        public DelegateCommand<CustomFlagFacade> RemoveMonitoredCustomFlagCommand => removeMonitoredCustomFlagCommand ?? (removeMonitoredCustomFlagCommand = new DelegateCommand<CustomFlagFacade>(ExecuteRemoveMonitoredCustomFlagCommand));
        public DelegateCommand<int> UpdateGeneralPurposeSelectionCommand => updateGeneralPurposeSelectionCommand ?? (updateGeneralPurposeSelectionCommand = new DelegateCommand<int>(PicoProgService.UpdateGeneralPurposeSelection, (int i) => DeviceInterface != null));
        public DelegateCommand EnablePicoProgLiteBootloaderCommand
        {
            get
            {
                // Unlike the other device commands it ignores IsDummy: it requires only that no
                // measurement runs and that a selected interface of type PicoProgLite exists.
                return enablePicoProgLiteBootloaderCommand ?? (enablePicoProgLiteBootloaderCommand =
                    new DelegateCommand(
                        PicoProgService.EnablePicoProgLiteBootloader,
                        () => !IsMeasuring && SelectedPicoProgDevice != null && SelectedPicoProgDevice.Type == PicoProgInterface.PicoProgInterfaceType.PicoProgLite
                        )
                    );
            }
        }

        object devicesLock = new object();

        /// <summary>
        /// Order matters here: PicoProgService must be set before DeviceInterface, because the
        /// DeviceInterface setter reads the command properties, which build their commands from
        /// PicoProgService method groups and would fail on a null service.
        /// </summary>
        public PicoProgViewModelBase(
            IPicoProgService picoProgService,
            IAssemblyInfoService assemblyInfoService,
            IHelpService helpService)
            : base(assemblyInfoService, helpService)
        {
            this.PicoProgService = picoProgService;
            // Subscribing before the initial state is read means a change raised during the reads
            // below still reaches the handlers.
            PicoProgService.DeviceChanged += OnDeviceChanged;
            PicoProgService.MeasurementStateChanged += OnMeasurementStateChanged;

            PicoProgInfo = PicoProgService.GetPicoProgInfo();
            DeviceInterface = PicoProgService.GetDeviceInterface();
            // The service must return ObservableCollection instances; any other collection type
            // makes the as-cast yield null, and the property stays null.
            PicoProgDevices = PicoProgService.GetPicoProgDevices() as ObservableCollection<PicoProgInterface>;

            MonitoredMemoryItems = PicoProgService.GetMonitoredMemoryItems() as ObservableCollection<DWord>;
            MonitoredCustomFlags = PicoProgService.GetMonitoredCustomFlags() as ObservableCollection<CustomFlagFacade>;

            // Registers devicesLock with WPF so bound views can read PicoProgDevices when it is
            // modified off the UI thread.
            BindingOperations.EnableCollectionSynchronization(PicoProgDevices, devicesLock);
        }

        /// <summary>
        /// Removes the two handlers added in the constructor; derived classes that override it must
        /// call the base to keep that.
        /// </summary>
        public virtual void Dispose()
        {
            PicoProgService.DeviceChanged -= OnDeviceChanged;
            PicoProgService.MeasurementStateChanged -= OnMeasurementStateChanged;
        }

        protected virtual void OnDeviceChanged(object sender, EventArgs e)
        {
            // The new interface is fetched from the service rather than taken from sender or e,
            // and the setter refreshes commands only if it differs.
            DeviceInterface = PicoProgService.GetDeviceInterface();
        }
        protected virtual void OnMeasurementStateChanged(object sender, EventArgs e)
        {
            // Same pattern as OnDeviceChanged, applied to the measuring flag.
            IsMeasuring = PicoProgService.GetIsMeasuring();
        }

        /// <summary>
        /// Rebuilds MonitoredMemoryItems from the device's custom memory monitor. It returns false
        /// only if an exception was caught and logged, in which case the list may be partly filled;
        /// with no device or no monitor it does nothing and returns true.
        /// </summary>
        protected bool UpdateMonitoredMemoryItems()
        {
            bool success = true;
            if (DeviceInterface?.CustomMemoryMonitor != null)
            {
                try
                {
                    // Automatic service updates of the monitor are paused during the rebuild and
                    // turned back on in finally, even after an exception.
                    PicoProgService.AutoUpdateCustomMemoryMonitor = false;
                    MonitoredMemoryItems.Clear();
                    foreach (DWord d in DeviceInterface.CustomMemoryMonitor.GetItems())
                    {
                        MonitoredMemoryItems.Add(d);
                    }
                }
                catch (Exception ex)
                {
                    success = false;
                    Log.Exception(ex);
                }
                finally
                {
                    PicoProgService.AutoUpdateCustomMemoryMonitor = true;
                }
            }
            return success;
        }
        /// <summary>
        /// Same rebuild as UpdateMonitoredMemoryItems, applied to MonitoredCustomFlags: it takes
        /// each facade the device enumerates and pauses the flags monitor's auto-update meanwhile.
        /// </summary>
        protected bool UpdateMonitoredCustomFlags()
        {
            bool success = true;
            if (DeviceInterface?.CustomFlagsFacade != null)
            {
                try
                {
                    PicoProgService.AutoUpdateCustomFlagsMemoryMonitor = false;
                    MonitoredCustomFlags.Clear();
                    foreach (CustomFlagFacade d in DeviceInterface.CustomFlagsFacade)
                    {
                        MonitoredCustomFlags.Add(d);
                    }
                }
                catch (Exception ex)
                {
                    success = false;
                    Log.Exception(ex);
                }
                finally
                {
                    PicoProgService.AutoUpdateCustomFlagsMemoryMonitor = true;
                }
            }
            return success;
        }

        void ExecuteWatchdogCommand(bool enableWatchdog)
        {
            if (enableWatchdog)
            {
                PicoProgService.EnableWatchdog();
            }
            else
            {
                PicoProgService.DisableWatchdog();
            }
        }

        /// <summary>
        /// Passes the current device's interface, or null when no device is set.
        /// </summary>
        void ExecuteReinitializeCommand()
        {
            if (DeviceInterface != null)
            {
                PicoProgService.ReInitialize(DeviceInterface.PicoProgInterface);
            }
            else
            {
                PicoProgService.ReInitialize(null);
            }
        }
        /// <summary>
        /// A null parameter adds a new DWord built from the current device and 0; an item already
        /// in the list, as judged by Contains and DWord's equality, is not added twice.
        /// </summary>
        void ExecuteAddMonitoredMemoryCommand(DWord memory)
        {
            if (memory == null)
            {
                memory = new DWord(DeviceInterface, 0);
            }
            if (!MonitoredMemoryItems.Contains(memory))
            {
                MonitoredMemoryItems.Add(memory);
            }
        }
        /// <summary>
        /// Null or unlisted items are ignored.
        /// </summary>
        void ExecuteRemoveMonitoredMemoryCommand(DWord memory)
        {
            if ((memory != null) && MonitoredMemoryItems.Contains(memory))
            {
                MonitoredMemoryItems.Remove(memory);
            }
        }
        /// <summary>
        /// A null parameter creates a facade on the device's custom flags memory monitor, which is
        /// null when no device is set; adding follows the same no-duplicate rule as memory items.
        /// </summary>
        void ExecuteAddMonitoredCustomFlagCommand(CustomFlagFacade flag)
        {
            if (flag == null)
            {
                flag = new CustomFlagFacade(DeviceInterface?.CustomFlagsMemoryMonitor);
            }
            if (!MonitoredCustomFlags.Contains(flag))
            {
                MonitoredCustomFlags.Add(flag);
            }
        }
        /// <summary>
        /// Null or unlisted flags are ignored.
        /// </summary>
        void ExecuteRemoveMonitoredCustomFlagCommand(CustomFlagFacade flag)
        {
            if ((flag != null) && MonitoredCustomFlags.Contains(flag))
            {
                MonitoredCustomFlags.Remove(flag);
            }
        }
    }
}
