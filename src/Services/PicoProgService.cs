/*
 * Manages the link to a PicoProg programmer and the AS6031-family measurement chip behind it, and
 * guards every device operation on the initialized, measuring and dummy states. Devices come from
 * the shared device manager. InitializePicoProg opens one, builds the AS6031 interface, loads the
 * default config and rebuilds the data buffers. InvalidateDeviceInterface and the disconnect
 * handler tear the device down, caching the custom-flag monitors for the next one. Three
 * dispatcher timers poll results in manual mode, retry the chip after a disconnect and watch a
 * Lite's active IO interface, while two observable collections mirror user-picked memory words and
 * flags onto the live device.
 */
using At2Tools.Common.Utilities;
using At2Tools.Shepherd.Logging;
using At2Tools.Shepherd.Config;
using TelneVia.Common.Services.Interfaces;
using TelneVia.Usb;
using static TelneVia.Usb.AS6031;
using TelneVia.UltrasonicEvalSoftware.Localization;
using TelneVia.UltrasonicEvalSoftware.Models;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace TelneVia.UltrasonicEvalSoftware.Services
{
    /// <summary>
    /// Holds at most one live AS6031 interface at a time and replaces it as PicoProg devices are
    /// added, removed, selected or lost.
    /// </summary>
    public class PicoProgService : IPicoProgService
    {
        /// <summary>
        /// Raised from the DeviceInterface setter only when the stored reference changes, including
        /// when it becomes null on teardown or disconnect.
        /// </summary>
        public event EventHandler DeviceChanged;

        /// <summary>
        /// Raised only when IsMeasuring actually flips, so repeated assignments of the same value
        /// stay silent.
        /// </summary>
        public event EventHandler MeasurementStateChanged;

        protected AS6031 DeviceInterface {
            get {
                return deviceInterface;
            }
            private set {
                // Assigning an equal value again raises no DeviceChanged, so subscribers only hear
                // real device swaps.
                if (!Object.Equals(deviceInterface, value)) {
                    deviceInterface = value;
                    DeviceChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        private AS6031 deviceInterface;

        protected bool IsMeasuring {
            get {
                return isMeasuring;
            }
            private set {
                if (!Object.Equals(isMeasuring, value)) {
                    isMeasuring = value;
                    MeasurementStateChanged?.Invoke(this, EventArgs.Empty);
                }
            }
        }
        private bool isMeasuring;

        /// <summary>
        /// When false, edits to MonitoredMemoryItems still rebuild the CPU data-cache buffers but
        /// are not pushed into the device's CustomMemoryMonitor.
        /// </summary>
        public bool AutoUpdateCustomMemoryMonitor { get; set; } = true;

        /// <summary>
        /// When false, edits to MonitoredCustomFlags are not mirrored onto the device's
        /// CustomFlagsFacade.
        /// </summary>
        public bool AutoUpdateCustomFlagsMemoryMonitor { get; set; } = true;

        /// <summary>
        /// User-selected memory words that outlive any one device: InitializePicoProg copies them,
        /// in list order, into each new device's CustomMemoryMonitor.
        /// </summary>
        protected ObservableCollection<DWord> MonitoredMemoryItems { get; private set; }
        /// <summary>
        /// Custom-flags memory group taken from the last device in InvalidateDeviceInterface and
        /// reattached to the next device in InitializePicoProg.
        /// </summary>
        private MemoryGroup monitoredCustomFlagsMemoryGroupCache = null;

        /// <summary>
        /// User-selected custom flags; MonitoredCustomFlags_CollectionChanged mirrors edits onto
        /// the live device's CustomFlagsFacade.
        /// </summary>
        protected ObservableCollection<CustomFlagFacade> MonitoredCustomFlags { get; private set; }
        /// <summary>
        /// Companion to monitoredCustomFlagsMemoryGroupCache; both must be non-null before
        /// InitializePicoProg reattaches them.
        /// </summary>
        CustomFlagsObservableCollection monitoredCustomFlagsCollectionCache = null;

        /// <summary>
        /// Reset at every (re)initialization and teardown, so IsInitialized and the other derived
        /// flags below follow the current connection.
        /// </summary>
        protected PicoProgInfo PicoProgInfo { get; private set; }

        protected bool IsInitialized { get { return PicoProgInfo.IsInitialized; } }
        protected bool IsDummy { get { return PicoProgInfo.IsPicoProgDummy; } }
        /// <summary>
        /// The Serial interface type marks the Lite variant, which alone gets the IO-interface
        /// polling timer and bootloader entry.
        /// </summary>
        protected bool IsPicoProgLite { get { return (PicoProgInfo.InterfaceType == PicoProgInterface.PicoProgInterfaceType.Serial); } }

        /// <summary>
        /// Ticks at Render priority, ahead of input and background work queued on the same
        /// dispatcher.
        /// </summary>
        private DispatcherTimer timerMeasurement = new DispatcherTimer(DispatcherPriority.Render);
        /// <summary>
        /// Starts at 100 ms; a manual-mode StartMeasurement overwrites it with the interval the
        /// device returns, and that value stays until the next manual start.
        /// </summary>
        private TimeSpan MeasurementUpdateInterval { get; set; } = TimeSpan.FromMilliseconds(100);

        private DispatcherTimer timerCheckCommunication = new DispatcherTimer();
        private DispatcherTimer timerCheckIoInterfaceType = new DispatcherTimer();

        /// <summary>
        /// Only InitializePicoProg takes this lock, so it keeps initializations from overlapping
        /// and guards nothing else.
        /// </summary>
        private readonly object deviceLock = new object();

        private INotificationService NotificationService { get; }
        private IDialogService DialogService { get; }
        private IDataCacheService DataCacheService { get; }

        /// <summary>
        /// Latched after one invalid-interface warning so the 3 s poll doesn't repeat it; cleared
        /// when SPI or UART is seen again or on teardown.
        /// </summary>
        private bool isNotifiedInvalidIoInterface = false;

        public PicoProgService(INotificationService notificationService,
                               IDialogService dialogService,
                               IDataCacheService dataCacheService)
        {
            NotificationService = notificationService;
            DialogService = dialogService;
            DataCacheService = dataCacheService;

            // Initialize PicoProg and applications info
            PicoProgInfo = new PicoProgInfo();
            // Cleared before anything reads IsInitialized, which the timers and every guard below
            // query.
            PicoProgInfo.Reset();

            // Initialize PicoProg firmware path
            PicoProgInfo.FirmwarePath = Utils.getAbsolutePathFromRelative("PicoProgFW_GP31_GP40_v06.hex");
            // Mirrored into the shared device manager so both sides start with the same firmware
            // path.
            PicoProgInterface.SharedDeviceManager.FirmwarePath = PicoProgInfo.FirmwarePath;

            // Monitored memory items
            MonitoredMemoryItems = new ObservableCollection<DWord>();
            // Hooked before any caller can reach the collection, so every edit, including the
            // first, rebuilds the CPU buffers and updates the device monitor.
            MonitoredMemoryItems.CollectionChanged += MonitoredMemoryItems_CollectionChanged;

            // Monitored device custom flags
            MonitoredCustomFlags = new ObservableCollection<CustomFlagFacade>();
            MonitoredCustomFlags.CollectionChanged += MonitoredCustomFlags_CollectionChanged;

            // Timer that updates the measurement results with a fixed rate
            timerMeasurement.Interval = MeasurementUpdateInterval;
            // In manual mode this tick is what pulls new results; it does nothing while no device
            // interface exists.
            timerMeasurement.Tick += (s, e) =>
            {
                DeviceInterface?.MeasurementUpdate();
            };

            // Timer that checks the device communication, e.g. USB free -> PicoProg used by DAQ
            timerCheckCommunication.Interval = TimeSpan.FromMilliseconds(1000);
            // Started by DeviceInterface_Disconnected: once a second it probes the first listed
            // PicoProg's chip, stops itself if no device is listed, and re-initializes once the
            // chip answers.
            timerCheckCommunication.Tick += (s, e) =>
            {
                if (PicoProgInterface.SharedDeviceManager.Devices.Count == 0)
                {
                    timerCheckCommunication.Stop();
                    return;
                }

                // Only the first device is probed, the same choice InitializePicoProg makes when
                // it is given no device.
                PicoProgInterface d = PicoProgInterface.SharedDeviceManager.Devices.First();
                if (d != null)
                { 
                    if (d.TestChipConnection())
                    {
                        timerCheckCommunication.Stop();
                        // Stopped first so another tick can't begin a second initialization while
                        // this one runs, for example while the firmware dialog is open.
                        InitializePicoProg(d);
                    }
                }
            };

            // Timer that checks the IO interface type on PicoPorg Lite
            timerCheckIoInterfaceType.Interval = TimeSpan.FromMilliseconds(3000);
            // Every 3 s on an initialized, idle Lite, reads the active IO interface; only SPI and
            // UART count as valid.
            timerCheckIoInterfaceType.Tick += (s, e) =>
            {
                if (IsInitialized && DeviceInterface != null && !IsMeasuring && IsPicoProgLite)
                {
                    try
                    {
                        PicoProgInterface.IoInterfaceType t = (DeviceInterface.PicoProgInterface as PicoProgLite).ReadActiveInterface();

                        if (t == PicoProgInterface.IoInterfaceType.Spi || t == PicoProgInterface.IoInterfaceType.Uart)
                        {
                            isNotifiedInvalidIoInterface = false;
                        }
                        else if (!isNotifiedInvalidIoInterface)
                        {
                            // Paused while base params refresh and the warning shows, and
                            // restarted only after the latch is set, so no tick can re-enter and
                            // warn twice.
                            timerCheckIoInterfaceType.Stop();

                            // Refreshes IsCommunicationOk through TestCommunication before the
                            // user is warned, so the status shown matches the bad interface.
                            UpdateDeviceBaseParams();

                            NotificationService.Warning(Strings.ErrorIoInterfaceMessage,
                                                        Strings.ErrorIoInterfaceTitle);

                            isNotifiedInvalidIoInterface = true;
                            timerCheckIoInterfaceType.Start();

                        }
                    }
                    catch (Exception ex)
                    {
                        // Read failures are only logged; the next tick tries again.
                        Log.Exception(ex);
                    }
                }
            };
        }

        public virtual void Initialize()
        {
            // From here on, devices added to or removed from the shared manager are handled by
            // PicoProgDevices_CollectionChanged.
            PicoProgInterface.SharedDeviceManager.Devices.CollectionChanged += PicoProgDevices_CollectionChanged;

            // Invoke runs the work synchronously on the application's UI dispatcher, so callers on
            // other threads block until it ends and any dialog or notification it raises runs on
            // the UI thread.
            Application.Current.Dispatcher.Invoke(() =>
            {
                InitializePicoProg();
            });
        }

        public virtual void ReInitialize(PicoProgInterface picoProg = null)
        {
            // Teardown, then setup, in one dispatcher call; a null argument lets
            // InitializePicoProg pick the first listed device or a dummy.
            Application.Current.Dispatcher.Invoke(() =>
            {
                InvalidateDeviceInterface();
                InitializePicoProg(picoProg);
            });
        }

        /// <summary>
        /// Returns PicoProgInfo.IsInitialized. The device is the one given, else the first listed,
        /// else a dummy if Settings.AllowDummyDevice; with none of these it returns false and
        /// leaves the info reset. After Open and Init it fills the info record, then runs
        /// configuration only if the chip is reachable.
        /// </summary>
        protected virtual bool InitializePicoProg(PicoProgInterface picoProg = null)
        {
            lock (deviceLock)
            {
                // Make sure all PicoProg and device information is reset
                PicoProgInfo.Reset();

                timerMeasurement.Stop();
                // Measurement state is cleared before switching devices so the guards in other
                // methods see an idle service.
                IsMeasuring = false;

                if (picoProg == null)
                {
                    if (PicoProgInterface.SharedDeviceManager.Devices.Count > 0)
                    {
                        picoProg = PicoProgInterface.SharedDeviceManager.Devices.First();
                    }
                    else if (Settings.AllowDummyDevice)
                    {
                        // A dummy is used only when no real device is listed and the settings
                        // allow it.
                        picoProg = new PicoProgDummy();
                    }
                }

                if (picoProg != null)
                {
                    // Check if the current PicoProg firmware exists, if not then show some dialog to ask the user to browse for the correct firmware file
                    if (!File.Exists(PicoProgInfo.FirmwarePath))
                    {
                        // Only when the stored firmware file is missing; whatever path the dialog
                        // returns replaces it.
                        PicoProgInfo.FirmwarePath = DialogService.OpenFile(
                            Strings.DialogOpenPicoProgFirmwareTitle,
                            Strings.DialogOpenPicoProgFirmwareFilter,
                            1
                        );
                    }

                    try
                    {
                        // Open returning false is reported as a busy device, and nothing is
                        // initialized.
                        if (picoProg.Open())
                        {
                            // Connect and initialize the measurement device
                            DeviceInterface = new AS6031(picoProg);
                            // Init must finish before ChipType is read a few lines below.
                            DeviceInterface.Init();

                            // Update the initialized PicoProg and applications info
                            PicoProgInfo.IsInitialized = true;
                            PicoProgInfo.IsPicoProgDummy = (picoProg.Type == PicoProgInterface.PicoProgInterfaceType.Dummy);
                            PicoProgInfo.FirmwareVersion = picoProg.ReadPicoProgFirmwareVersion();
                            PicoProgInfo.InterfaceType = picoProg.Type;
                            PicoProgInfo.IoInterfaceType = picoProg.IoType;
                            PicoProgInfo.ChipType = DeviceInterface.ChipType;

                            // Load the measurement device configuration and update the chip specific values if the communication is available
                            if ((PicoProgInfo.ChipType != ChipType.None) || picoProg.TestChipConnection())
                            {
                                // Start from default
                                LoadDefaultConfig();

                                // Disable watchdog
                                DeviceInterface.DisableWatchdog();

                                // Update device hardware parameters 
                                UpdateDeviceBaseParams();

                                // Clear and re-initialize the data buffers
                                DataCacheService.ClearDataBuffers();
                                // Buffers are cleared and then rebuilt against the new interface
                                // so none keeps referring to the previous device.
                                DataCacheService.InitializeDataBuffers(DeviceInterface);

                                // Setup deviec logger format and locale
                                DeviceInterface.Logger.Locale = CultureInfo.InvariantCulture;
                                // Invariant culture with a dot decimal separator makes the
                                // logger's output independent of the PC's regional settings.
                                DeviceInterface.Logger.UseCommaAsDecimalSeparator = false;

                                // Cleanup custom memory monitors
                                MemoryGroup memoryGroup = DeviceInterface.CustomMemoryMonitor;
                                if (memoryGroup != null)
                                {
                                    // Whatever the new monitor held is dropped so it carries
                                    // exactly the user's MonitoredMemoryItems, in list order,
                                    // before being bound to the new interface.
                                    memoryGroup.Clear();

                                    // Add user selected items
                                    foreach (DWord d in MonitoredMemoryItems)
                                    {
                                        memoryGroup.Add(d);
                                    }

                                    memoryGroup.ReplaceDevice(DeviceInterface);
                                }

                                // Custom flags memory monitor
                                if ((monitoredCustomFlagsCollectionCache != null) && (monitoredCustomFlagsMemoryGroupCache != null))
                                {
                                    DeviceInterface.CustomFlagsFacade = monitoredCustomFlagsCollectionCache;
                                    DeviceInterface.CustomFlagsMemoryMonitor = monitoredCustomFlagsMemoryGroupCache;
                                    DeviceInterface.CustomFlagsMemoryMonitor?.ReplaceDevice(DeviceInterface);
                                }

                                // Register on disconnected event of the measurement device
                                DeviceInterface.Disconnected += DeviceInterface_Disconnected;
                            }

                            // Start the timer for checking the active IO interface
                            if (PicoProgInfo.IsInitialized && IsPicoProgLite)
                            {
                                timerCheckIoInterfaceType.Start();
                            }
                        }
                        else
                        {
                            NotificationService.Warning(Strings.ErrorDeviceBusyMessage,
                                                            Strings.ErrorDeviceBusyTitle);
                        }
                    }
                    catch (TelneViaUsbException ex)
                    {
                        // USB errors carry their code in the title, other exceptions use the plain
                        // title; both messages name the firmware path.
                        Log.Exception(ex);
                        NotificationService.Error(string.Format(Strings.ErrorPicoProgFirmwareDownloadFailedMessage, PicoProgInfo.FirmwarePath),
                                                      $"{Strings.ErrorPicoProgFirmwareDownloadFailedTitle} (Code: {ex.Code})");
                    }
                    catch (Exception ex)
                    {
                        Log.Exception(ex);
                        NotificationService.Error(string.Format(Strings.ErrorPicoProgFirmwareDownloadFailedMessage, PicoProgInfo.FirmwarePath),
                                                  Strings.ErrorPicoProgFirmwareDownloadFailedTitle);
                    }
                }

                return PicoProgInfo.IsInitialized;
            }
        }

        protected virtual void InvalidateDeviceInterface()
        {
            // Captures and the measurement are stopped while DeviceInterface is still set, because
            // StopMeasurement checks for it and for IsMeasuring.
            DataCacheService.StopCapturingAll();
            StopMeasurement();

            // Stop the timers
            timerMeasurement.Stop();
            timerCheckIoInterfaceType.Stop();

            // Cleared so the next device can raise its own invalid-interface warning.
            isNotifiedInvalidIoInterface = false;
            IsMeasuring = false;

            if (DeviceInterface != null)
            {
                // Save memory monitors for device replacement
                monitoredCustomFlagsCollectionCache = DeviceInterface.CustomFlagsFacade;
                monitoredCustomFlagsMemoryGroupCache = DeviceInterface.CustomFlagsMemoryMonitor;

                DeviceInterface.Disconnected -= DeviceInterface_Disconnected;
                // Setting null raises DeviceChanged.
                DeviceInterface = null;
            }

            // Make sure all PicoProg and device information is reset
            PicoProgInfo.Reset();
        }

        /// <summary>
        /// Null forces a re-initialization with automatic choice. Otherwise it re-initializes only
        /// when no device is live, the live one is a dummy, or the Uuid differs, so selecting the
        /// current device again does nothing.
        /// </summary>
        public virtual void SelectPicoProgDevice(PicoProgInterface picoProg)
        {
            if (picoProg == null)
            {
                ReInitialize(null);
            }
            else 
            {
                if ((DeviceInterface == null) || IsDummy || !DeviceInterface.PicoProgInterface.Uuid.Equals(picoProg.Uuid))
                {
                    ReInitialize(picoProg);
                }
            }
        }

        /// <summary>
        /// On Add, the first non-null new device is taken only when no real device is live, and any
        /// later items are ignored. On Remove, the service re-initializes only if the removed
        /// device's Uuid matches the live one, which then picks the next listed device or a dummy.
        /// </summary>
        private void PicoProgDevices_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            switch(e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (PicoProgInterface i in e.NewItems)
                    {
                        if (i != null)
                        {
                            if ((DeviceInterface == null) || IsDummy)
                            {
                                // The retry timer is stopped so it can't initialize a different
                                // device at the same time.
                                timerCheckCommunication.Stop();
                                SelectPicoProgDevice(i);
                                return;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (PicoProgInterface i in e.OldItems)
                    {
                        if (i != null)
                        { 
                            if (DeviceInterface != null && !IsDummy)
                            {
                                if (DeviceInterface.PicoProgInterface.Uuid.Equals(i.Uuid))
                                {
                                    timerCheckCommunication.Stop();
                                    ReInitialize();
                                    return;
                                }
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Handles loss of the live device. Unlike InvalidateDeviceInterface it doesn't call
        /// PicoProgInfo.Reset: only ChipType and IsCommunicationOk are cleared, and the guards
        /// elsewhere fail through the null DeviceInterface.
        /// </summary>
        private void DeviceInterface_Disconnected()
        {
            DataCacheService.StopCapturingAll();

            try {
                try {
                    // Stopping a device that has just been lost may throw; the error is only
                    // logged and the finally block always finishes the teardown.
                    DeviceInterface.StopMeasurement();
                } catch (Exception ex) {
                    Log.Exception(ex);
                }
            } finally {
                timerMeasurement.Stop();
                IsMeasuring = false;

                DeviceInterface.Disconnected -= DeviceInterface_Disconnected;
                DeviceInterface = null;

                // Make sure all device information is reset
                PicoProgInfo.ChipType = ChipType.None;
                PicoProgInfo.IsCommunicationOk = false;

                // Starts the 1 s retry, which re-initializes as soon as the chip answers again.
                timerCheckCommunication.Start();
            }
        }

        public virtual void ResetDeviceSystem()
        {
            // Like most operations below, this does nothing unless a real, initialized, idle
            // device is present, and USB errors are only logged.
            if (IsInitialized && (DeviceInterface != null) && !IsMeasuring && !IsDummy)
            {
                try
                {
                    DeviceInterface.SystemReset();
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        public virtual void UpdateDeviceBaseParams()
        {
            if (IsInitialized && (DeviceInterface != null) && !IsMeasuring)
            {
                try
                {
                    // The communication result is stored before HSC calibration and the VCC
                    // reload, so it is kept even if either of those throws.
                    PicoProgInfo.IsCommunicationOk = DeviceInterface.TestCommunication();

                    DeviceInterface.CalibrateHSC();
                    DeviceInterface.ReloadVCCVoltage();
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        public virtual void LoadDefaultConfig()
        {
            if (DeviceInterface != null)
            {
                LoadDefaultConfig(DeviceInterface.ChipType);
            }
        }

        /// <summary>
        /// Only AS6031 and AS6040 map to a config file next to the application; for any other chip
        /// type no file is chosen and nothing loads.
        /// </summary>
        public virtual void LoadDefaultConfig(ChipType chipType)
        {
            if (DeviceInterface != null)
            {
                var path = "";

                switch (chipType)
                {
                    case ChipType.AS6031:
                        path = Utils.getAbsolutePathFromRelative("AS6031.cfg");
                        break;
                    case ChipType.AS6040:
                        path = Utils.getAbsolutePathFromRelative("AS6040.cfg");
                        break;
                }

                // If the file is missing, the device keeps its current configuration and no error
                // is raised.
                if (File.Exists(path))
                {
                    DeviceInterface.LoadConfig(path);
                }
            }
        }

        /// <summary>
        /// Returns the live interface, or null while no device is connected.
        /// </summary>
        public AS6031 GetDeviceInterface()
        {
            return DeviceInterface;
        }

        public PicoProgInfo GetPicoProgInfo()
        {
            return PicoProgInfo;
        }

        public bool GetIsMeasuring()
        {
            return IsMeasuring;
        }

        public ICollection<PicoProgInterface> GetPicoProgDevices()
        {
            // Returns the shared manager's live device list rather than a copy.
            return PicoProgInterface.SharedDeviceManager.Devices;
        }

        public ICollection<DWord> GetMonitoredMemoryItems()
        {
            // Returns the live collection, so callers adding or removing items trigger
            // MonitoredMemoryItems_CollectionChanged.
            return MonitoredMemoryItems;
        }

        public ICollection<CustomFlagFacade> GetMonitoredCustomFlags()
        {
            // Returns the live collection, so callers' edits go through
            // MonitoredCustomFlags_CollectionChanged.
            return MonitoredCustomFlags;
        }

        public virtual void LoadConfig(String path)
        {
            DeviceInterface.LoadConfig(path);
        }

        public virtual void WriteConfig()
        {
            // Writes the configuration to the chip only on a real, initialized, idle device.
            if (IsInitialized && (DeviceInterface != null) && !IsMeasuring && !IsDummy)
            {
                try
                {
                    DeviceInterface.WriteConfig();
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        public void ClearResetFlag()
        {
            if (IsInitialized && (DeviceInterface != null))
            {
                try
                {
                    DeviceInterface.ClearSystemStatusResetFlag();
                    // Status is reloaded right after clearing so the cached status matches the
                    // chip.
                    DeviceInterface.ReloadSystemStatus();
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        public void ClearErrorFlag()
        {
            if (IsInitialized && (DeviceInterface != null))
            {
                try
                {
                    DeviceInterface.ClearSystemStatusErrorFlag();
                    // Reload afterwards so the cleared error flag shows up in the cached status.
                    DeviceInterface.ReloadSystemStatus();
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        public void ReloadSystemStatus()
        {
            if (IsInitialized && (DeviceInterface != null))
            {
                try
                {
                    DeviceInterface.ReloadSystemStatus();
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        public void ReloadVcc()
        {
            if (IsInitialized && (DeviceInterface != null) && !IsDummy)
            {
                try
                {
                    DeviceInterface.ReloadVCCVoltage();
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        public void ReloadErrorFlags()
        {
            if (IsInitialized && (DeviceInterface != null) && !IsMeasuring)
            {
                try
                {
                    // Reads error flags only while idle, so the read doesn't interleave with a
                    // running measurement.
                    DeviceInterface.StatusResultRegister.ReloadErrorFlags();
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        public void ReloadCustomFlags()
        {
            // Also needs a CustomFlagsFacade, which exists only after the device provides one or
            // InitializePicoProg reattaches the cached one.
            if (IsInitialized && (DeviceInterface != null) && (DeviceInterface.CustomFlagsFacade != null) && !IsMeasuring)
            {
                try
                {
                    DeviceInterface.CustomFlagsFacade.Reload();
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        /// <summary>
        /// Manual mode runs synchronously, with the host polling through timerMeasurement;
        /// InternalHighPerformance runs asynchronously on a high-performance timer; any other mode
        /// runs asynchronously on the normal timer.
        /// </summary>
        public void StartMeasurement(MeasurementTimerMode timerMode)
        {
            if (IsInitialized && (DeviceInterface != null) && !IsMeasuring && !IsDummy)
            {
                // Stop check communication timer
                timerCheckCommunication.Stop();
                timerCheckIoInterfaceType.Stop();

                bool asyncMode = (timerMode != MeasurementTimerMode.Manual);
                bool useHighPerfTimer = (timerMode == MeasurementTimerMode.InternalHighPerformance);

                try
                {
                    // If setup reports false, the user is asked to force it; if they decline, the
                    // measurement still starts with the setup as it is.
                    if (DeviceInterface.SetupMeasurement())
                    {
                        /* Ok */
                    }
                    else if (DialogService.Confirm(Strings.DialogSetupMeasurement,
                                                    Assembly.GetEntryAssembly().GetCustomAttribute<AssemblyTitleAttribute>().Title,
                                                    MessageBoxButton.YesNo,
                                                    MessageBoxImage.Question,
                                                    MessageBoxResult.Yes,
                                                    MessageBoxResult.No))
                    {
                        DeviceInterface.SetupMeasurement(true);
                    }

                    // The returned interval is in milliseconds and matters only in manual mode
                    // when positive: 250 makes timerMeasurement call MeasurementUpdate every 250
                    // ms.
                    int interval = DeviceInterface.StartMeasurement(asyncMode, useHighPerfTimer);

                    if (!asyncMode && (interval > 0))
                    {
                        MeasurementUpdateInterval = TimeSpan.FromMilliseconds(interval);
                        timerMeasurement.Interval = MeasurementUpdateInterval;
                        timerMeasurement.Start();
                    }
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }

                // Taken from the device rather than assumed, so a failed start leaves IsMeasuring
                // false.
                IsMeasuring = DeviceInterface.MeasurementIsRunning;
            }
        }

        public void StopMeasurement()
        {
            if (IsInitialized && (DeviceInterface != null) && IsMeasuring && !IsDummy)
            {
                try 
                {
                    // The timer is stopped before the device so no tick calls MeasurementUpdate on
                    // a stopping measurement.
                    timerMeasurement.Stop();
                    DeviceInterface.StopMeasurement();

                    // Sync with updated results
                    DeviceInterface.ReloadSystemStatus();
                    DeviceInterface.ReloadVCCVoltage();
                } 
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }

                // Taken from the device, so a stop that failed keeps IsMeasuring true.
                IsMeasuring = DeviceInterface.MeasurementIsRunning;

                // IO-interface polling, paused by StartMeasurement, resumes only on a Lite.
                if (IsPicoProgLite)
                {
                    timerCheckIoInterfaceType.Start();
                }
            }
        }

        public void EnableWatchdog()
        {
            if (IsInitialized && (DeviceInterface != null) && !IsDummy)
            {
                try
                {
                    DeviceInterface.EnableWatchdog();
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        public void DisableWatchdog()
        {
            if (IsInitialized && (DeviceInterface != null) && !IsDummy)
            {
                try
                {
                    DeviceInterface.DisableWatchdog();
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        public void RemoteCommand(RemoteCommand command, object param = null)
        {
            if (IsInitialized && (DeviceInterface != null) && !IsDummy)
            {
                try
                {
                    // The command goes through the device's Invoke, with null as its second
                    // argument and param as its third.
                    DeviceInterface.Invoke(command, null, param);
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        public void MeasurementTaskRequest(MeasureTaskRequestParams param)
        {
            // Task requests are refused while measuring.
            if (IsInitialized && (DeviceInterface != null) && !IsMeasuring && !IsDummy)
            {
                try
                {
                    DeviceInterface.Invoke(param);
                }
                catch (TelneViaUsbException ex)
                {
                    Log.Exception(ex);
                }
            }
        }

        /// <summary>
        /// For pins 0 to 5, if the pin isn't set as an output its selection becomes
        /// DirectionAndInputData; pin 3 sets both the AS6031 and AS6040 fields. Any other index is
        /// ignored, and this method only changes the register object, without writing to the chip.
        /// </summary>
        public void UpdateGeneralPurposeSelection(Int32 gpioIdx)
        {
            if (IsInitialized && (DeviceInterface != null))
            {
                ConfigurationRegisterMemory c = DeviceInterface.ConfigurationRegister;

                switch (gpioIdx)
                {
                    case 0:
                        if (c.GP0_DIR != GeneralPurposeControl_Direction.Output)
                        {
                            c.GP0_SEL = GeneralPurposeControl_Selection0.DirectionAndInputData;
                        }
                        break;
                    case 1:
                        if (c.GP1_DIR != GeneralPurposeControl_Direction.Output)
                        {
                            c.GP1_SEL = GeneralPurposeControl_Selection1.DirectionAndInputData;
                        }
                        break;
                    case 2:
                        if (c.GP2_DIR != GeneralPurposeControl_Direction.Output)
                        {
                            c.GP2_SEL = GeneralPurposeControl_Selection2.DirectionAndInputData;
                        }
                        break;
                    case 3:
                        if (c.GP3_DIR != GeneralPurposeControl_Direction.Output)
                        {
                            c.GP3_SEL = GeneralPurposeControl_Selection3.DirectionAndInputData;
                            c.GP3_SEL_AS6040 = GeneralPurposeControl_Selection3_AS6040.DirectionAndInputData;
                        }
                        break;
                    case 4:
                        if (c.GP4_DIR != GeneralPurposeControl_Direction.Output)
                        {
                            c.GP4_SEL = GeneralPurposeControl_Selection4.DirectionAndInputData;
                        }
                        break;
                    case 5:
                        if (c.GP5_DIR != GeneralPurposeControl_Direction.Output)
                        {
                            c.GP5_SEL = GeneralPurposeControl_Selection5.DirectionAndInputData;
                        }
                        break;
                    default:
                        return;
                }
            }
        }

        public void EnablePicoProgLiteBootloader()
        {
            // Only for a Lite (Serial type) that isn't measuring.
            if ((DeviceInterface != null) && (DeviceInterface.PicoProgInterface != null) && (DeviceInterface.PicoProgInterface.Type == PicoProgInterface.PicoProgInterfaceType.Serial) && !IsMeasuring)
            {
                // Polling stops first so no tick tries to read the IO interface while the Lite is
                // in bootloader mode.
                timerCheckIoInterfaceType.Stop();

                (DeviceInterface.PicoProgInterface as PicoProgLite).EnterBootloaderMode();
            }
        }

        /// <summary>
        /// Every change stops and clears all CPU buffers, then rebuilds them from the first 8
        /// items. With 10 items, items 1 to 8 get buffers labelled "CPU Value: 1" to "CPU Value: 8"
        /// and items 9 and 10 get none; a null item is skipped but keeps its number.
        /// </summary>
        private void MonitoredMemoryItems_CollectionChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            ObservableCollection<SeriesBuffer<double>> collection = DataCacheService.GetCpuDataCacheBuffers();

            foreach (SeriesBuffer<double> buffer in collection)
                buffer.Stop();

            collection.Clear();

            for (int n = 0; n < 8; n++)
            {
                if (MonitoredMemoryItems.Count - 1 >= n)
                {
                    DWord dWord = MonitoredMemoryItems[n];
                    if (dWord != null)
                        collection.Add(new SeriesBuffer<double>(string.Format("CPU Value: {0}", n + 1), dWord, nameof(DWord.CalculatedValue), DataCacheService.BufferSize));
                }
            }

            // Buffer rebuilding above runs regardless; only mirroring onto the device honours this
            // switch.
            if (!AutoUpdateCustomMemoryMonitor) return;

            // Only Add, Remove and Reset are mirrored onto the device's CustomMemoryMonitor; with
            // no device the null-conditional calls do nothing.
            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (DWord d in e.NewItems)
                    {
                        if (d != null)
                        {
                            // Each added word is marked Signed before it reaches the device
                            // monitor.
                            d.Signed = true;
                            DeviceInterface?.CustomMemoryMonitor?.Add(d);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (DWord d in e.OldItems)
                    {
                        if (d != null)
                        {
                            DeviceInterface?.CustomMemoryMonitor?.Remove(d);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    DeviceInterface?.CustomMemoryMonitor?.Clear();
                    break;
            }
        }

        private void MonitoredCustomFlags_CollectionChanged(object s, NotifyCollectionChangedEventArgs e)
        {
            // Mirrors Add, Remove and Reset onto the live CustomFlagsFacade when enabled; with no
            // device or facade the null-conditional calls do nothing.
            if (!AutoUpdateCustomFlagsMemoryMonitor) return;

            switch (e.Action)
            {
                case NotifyCollectionChangedAction.Add:
                    foreach (CustomFlagFacade d in e.NewItems)
                    {
                        if (d != null)
                        {
                            DeviceInterface?.CustomFlagsFacade?.Add(d);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach (CustomFlagFacade d in e.OldItems)
                    {
                        if (d != null)
                        {
                            DeviceInterface?.CustomFlagsFacade?.Remove(d);
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Reset:
                    DeviceInterface?.CustomFlagsFacade?.Clear();
                    break;
            }
        }
    }
}
