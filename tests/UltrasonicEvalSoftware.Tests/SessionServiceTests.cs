/*
 * Checks that SessionService writes only its own part of a session. A configuration save carries
 * the registers but not the firmware data, and a firmware data save carries the reverse. Both
 * report false for a null device or for a folder that does not exist. Each test instance works in
 * its own temporary folder, which Dispose deletes recursively.
 */
using System;
using System.IO;
using TelneVia.UltrasonicEvalSoftware.Services;
using TelneVia.Usb;
using Xunit;

namespace TelneVia.UltrasonicEvalSoftware.Tests
{
    public class SessionServiceTests : IDisposable
    {
        private readonly SessionService service = new SessionService(null, null);
        private readonly string folder = Directory.CreateTempSubdirectory().FullName;

        public void Dispose()
        {
            Directory.Delete(folder, true);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void SaveWritesOnlyItsPart(bool config)
        {
            AS6031 source = TestDevice.Open();
            source.ConfigurationRegister.MR_CT = 500;
            source.SpecialHandlingRegister.SHR_ZCD_FHL_U = 40;
            source.Firmware.DataUser.Data[0].Value = 0x1234;
            string path = Path.Combine(folder, "session");
            // The source differs from a default device in two register fields and in data word 0,
            // so the loaded fresh device shows which of those the file carried.
            Assert.True(config ? service.SaveConfig(source, path) : service.SaveFirmwareData(source, path));

            AS6031 fresh = TestDevice.Open();
            // Taken before loading so that it records the default registers, which the firmware
            // data case must leave unchanged.
            string[] freshRegisters = Registers(fresh);
            fresh.Firmware.DataUser.Data[0].Value = 0x5678;
            // Load runs with default settings, so what changes on the fresh device depends only on
            // what the saved file contains.
            Assert.True(new Session(fresh, path).Load());

            Assert.Equal(config ? Registers(source) : freshRegisters, Registers(fresh));
            Assert.Equal(config ? 0x5678u : 0x1234u, fresh.Firmware.DataUser.Data[0].Value);
        }

        [Fact]
        public void SaveFailsWithoutDeviceOrFolder()
        {
            Assert.False(service.SaveConfig(null, Path.Combine(folder, "session")));
            Assert.False(service.SaveConfig(TestDevice.Open(), Path.Combine(folder, "missing", "session")));
        }

        /// <summary>
        /// Compares registers through their legacy .cfg text. Each call overwrites the same file in
        /// the test folder and returns its lines.
        /// </summary>
        private string[] Registers(AS6031 device)
        {
            string path = Path.Combine(folder, "registers.cfg");
            device.SaveConfigAsLegacyCfg(path);
            return File.ReadAllLines(path);
        }
    }
}
