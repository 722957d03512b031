// Stand-in for the maker's TelneVia.Usb session files: one text file with the chip type and the sections the
// settings select: CR, SHR (register words), FWC (code bytes), FWD (data words), CMM and CFMM (monitored words and flags).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using static TelneVia.Usb.AS6031;

namespace TelneVia.Usb
{
    /// <summary>
    /// Saves and loads a chip's configuration, firmware and monitored memory
    /// </summary>
    public class Session
    {
        private readonly AS6031 device;
        private readonly string filePath;
        private readonly SessionSettings settings;

        public Session(Chip device, string filePath, SessionSettings settings = null)
        {
            this.device = (AS6031)device;
            this.filePath = filePath;
            this.settings = settings ?? new SessionSettings();
        }

        /// <summary>
        /// The sections a session saves and loads
        /// </summary>
        public class SessionSettings
        {
            public bool CR { get; set; } = true;
            public bool SHR { get; set; } = true;
            public bool FWC { get; set; } = true;
            public bool FWD { get; set; } = true;
            public bool CMM { get; set; } = true;
            public bool CFMM { get; set; } = true;
        }

        public void Save()
        {
            var sections = new Dictionary<string, IEnumerable<string>>
            {
                ["CR"] = device.ConfigurationRegister.GetLines(),
                ["SHR"] = device.SpecialHandlingRegister.GetLines(),
                ["FWC"] = device.Firmware.CodeUser.Data.Chunk(32).Select(Convert.ToHexString),
                ["FWD"] = device.Firmware.DataUser.Data.Select(w => w.Value.ToString("X8")),
                ["CMM"] = device.CustomMemoryMonitor.GetItems().Select(w => $"{w.Address:X3} {(w.Signed ? 1 : 0)} {w.Name}"),
                ["CFMM"] = device.CustomFlagsFacade.Select(f => $"{f.Address:X3} {f.Bit} {f.Name}")
            };
            var lines = new List<string> { "ChipType " + device.ChipType };
            foreach (KeyValuePair<string, IEnumerable<string>> section in sections.Where(s => IsSelected(s.Key)))
            {
                lines.Add($"[{section.Key}]");
                lines.AddRange(section.Value);
            }
            File.WriteAllLines(filePath, lines);
        }

        /// <summary>
        /// Loads the selected sections the file holds; another chip type's file only with chipMismatchOverride
        /// </summary>
        public bool Load(bool chipMismatchOverride = false)
        {
            string[] lines = File.ReadAllLines(filePath).Where(l => l.Trim().Length > 0).ToArray();
            string[] head = lines[0].Split(' ');
            if (head[0] != "ChipType")
            {
                throw new FormatException();
            }
            if ((head[1] != device.ChipType.ToString()) && !chipMismatchOverride)
            {
                throw new TelneViaUsbException(TelneViaUsbException.ErrorCode.AS6031_SESSION_LOAD_CHIP_TYPE_MISMATCH);
            }

            var sections = new Dictionary<string, List<string>>();
            List<string> current = null;
            foreach (string line in lines.Skip(1))
            {
                if (line.StartsWith("["))
                {
                    sections[line.Trim().Trim('[', ']')] = current = new List<string>();
                }
                else
                {
                    current.Add(line);
                }
            }

            foreach (KeyValuePair<string, List<string>> section in sections.Where(s => IsSelected(s.Key)))
            {
                Apply(section.Key, section.Value);
            }
            return true;
        }

        private bool IsSelected(string section)
        {
            return section switch
            {
                "CR" => settings.CR,
                "SHR" => settings.SHR,
                "FWC" => settings.FWC,
                "FWD" => settings.FWD,
                "CMM" => settings.CMM,
                "CFMM" => settings.CFMM,
                _ => false
            };
        }

        private void Apply(string section, List<string> lines)
        {
            switch (section)
            {
                case "CR":
                case "SHR":
                    device.SetRegisterLines(lines);
                    break;
                case "FWC":
                    device.Firmware.CodeUser.Data.Clear();
                    device.Firmware.CodeUser.Data.AddRange(lines.SelectMany(l => Convert.FromHexString(l.Trim())));
                    break;
                case "FWD":
                    for (int i = 0; i < lines.Count; i++)
                    {
                        device.Firmware.DataUser.Data[i].Value = uint.Parse(lines[i].Trim(), NumberStyles.HexNumber);
                    }
                    break;
                case "CMM":
                    device.CustomMemoryMonitor.Clear();
                    foreach ((ushort address, int signed, string name) in lines.Select(ParseItem))
                    {
                        device.CustomMemoryMonitor.Add(new DWord(device, address) { Name = name, Signed = signed != 0 });
                    }
                    break;
                case "CFMM":
                    device.CustomFlagsFacade.Clear();
                    foreach ((ushort address, int bit, string name) in lines.Select(ParseItem))
                    {
                        device.CustomFlagsFacade.Add(new CustomFlagFacade(device.CustomFlagsMemoryMonitor) { Name = name, Address = address, Bit = (byte)bit });
                    }
                    break;
            }
        }

        private static (ushort, int, string) ParseItem(string line)
        {
            string[] parts = line.Split(' ', 3);
            return (ushort.Parse(parts[0], NumberStyles.HexNumber), int.Parse(parts[1]), parts[2]);
        }
    }
}
