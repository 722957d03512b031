// Stand-in for the maker's PicoProg programmers: a USB PicoProg wired to a simulated AS6031, a PicoProg Lite
// wired to a simulated AS6040, and the dummy programmer without a chip.
using System;
using System.Collections.ObjectModel;

namespace TelneVia.Usb
{
    /// <summary>
    /// A PicoProg programmer and the chip wired to it
    /// </summary>
    public class PicoProgInterface
    {
        private readonly string name;
        private readonly string firmwareVersion;

        internal PicoProgInterface(string name, PicoProgInterfaceType type, IoInterfaceType ioType, string firmwareVersion, SimulatedChip chip)
        {
            this.name = name;
            this.firmwareVersion = firmwareVersion;
            Type = type;
            IoType = ioType;
            WiredChip = chip;
        }

        public enum PicoProgInterfaceType
        {
            Usb,
            Serial,
            Dummy,
            PicoProgLite = Serial
        }

        public enum IoInterfaceType
        {
            None,
            Spi,
            Uart
        }

        /// <summary>
        /// The programmers found when the library loads
        /// </summary>
        public static DeviceManager SharedDeviceManager { get; } = new DeviceManager();

        public PicoProgInterfaceType Type { get; }

        public IoInterfaceType IoType { get; }

        public Guid Uuid { get; } = Guid.NewGuid();

        internal SimulatedChip WiredChip { get; }

        internal bool IsConnected => (Type == PicoProgInterfaceType.Dummy) || SharedDeviceManager.Devices.Contains(this);

        public bool Open()
        {
            return true;
        }

        public bool TestChipConnection()
        {
            return (WiredChip != null) && IsConnected;
        }

        public string ReadPicoProgFirmwareVersion()
        {
            return firmwareVersion;
        }

        public override string ToString()
        {
            return (WiredChip == null) ? name : $"{name} ({WiredChip.Type})";
        }

        /// <summary>
        /// Keeps the list of connected programmers
        /// </summary>
        public class DeviceManager
        {
            /// <summary>
            /// Path of the PicoProg's own firmware file
            /// </summary>
            public string FirmwarePath { get; set; }

            public ObservableCollection<PicoProgInterface> Devices { get; } = new ObservableCollection<PicoProgInterface>
            {
                new PicoProgInterface("PicoProg", PicoProgInterfaceType.Usb, IoInterfaceType.Spi, "v06", new SimulatedChip(ChipType.AS6031)),
                new PicoProgLite(new SimulatedChip(ChipType.AS6040))
            };
        }
    }

    /// <summary>
    /// The serial PicoProg Lite
    /// </summary>
    public class PicoProgLite : PicoProgInterface
    {
        internal PicoProgLite(SimulatedChip chip)
            : base("PicoProg Lite", PicoProgInterfaceType.Serial, IoInterfaceType.Spi, "V1.2", chip)
        {
        }

        public IoInterfaceType ReadActiveInterface()
        {
            return IoType;
        }

        /// <summary>
        /// Restarts the programmer in its bootloader: it leaves the list of connected programmers
        /// </summary>
        public void EnterBootloaderMode()
        {
            SharedDeviceManager.Devices.Remove(this);
        }
    }

    /// <summary>
    /// A programmer without a chip, so the program can run with no device
    /// </summary>
    public class PicoProgDummy : PicoProgInterface
    {
        public PicoProgDummy()
            : base("PicoProg Dummy", PicoProgInterfaceType.Dummy, IoInterfaceType.None, "", null)
        {
        }
    }
}
