// Stand-in for the maker's TelneVia.Usb driver library: the AS6031 / AS6040 driver the program calls, working on
// the simulated chip of the PicoProg it is opened on (see SimulatedChip).
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;

namespace TelneVia.Usb
{
    /// <summary>
    /// Driver of an AS6031 / AS6040 ultrasonic flow converter reached over a PicoProg
    /// </summary>
    public partial class AS6031 : Chip
    {
        private const uint WatchdogDisableCode = 0x48DBA399;
        private readonly object measureLock = new object();
        private Timer timer;
        private bool disconnected;
        private double vccVoltage;

        public AS6031(PicoProgInterface picoProg)
            : base(picoProg)
        {
            ConfigurationRegister = new ConfigurationRegisterMemory(this);
            SpecialHandlingRegister = new SpecialHandlingRegisterMemory(this);
            StatusResultRegister = new StatusResultRegisterMemory(this);
            CustomMemoryMonitor = new MemoryGroup(this);
            CustomFlagsMemoryMonitor = new MemoryGroup(this);
            Firmware = new FirmwareMemory(this);
        }

        /// <summary>
        /// Raised once when the PicoProg is no longer connected
        /// </summary>
        public event Action Disconnected;

        #region Properties

        public ChipType ChipType { get; private set; }

        public bool IsDummy => PicoProgInterface.Type == PicoProgInterface.PicoProgInterfaceType.Dummy;

        public bool MeasurementIsRunning { get; private set; }

        /// <summary>
        /// High speed oscillator frequency in Hz, calibrated by CalibrateHSC
        /// </summary>
        public double GuessedHSOFrequnecy { get; private set; } = 4e6;

        public double VCCVoltage
        {
            get => vccVoltage;
            private set => SetField(ref vccVoltage, value);
        }

        /// <summary>
        /// Fire burst frequency in Hz set by FBG_CLK_DIV
        /// </summary>
        public double FireBurstFrequency => GuessedHSOFrequnecy / (ConfigurationRegister.FBG_CLK_DIV + 1);

        /// <summary>
        /// Phase insertion time in seconds set by FBG_PHASE_INS
        /// </summary>
        public double FireBurstGeneratorPhaseInsertionTime => ConfigurationRegister.FBG_PHASE_INS / GuessedHSOFrequnecy;

        public ConfigurationRegisterMemory ConfigurationRegister { get; }

        public SpecialHandlingRegisterMemory SpecialHandlingRegister { get; }

        public StatusResultRegisterMemory StatusResultRegister { get; }

        public MemoryGroup CustomMemoryMonitor { get; }

        public MemoryGroup CustomFlagsMemoryMonitor { get; set; }

        public CustomFlagsObservableCollection CustomFlagsFacade { get; set; } = new CustomFlagsObservableCollection();

        public FirmwareMemory Firmware { get; }

        public DataLogger Logger { get; } = new DataLogger();

        public TofDataBuffer FrontendDataBufferTOF { get; } = new TofDataBuffer();

        public AmplitudeDataBuffer FrontendDataBufferAM { get; } = new AmplitudeDataBuffer();

        public TemperatureDataBuffer FrontendDataBufferTM2W { get; } = new TemperatureDataBuffer();

        /// <summary>
        /// The chip, or null on the dummy programmer
        /// </summary>
        internal SimulatedChip Device
        {
            get
            {
                if (!PicoProgInterface.IsConnected)
                {
                    if (!disconnected)
                    {
                        disconnected = true;
                        Disconnected?.Invoke();
                    }
                    throw new TelneViaUsbException(TelneViaUsbException.ErrorCode.COMMUNICATION_FALIED_DEVICE_DISCONNECTED);
                }
                return PicoProgInterface.WiredChip;
            }
        }

        private double TofScale => 1 / (GuessedHSOFrequnecy * 65536);

        #endregion

        #region Chip control

        /// <summary>
        /// Reads the chip type and the registers
        /// </summary>
        public void Init()
        {
            ChipType = ReadWord(false, 0xEE) switch
            {
                0x6031 => ChipType.AS6031,
                0x6040 => ChipType.AS6040,
                _ => ChipType.None
            };
            ConfigurationRegister.Reload();
            SpecialHandlingRegister.Reload();
        }

        public bool TestCommunication()
        {
            return ReadWord(false, 0xEE) != 0;
        }

