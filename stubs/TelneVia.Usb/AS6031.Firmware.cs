// Stand-in for the maker's TelneVia.Usb driver library: firmware code (Intel HEX) and firmware data (.dat) of the
// chip's NVRAM, and a plain stand-in for the UFC assembler, which can't be had.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;

namespace TelneVia.Usb
{
    public partial class AS6031
    {
        /// <summary>
        /// The firmware memories of the chip and the user's copies of them
        /// </summary>
        public class FirmwareMemory
        {
            private readonly AS6031 device;

            internal FirmwareMemory(AS6031 device)
            {
                this.device = device;
                DataUser = new FirmwareDataUserMemory(device);
            }

            public FirmwareCodeUserMemory CodeUser { get; } = new FirmwareCodeUserMemory();

            public FirmwareDataUserMemory DataUser { get; }

            public void Reload()
            {
                DataUser.Reload();
            }

            public void DownloadCode()
            {
                device.Device?.WriteCode(CodeUser.Data.ToArray());
            }

            public void DownloadData()
            {
                foreach (DWord word in DataUser.Data)
                {
                    word.Commit();
                }
            }

            /// <summary>
            /// Downloads code and data; a locked firmware takes no download until it is erased
            /// </summary>
            public void DownloadCodeAndData(bool lockFirmware)
            {
                DownloadCode();
                DownloadData();
                if (lockFirmware)
                {
                    device.Device?.Lock();
                }
            }

            public void EraseFirmware()
            {
                device.Device?.Erase();
            }

            /// <summary>
            /// Copies the firmware data from NVRAM to RAM
            /// </summary>
            public void RecallFirmwareData()
            {
                device.Device?.Recall();
            }

            /// <summary>
            /// Compares the chip's firmware with the user's code and data
            /// </summary>
            public void VerifyFirmware()
            {
                SimulatedChip chip = device.Device ?? throw new TelneViaUsbException(TelneViaUsbException.ErrorCode.COMMUNICATION_FALIED_DEVICE_NOT_OPEN);
                if (!chip.Code.SequenceEqual(CodeUser.Data))
                {
                    throw new TelneViaUsbException(TelneViaUsbException.ErrorCode.INVALID_FIRMWARE_CODE);
                }
                if (!chip.Nvram.SequenceEqual(DataUser.Data.Select(w => w.Value)))
                {
                    throw new TelneViaUsbException(TelneViaUsbException.ErrorCode.INVALID_FIRMWARE_DATA);
                }
            }

            public ConfigurationErrorFlags VerifyFirmwareConfiguration()
            {
                return VerifyWords(DataUser.Data.Skip(SimulatedChip.ConfigurationCopy).Take(15).Select(w => w.Value));
            }
        }

        /// <summary>
        /// Firmware code bytes
        /// </summary>
        public class FirmwareCodeUserMemory : NotifyPropertyChangedBase
        {
            private string filePath;

            public List<byte> Data { get; } = new List<byte>();

            /// <summary>
            /// The file last loaded, or null
            /// </summary>
            public string FilePath
            {
                get => filePath;
                private set => SetField(ref filePath, value);
            }

            /// <summary>
            /// Loads an Intel HEX file
            /// </summary>
            public void LoadFromFile(string path)
            {
                var code = new List<byte>();
                try
                {
                    int offset = 0;
                    foreach (string line in File.ReadLines(path).Select(l => l.Trim()).Where(l => l.Length > 0))
                    {
                        byte[] record = line.StartsWith(":") ? Convert.FromHexString(line.Substring(1)) : throw new FormatException();
                        if ((record.Length != record[0] + 5) || (record.Sum(b => b) % 0x100 != 0))
                        {
                            throw new FormatException();
                        }
                        int address = offset + (record[1] << 8 | record[2]);
                        if (record[3] == 0)
                        {
                            for (int i = 0; i < record[0]; i++)
                            {
                                while (code.Count <= address + i)
                                {
                                    code.Add(0xFF);
                                }
                                code[address + i] = record[4 + i];
                            }
                        }
                        else if (record[3] == 1)
                        {
                            break;
                        }
                        else if (record[3] is 2 or 4)
                        {
                            offset = (record[4] << 8 | record[5]) << ((record[3] == 2) ? 4 : 16);
                        }
                    }
                }
                catch (Exception e) when (e is FormatException or IndexOutOfRangeException)
                {
                    throw new TelneViaUsbException(TelneViaUsbException.ErrorCode.INVALID_FIRMWARE_FILE);
                }
                Data.Clear();
                Data.AddRange(code);
                OnPropertyChanged(nameof(Data));
                FilePath = path;
            }

