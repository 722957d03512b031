/*
 * Contract for saving chip state to files and loading it back. It can handle a whole session with
 * optional settings, or parts of it: configuration, firmware data, custom memory and custom flags.
 * Every load returns a nullable bool while every save returns a plain bool, so a load can report a
 * third outcome besides true and false.
 */
using TelneVia.Usb;

namespace TelneVia.UltrasonicEvalSoftware.Services.Interfaces
{
    public interface ISessionService
    {
        bool? Load(Chip deviceInterface, string filePath, Session.SessionSettings settings = null);
        bool Save(Chip deviceInterface, string filePath, Session.SessionSettings settings = null);
        bool? LoadAll(Chip deviceInterface, string filePath);
        bool SaveAll(Chip deviceInterface, string filePath);
        bool? LoadConfig(Chip deviceInterface, string filePath);
        bool SaveConfig(Chip deviceInterface, string filePath);
        bool? LoadFirmwareData(Chip deviceInterface, string filePath);
        bool SaveFirmwareData(Chip deviceInterface, string filePath);
        bool? LoadCustomMemory(Chip deviceInterface, string filePath);
        bool SaveCustomMemory(Chip deviceInterface, string filePath);
        bool? LoadCustomFlags(Chip deviceInterface, string filePath);
        bool SaveCustomFlags(Chip deviceInterface, string filePath);
    }
}