        public void CalibrateHSC()
        {
            Command(RemoteCommand.RC_MT_REQ, MeasureTaskRequestParams.HscTask);
            uint value = ReadWord(false, 0xE4);
            if (value != 0)
            {
                GuessedHSOFrequnecy = value / 8.0;
            }
        }

        public void ReloadVCCVoltage()
        {
            Command(RemoteCommand.RC_MT_REQ, MeasureTaskRequestParams.VccTask);
            VCCVoltage = ReadWord(false, 0xE5) / 1000.0;
        }

        public void SystemReset()
        {
            Command(RemoteCommand.RC_SYS_RST);
        }

        public void DisableWatchdog()
        {
            SetWatchdog(WatchdogDisableCode);
        }

        public void EnableWatchdog()
        {
            SetWatchdog(0);
        }

        public void ClearSystemStatusResetFlag()
        {
            Command(RemoteCommand.RC_RF_CLR);
        }

        public void ClearSystemStatusErrorFlag()
        {
            WriteWord(false, 0xDD, 2);
        }

        public SystemStatus ReloadSystemStatus()
        {
            return StatusResultRegister.SystemStatus = Device?.Status ?? 0;
        }

        /// <summary>
        /// Sends a remote command; the memory access commands take the address as param and the bytes to write as data
        /// </summary>
        public void Invoke(RemoteCommand command, byte[] data, object param)
        {
            if (command is RemoteCommand.RC_RAA_WR_RAM or RemoteCommand.RC_RAA_WR_NVRAM or RemoteCommand.RC_RAA_RD_RAM or RemoteCommand.RC_RAA_RD_NVRAM)
            {
                if (!(param is byte address) || (data == null))
                {
                    throw new TelneViaUsbException(TelneViaUsbException.ErrorCode.INVALID_REMOTE_COMMAND_PARAM);
                }
                Write(command, address, data, data.Length);
            }
            else
            {
                Command(command, (param is byte b) ? b : (byte)0);
            }
        }

        public void Invoke(MeasureTaskRequestParams param)
        {
            Command(RemoteCommand.RC_MT_REQ, param.Tasks);
        }

        /// <summary>
        /// Reads count bytes from RAM or firmware data, each word least significant byte first
        /// </summary>
        public byte[] Read(RemoteCommand command, byte address, int count)
        {
            bool nvram = IsNvram(command, RemoteCommand.RC_RAA_RD_NVRAM, RemoteCommand.RC_RAA_RD_RAM);
            return ReadWords(address, (count + 3) / 4, nvram).SelectMany(w => w.ToByteParam()).Take(count).ToArray();
        }

        /// <summary>
        /// Writes the whole words of data, at most maxLength bytes, to RAM or firmware data
        /// </summary>
        public void Write(RemoteCommand command, byte address, byte[] data, int maxLength)
        {
            bool nvram = IsNvram(command, RemoteCommand.RC_RAA_WR_NVRAM, RemoteCommand.RC_RAA_WR_RAM);
            for (int i = 0; i + 4 <= Math.Min(data.Length, maxLength); i += 4)
            {
                WriteWord(nvram, address + i / 4, BinaryPrimitives.ReadUInt32LittleEndian(data.AsSpan(i)));
            }
        }

        internal uint ReadWord(bool nvram, int address)
        {
            return Device?.Read(nvram, address) ?? 0;
        }

        internal uint[] ReadWords(int address, int count, bool nvram = false)
        {
            return Enumerable.Range(address, count).Select(a => ReadWord(nvram, a)).ToArray();
        }

        internal void WriteWord(bool nvram, int address, uint value)
        {
            Device?.Write(nvram, address, value);
        }

        private void Command(RemoteCommand command, byte param = 0)
        {
            Device?.Execute(command, param);
        }

        private void SetWatchdog(uint code)
        {
            ConfigurationRegister.SetWord(0, code);
            WriteWord(false, 0xC0, code);
        }

        private static bool IsNvram(RemoteCommand command, RemoteCommand nvram, RemoteCommand ram)
        {
            return (command == nvram) || ((command == ram) ? false : throw new TelneViaUsbException(TelneViaUsbException.ErrorCode.INVALID_REMOTE_COMMAND_PARAM));
        }

        #endregion

        #region Configuration

        /// <summary>
        /// Loads a .cfg file (one "address value" hex pair a line) into the register caches
        /// </summary>
        public void LoadConfig(string path)
        {
            SetRegisterLines(File.ReadAllLines(path));
        }

