using System.Linq;
using At2Tools.Common.Utilities;
using TelneVia.Usb;
using Xunit;

namespace TelneVia.UltrasonicEvalSoftware.Tests
{
    /// <summary>
    /// Opens the AS6031 of the first PicoProg with the default configuration, as PicoProgService does
    /// </summary>
    internal static class TestDevice
    {
        public static AS6031 Open()
        {
            // First() throws when no PicoProg is listed.
            PicoProgInterface picoProg = PicoProgInterface.SharedDeviceManager.Devices.First();
            Assert.True(picoProg.Open());
            var device = new AS6031(picoProg);
            device.Init();
            device.LoadConfig(Utils.getAbsolutePathFromRelative("AS6031.cfg"));
            return device;
        }
    }
}
