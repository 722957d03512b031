/*
 * Holds the observable state of the connected PicoProg and its measurement device: firmware path
 * and version, interface types, chip type and status flags. Every setter goes through SetProperty,
 * so bound views are told of each change. Reset returns all of it, except the firmware path, to
 * the values of a device that is not set up.
 */
using At2Tools.Data;
using TelneVia.Usb;

namespace TelneVia.UltrasonicEvalSoftware.Models
{
    /// <summary>
    /// State of the connected PicoProg and its measurement device
    /// </summary>
    public class PicoProgInfo : BindableBase
    {
        private string firmwarePath;
        private bool isInitialized;
        private bool isPicoProgDummy;
        private string firmwareVersion;
        private PicoProgInterface.PicoProgInterfaceType interfaceType;
        private PicoProgInterface.IoInterfaceType ioInterfaceType;
        private ChipType chipType;
        private bool isCommunicationOk;

        /// <summary>
        /// Path of the PicoProg firmware file []
        /// </summary>
        public string FirmwarePath
        {
            get { return firmwarePath; }
            set { SetProperty(ref firmwarePath, value); }
        }

        public bool IsInitialized
        {
            get { return isInitialized; }
            set { SetProperty(ref isInitialized, value); }
        }

        public bool IsPicoProgDummy
        {
            get { return isPicoProgDummy; }
            set { SetProperty(ref isPicoProgDummy, value); }
        }

        public string FirmwareVersion
        {
            get { return firmwareVersion; }
            set { SetProperty(ref firmwareVersion, value); }
        }

        public PicoProgInterface.PicoProgInterfaceType InterfaceType
        {
            get { return interfaceType; }
            set { SetProperty(ref interfaceType, value); }
        }

        public PicoProgInterface.IoInterfaceType IoInterfaceType
        {
            get { return ioInterfaceType; }
            set { SetProperty(ref ioInterfaceType, value); }
        }

        public ChipType ChipType
        {
            get { return chipType; }
            set { SetProperty(ref chipType, value); }
        }

        public bool IsCommunicationOk
        {
            get { return isCommunicationOk; }
            set { SetProperty(ref isCommunicationOk, value); }
        }

        /// <summary>
        /// Resets the PicoProg and device information to "nothing initialized" (the firmware path stays)
        /// </summary>
        public void Reset()
        {
            // Each assignment goes through the property rather than the field, so bound views see
            // the reset.
            IsInitialized = false;
            IsPicoProgDummy = false;
            FirmwareVersion = null;
            // default gives each enum its value 0, whichever member that is.
            InterfaceType = default;
            IoInterfaceType = default;
            // ChipType is set to its named None member instead of default.
            ChipType = ChipType.None;
            IsCommunicationOk = false;
        }
    }
}
