/*
 * Contract for the service that holds the AS6031 device interface and the PicoProg programmers it
 * can be reached through. Its members cover selecting a programmer, loading, writing and reloading
 * configuration, and reading status, Vcc and flags. It also starts and stops measurements and
 * sends remote commands. It keeps lists of monitored memory words and custom flags, and has events
 * for device and measurement-state changes.
 */
using System;
using System.Collections.Generic;
using TelneVia.Usb;
using static TelneVia.Usb.AS6031;
using TelneVia.UltrasonicEvalSoftware.Models;

namespace TelneVia.UltrasonicEvalSoftware.Services.Interfaces
{
    public interface IPicoProgService
    {
        event EventHandler DeviceChanged;
        event EventHandler MeasurementStateChanged;

        AS6031 GetDeviceInterface();
        PicoProgInfo GetPicoProgInfo();
        bool GetIsMeasuring();
        ICollection<PicoProgInterface> GetPicoProgDevices();
        ICollection<DWord> GetMonitoredMemoryItems();
        ICollection<CustomFlagFacade> GetMonitoredCustomFlags();

        /// <summary>
        /// Two switches for automatic updating of the monitored memory list and the custom flags
        /// list.
        /// </summary>
        bool AutoUpdateCustomMemoryMonitor { get; set; }
        bool AutoUpdateCustomFlagsMemoryMonitor { get; set; }

        void ClearErrorFlag();
        void ClearResetFlag();
        void DisableWatchdog();
        void EnableWatchdog();
        void Initialize();
        void LoadConfig(string path);
        void LoadDefaultConfig();
        void LoadDefaultConfig(ChipType chipType);
        void MeasurementTaskRequest(MeasureTaskRequestParams param);
        /// <summary>
        /// The programmer argument is optional and defaults to null.
        /// </summary>
        void ReInitialize(PicoProgInterface picoProg = null);
        void ReloadSystemStatus();
        void ReloadVcc();
        void ReloadErrorFlags();
        void ReloadCustomFlags();
        void RemoteCommand(RemoteCommand command, object param = null);
        void ResetDeviceSystem();
        /// <summary>
        /// The timer mode defaults to Manual when it is omitted.
        /// </summary>
        void StartMeasurement(MeasurementTimerMode timerMode = MeasurementTimerMode.Manual);
        void StopMeasurement();
        void UpdateDeviceBaseParams();
        void UpdateGeneralPurposeSelection(int gpioIdx);
        void WriteConfig();

        /// <summary>
        /// Marked Obsolete, so every call site gets a compiler warning.
        /// </summary>
        [Obsolete]
        void EnablePicoProgLiteBootloader();
        void SelectPicoProgDevice(PicoProgInterface picoProg);
    }
}
