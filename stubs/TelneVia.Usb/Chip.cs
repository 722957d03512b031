// Stand-in for the maker's TelneVia.Usb driver library and the PicoProg device: the chip base class,
// the chip types, the library's exception and its extension methods.
using System;
using System.Buffers.Binary;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace TelneVia.Usb
{
    /// <summary>
    /// Chip types a PicoProg can be wired to
    /// </summary>
    public enum ChipType
    {
        None,
        AS6031,
        AS6040
    }

    /// <summary>
    /// Base of the library's objects that notify property changes
    /// </summary>
    public abstract class NotifyPropertyChangedBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        protected void SetField<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            OnPropertyChanged(propertyName);
        }
    }

    /// <summary>
    /// A chip reached over a PicoProg
    /// </summary>
    public abstract class Chip : NotifyPropertyChangedBase
    {
        protected Chip(PicoProgInterface picoProgInterface)
        {
            PicoProgInterface = picoProgInterface;
        }

        /// <summary>
        /// The PicoProg the chip is reached over
        /// </summary>
        public PicoProgInterface PicoProgInterface { get; }
    }

    /// <summary>
    /// Error of the driver library; without a message, Message is the code's name
    /// </summary>
    public class TelneViaUsbException : Exception
    {
        public enum ErrorCode
        {
            COMMUNICATION_FALIED_DEVICE_DISCONNECTED,
            COMMUNICATION_FALIED_DEVICE_NOT_OPEN,
            INVALID_CONFIGURATION_FILE,
            INVALID_FIRMWARE_CODE,
            INVALID_FIRMWARE_DATA,
            INVALID_FIRMWARE_DATA_FILE,
            INVALID_FIRMWARE_FILE,
            INVALID_REMOTE_COMMAND_PARAM,
            AS6031_SESSION_LOAD_CHIP_TYPE_MISMATCH,
            ExternalError
        }

        public TelneViaUsbException(ErrorCode code, string message = null)
            : base(message ?? code.ToString())
        {
            Code = code;
        }

        public ErrorCode Code { get; }
    }

    /// <summary>
    /// Conversions and checks on register words
    /// </summary>
    public static class TelneViaUsbExtensions
    {
        /// <summary>
        /// The word as the bytes sent to the chip, least significant first
        /// </summary>
        public static byte[] ToByteParam(this uint value)
        {
            byte[] data = new byte[4];
            BinaryPrimitives.WriteUInt32LittleEndian(data, value);
            return data;
        }

        /// <summary>
        /// Checks a word written to a configuration register: the fire burst divider must be at least 2
        /// </summary>
        public static AS6031.ConfigurationErrorFlags VerifyConfiguration(this uint value, byte address)
        {
            return (address == 0xC9) && ((value & 0x7F) < 2)
                ? AS6031.ConfigurationErrorFlags.DivModeIncorrect
                : AS6031.ConfigurationErrorFlags.NoError;
        }
    }
}