        public void SaveConfigAsLegacyCfg(string path)
        {
            File.WriteAllLines(path, ConfigurationRegister.GetLines().Concat(SpecialHandlingRegister.GetLines()));
        }

        public void SaveFWDUAsLegacyDat(string path)
        {
            File.WriteAllLines(path, Firmware.DataUser.Data.Select(w => w.Value.ToString("X8")));
        }

        /// <summary>
        /// Writes the register caches to the chip
        /// </summary>
        public void WriteConfig()
        {
            ConfigurationRegister.Write();
            SpecialHandlingRegister.Write();
        }

        internal void SetRegisterLines(IEnumerable<string> lines)
        {
            foreach ((RegisterMemory memory, int index, uint value) in lines.Where(l => l.Trim().Length > 0).Select(ParseRegisterLine).ToList())
            {
                memory.SetWord(index, value);
            }
        }

        internal static ConfigurationErrorFlags VerifyWords(IEnumerable<uint> configurationWords)
        {
            return configurationWords.Select((w, i) => w.VerifyConfiguration((byte)(0xC0 + i))).Aggregate(ConfigurationErrorFlags.NoError, (a, b) => a | b);
        }

        private (RegisterMemory, int, uint) ParseRegisterLine(string line)
        {
            string[] parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if ((parts.Length == 2)
                && int.TryParse(parts[0], NumberStyles.HexNumber, null, out int address)
                && uint.TryParse(parts[1], NumberStyles.HexNumber, null, out uint value))
            {
                foreach (RegisterMemory memory in new RegisterMemory[] { ConfigurationRegister, SpecialHandlingRegister })
                {
                    if ((address >= memory.BaseAddress) && (address < memory.BaseAddress + memory.Words.Length))
                    {
                        return (memory, address - memory.BaseAddress, value);
                    }
                }
            }
            throw new TelneViaUsbException(TelneViaUsbException.ErrorCode.INVALID_CONFIGURATION_FILE);
        }

        #endregion

        #region Measurement

        /// <summary>
        /// Writes the configuration and initializes the chip; false while the configuration is invalid unless forced
        /// </summary>
        public bool SetupMeasurement(bool force = false)
        {
            if (!force && (VerifyWords(ConfigurationRegister.Words) != ConfigurationErrorFlags.NoError))
            {
                return false;
            }
            WriteConfig();
            Command(RemoteCommand.RC_SYS_INIT);
            return true;
        }

        /// <summary>
        /// Starts the measure cycle timer; returns the update interval in ms. In async mode the library updates the results itself.
        /// </summary>
        public int StartMeasurement(bool asyncMode, bool useHighPerfTimer)
        {
            int interval = Math.Max(1, (int)Math.Round(ConfigurationRegister.MR_CT * 1000.0 / 1024));
            Command(RemoteCommand.RC_MCT_ON);
            MeasurementIsRunning = true;
            if (asyncMode)
            {
                timer = new Timer(OnTimer, null, interval, interval);
            }
            return interval;
        }

        public void StopMeasurement()
        {
            StopTimer();
            Command(RemoteCommand.RC_MCT_OFF);
        }

        /// <summary>
        /// Reads the results of the next measure cycle into the frontend data buffers, the monitored memory and the log
        /// </summary>
        public void MeasurementUpdate()
        {
            lock (measureLock)
            {
                Device?.Cycle();
                uint[] fdb = ReadWords(0x80, 0x20);
                uint status = ReadWord(false, 0xE2);
                WriteWord(false, 0xDD, 4);

                if ((status & 1 << 6) != 0)
                {
                    FrontendDataBufferTOF.Update(fdb, TofScale, (int)Math.Max(1, ReadWord(false, 0xCA) >> 8 & 0x1F));
                }
                if ((status & 1 << 8) != 0)
                {
                    FrontendDataBufferAM.Update(fdb);
                }
                if ((status & 1 << 1) != 0)
                {
                    FrontendDataBufferTM2W.Update(fdb);
                }
                CustomMemoryMonitor.Reload();
                Logger.Append(this);
            }
        }

        private void OnTimer(object state)
        {
            try
            {
                MeasurementUpdate();
            }
            catch (Exception)
            {
                // A failed update (device gone, log file locked) ends the asynchronous measurement
                StopTimer();
            }
        }

        private void StopTimer()
        {
            timer?.Dispose();
            timer = null;
            MeasurementIsRunning = false;
        }

        #endregion
    }
}