            /// <summary>
            /// Assembles DB / hex byte lines (';' and '//' start comments) into "name.hex" beside the source; returns its path
            /// </summary>
            public static string CompileFirmware(string asmPath)
            {
                var code = new List<byte>();
                int number = 0;
                foreach (string line in File.ReadLines(asmPath))
                {
                    number++;
                    string[] tokens = line.Split(';')[0].Split("//")[0].Split(new[] { ' ', '\t', ',' }, StringSplitOptions.RemoveEmptyEntries);
                    try
                    {
                        code.AddRange(tokens.Skip((tokens.Length > 0) && tokens[0].Equals("DB", StringComparison.OrdinalIgnoreCase) ? 1 : 0).Select(t => Convert.ToByte(t, 16)));
                    }
                    catch (Exception e) when (e is FormatException or OverflowException or ArgumentException)
                    {
                        throw new TelneViaUsbException(TelneViaUsbException.ErrorCode.ExternalError, $"line {number}: {line.Trim()}");
                    }
                }

                var records = new List<string>();
                for (int address = 0; address < code.Count; address += 16)
                {
                    records.Add(HexRecord(address, 0, code.Skip(address).Take(16)));
                }
                records.Add(HexRecord(0, 1, Enumerable.Empty<byte>()));
                string hexPath = Path.ChangeExtension(asmPath, ".hex");
                File.WriteAllLines(hexPath, records);
                return hexPath;
            }

            private static string HexRecord(int address, byte type, IEnumerable<byte> data)
            {
                byte[] record = new[] { (byte)data.Count(), (byte)(address >> 8), (byte)address, type }.Concat(data).ToArray();
                return ":" + Convert.ToHexString(record) + ((byte)-record.Sum(b => b)).ToString("X2");
            }
        }

        /// <summary>
        /// Firmware data words; 0x70-0x7E are the configuration copy, 0x7F the bootloader release code
        /// </summary>
        public class FirmwareDataUserMemory : NotifyPropertyChangedBase
        {
            private string filePath;

            internal FirmwareDataUserMemory(AS6031 device)
            {
                Data = new ObservableCollection<DWord>(Enumerable.Range(0, 0x80).Select(a => new DWord(device, (ushort)a)
                {
                    Name = (a == 0x7F) ? "BLD_RLS" : (a >= SimulatedChip.ConfigurationCopy) ? $"CR_{a + 0x50:X2}" : $"FWD_{a:X2}",
                    InNvram = true
                }));
            }

            public ObservableCollection<DWord> Data { get; }

            /// <summary>
            /// The file last loaded, or null
            /// </summary>
            public string FilePath
            {
                get => filePath;
                private set => SetField(ref filePath, value);
            }

            /// <summary>
            /// Loads a .dat file: one hex word a line
            /// </summary>
            public void LoadFromFile(string path)
            {
                string[] lines = File.ReadAllLines(path).Select(l => l.Trim()).Where(l => l.Length > 0).ToArray();
                if ((lines.Length > Data.Count) || !lines.All(l => uint.TryParse(l, NumberStyles.HexNumber, null, out _)))
                {
                    throw new TelneViaUsbException(TelneViaUsbException.ErrorCode.INVALID_FIRMWARE_DATA_FILE);
                }
                for (int i = 0; i < lines.Length; i++)
                {
                    Data[i].Value = uint.Parse(lines[i], NumberStyles.HexNumber);
                }
                FilePath = path;
            }

            public void ReadFromConfigurationRegister(ConfigurationRegisterMemory register)
            {
                for (int i = 0; i < register.Words.Length; i++)
                {
                    Data[SimulatedChip.ConfigurationCopy + i].Value = register.Words[i];
                }
            }

            public void WriteToConfigurationRegister(ConfigurationRegisterMemory register)
            {
                for (int i = 0; i < register.Words.Length; i++)
                {
                    register.SetWord(i, Data[SimulatedChip.ConfigurationCopy + i].Value);
                }
            }

            /// <summary>
            /// Lets the bootloader copy the configuration to the registers at reset
            /// </summary>
            public void SetBootLoaderReleaseCode()
            {
                Data[0x7F].Value = SimulatedChip.ReleaseCode;
            }

            /// <summary>
            /// Reads the firmware data from the chip's NVRAM
            /// </summary>
            public void Reload()
            {
                foreach (DWord word in Data)
                {
                    word.Reload();
                }
            }
        }
    }
}
