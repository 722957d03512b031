// Stand-in for the maker's TelneVia.Usb driver library: register caches, memory words, monitored flags and the
// chip's register enums. Field positions follow the AS6031 datasheet; fields it lacks sit in its unused bits.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;

namespace TelneVia.Usb
{
    public partial class AS6031
    {
        #region Enums

        [Flags]
        public enum ConfigurationErrorFlags
        {
            NoError = 0,
            DivModeIncorrect = 1,
            ErrorNum = DivModeIncorrect
        }

        public enum ConfigurationRegisterAddress : ushort
        {
            BankAddress_0x000000C0 = 0xC0,
            BankAddress_0x000000C1,
            BankAddress_0x000000C2,
            BankAddress_0x000000C3,
            BankAddress_0x000000C4,
            BankAddress_0x000000C5,
            BankAddress_0x000000C6,
            BankAddress_0x000000C7,
            BankAddress_0x000000C8,
            BankAddress_0x000000C9,
            BankAddress_0x000000CA,
            BankAddress_0x000000CB,
            BankAddress_0x000000CC,
            BankAddress_0x000000CD,
            BankAddress_0x000000CE
        }

        public enum SpecialHandlingRegisterAddress : ushort
        {
            BankAddress_0x000000D0 = 0xD0,
            BankAddress_0x000000D1 = 0xD1,
            BankAddress_0x000000D2 = 0xD2,
            BankAddress_0x000000DA = 0xDA,
            BankAddress_0x000000DB = 0xDB
        }

        public enum RemoteCommand : byte
        {
            RC_RAA_WR_RAM = 0x5A,
            RC_RAA_WR_NVRAM = 0x5B,
            RC_RAA_RD_RAM = 0x7A,
            RC_RAA_RD_NVRAM = 0x7B,
            RC_RF_CLR = 0x89,
            RC_MCT_OFF = 0x8A,
            RC_MCT_ON = 0x8B,
            RC_SYS_RST = 0x99,
            RC_SYS_INIT = 0x9A,
            RC_MT_REQ = 0xDA
        }

        [Flags]
        public enum SystemStatus : byte
        {
            RST_FLAG = 0x01,
            ERR_FLAG = 0x02,
            MCT_STATE = 0x04,
            RAA_BUSY = 0x08,
            COM_FAIL = 0x10,
            MT_REQ_CTR_L = 0x20,
            MT_REQ_CTR_H = 0x40
        }

        [Flags]
        public enum ErrorFlags : uint
        {
            EF_TDC_TMO = 1 << 0, EF_TOF_TMO = 1 << 1, EF_AM_TMO = 1 << 2, EF_TM_OC_ERR = 1 << 3,
            EF_TM_SC_ERR = 1 << 4, EF_ZCC_ERR = 1 << 5, EF_LBD_ERR = 1 << 6, EF_USM_SQC_TMO = 1 << 7,
            EF_TM_SQC_TMO = 1 << 8, EF_TSQ_TMO = 1 << 9, EF_I2C_ACK_ERR = 1 << 10, EF_CHP_ERR = 1 << 11,
            EF_NVM_FWCU_ERR = 1 << 12, EF_NVM_FWDU_ERR = 1 << 13, EF_NVM_FWA_ERR = 1 << 14, EF_CPU_ERR = 1 << 15
        }

        public enum GeneralPurposeControl_Direction
        {
            Output,
            InputHighZ,
            InputPullUp,
            InputPullDown
        }

        public enum GeneralPurposeControl_Selection0 { DirectionAndInputData }

        public enum GeneralPurposeControl_Selection1 { DirectionAndInputData }

        public enum GeneralPurposeControl_Selection2 { DirectionAndInputData }

        public enum GeneralPurposeControl_Selection3 { DirectionAndInputData }

        public enum GeneralPurposeControl_Selection3_AS6040 { DirectionAndInputData }

        public enum GeneralPurposeControl_Selection4 { DirectionAndInputData }

        public enum GeneralPurposeControl_Selection5 { DirectionAndInputData }

        public enum TransducerFireBufferImpedance
        {
            Disabled,
            Buffer_550,
            Buffer_350,
            TI_PATH_SEL_HV
        }

        /// <summary>
        /// Charge pump voltage, 5.6 V + 0.9 V a step
        /// </summary>
        public enum ChargePumpVoltage
        {
            V_5_6, V_6_5, V_7_4, CHP_HV_SEL_8Vpk, V_9_2, V_10_1, V_11_0,
            V_11_9, V_12_8, V_13_7, V_14_6, V_15_5, V_16_4, V_17_3
        }

        public enum TemperaturePauseTime
        {
            T_0, T_1, T_2, T_3, T_4, T_5, T_6
        }

        public enum TemperatureMeasurementMode
        {
            TM_MODE_INTERNAL_OFF,
            TM_MODE_INTERNAL_ONLY,
            TM_MODE_COLD_HOT_INTERNAL,
            TM_MODE_COLD_INTERNAL_HOT,
            TM_MODE_COLD_HOT_OFF,
            TM_MODE_COLD_HOT_NO_INTERNAL
        }

        [Flags]
        public enum UltrasonicMeasurementFireReceiveControlFlags : uint
        {
            FBG_MODE = 1u << 7,
            USM_FRC_PHASE_INSERTION_EN = 1u << 28,
            TOF_HIT_MODE = 1u << 30,
            USM_FRC_HSO_PH_IGN = 1u << 31
        }

        [Flags]
        public enum UltrasonicAmplitudeMeasurementFlags : uint
        {
            PWD_EN = 1u << 15,
            USM_AM_BUS_CON_FIRE_EN = 1u << 19,
            PGA_MODE = 1u << 21,
            AM_PD_START_MODE = 1u << 23
        }

        /// <summary>
        /// Tasks of a measure task request
        /// </summary>
        public struct MeasureTaskRequestParams
        {
            internal const byte VccTask = 0x01, TofTask = 0x04, AmTask = 0x08, TmTask = 0x20, HscTask = 0x40;

            public bool VCC { get; set; }
            public bool TOF { get; set; }
            public bool AM { get; set; }
            public bool TM { get; set; }
            public bool HSC { get; set; }

            internal byte Tasks => (byte)((VCC ? VccTask : 0) | (TOF ? TofTask : 0) | (AM ? AmTask : 0) | (TM ? TmTask : 0) | (HSC ? HscTask : 0));
        }

        #endregion

        #region Register caches

        /// <summary>
        /// Cache of consecutive register words; each field is a bit range of one word
        /// </summary>
        public abstract class RegisterMemory : NotifyPropertyChangedBase
        {
            private readonly AS6031 device;

            protected RegisterMemory(AS6031 device, int baseAddress, int count)
            {
                this.device = device;
                BaseAddress = baseAddress;
                Words = new uint[count];
            }

            internal int BaseAddress { get; }

            internal uint[] Words { get; }

            internal void SetWord(int index, uint value)
            {
                Words[index] = value;
                OnPropertyChanged(string.Empty);
            }

            internal void Reload()
            {
                device.ReadWords(BaseAddress, Words.Length).CopyTo(Words, 0);
                OnPropertyChanged(string.Empty);
            }

            internal void Write()
            {
                for (int i = 0; i < Words.Length; i++)
                {
                    device.WriteWord(false, BaseAddress + i, Words[i]);
                }
            }

            internal IEnumerable<string> GetLines()
            {
                return Words.Select((w, i) => $"{BaseAddress + i:X2} {w:X8}");
            }

            protected uint Get(int address, int position, uint mask)
            {
                return Words[address - BaseAddress] >> position & mask;
            }

            protected void Set(int address, int position, uint mask, uint value, [CallerMemberName] string name = null)
            {
                int i = address - BaseAddress;
                Words[i] = Words[i] & ~(mask << position) | (value & mask) << position;
                OnPropertyChanged(name);
            }
        }

        /// <summary>
        /// Configuration registers 0xC0-0xCE
        /// </summary>
        public class ConfigurationRegisterMemory : RegisterMemory
        {
            private const uint FrcMask = 0xD0000080, AmMask = 0x00A88000;

            internal ConfigurationRegisterMemory(AS6031 device)
                : base(device, 0xC0, 15)
            {
            }

            public GeneralPurposeControl_Direction GP0_DIR { get => (GeneralPurposeControl_Direction)Get(0xC2, 0, 3); set => Set(0xC2, 0, 3, (uint)value); }
            public GeneralPurposeControl_Selection0 GP0_SEL { get => (GeneralPurposeControl_Selection0)Get(0xC2, 2, 3); set => Set(0xC2, 2, 3, (uint)value); }
            public GeneralPurposeControl_Direction GP1_DIR { get => (GeneralPurposeControl_Direction)Get(0xC2, 4, 3); set => Set(0xC2, 4, 3, (uint)value); }
            public GeneralPurposeControl_Selection1 GP1_SEL { get => (GeneralPurposeControl_Selection1)Get(0xC2, 6, 3); set => Set(0xC2, 6, 3, (uint)value); }
            public GeneralPurposeControl_Direction GP2_DIR { get => (GeneralPurposeControl_Direction)Get(0xC2, 8, 3); set => Set(0xC2, 8, 3, (uint)value); }
            public GeneralPurposeControl_Selection2 GP2_SEL { get => (GeneralPurposeControl_Selection2)Get(0xC2, 10, 3); set => Set(0xC2, 10, 3, (uint)value); }
            public GeneralPurposeControl_Direction GP3_DIR { get => (GeneralPurposeControl_Direction)Get(0xC2, 12, 3); set => Set(0xC2, 12, 3, (uint)value); }
            public GeneralPurposeControl_Selection3 GP3_SEL { get => (GeneralPurposeControl_Selection3)Get(0xC2, 14, 3); set => Set(0xC2, 14, 3, (uint)value); }
            public GeneralPurposeControl_Selection3_AS6040 GP3_SEL_AS6040 { get => (GeneralPurposeControl_Selection3_AS6040)Get(0xC2, 14, 3); set => Set(0xC2, 14, 3, (uint)value); }
            public GeneralPurposeControl_Direction GP4_DIR { get => (GeneralPurposeControl_Direction)Get(0xC2, 16, 3); set => Set(0xC2, 16, 3, (uint)value); }
            public GeneralPurposeControl_Selection4 GP4_SEL { get => (GeneralPurposeControl_Selection4)Get(0xC2, 18, 3); set => Set(0xC2, 18, 3, (uint)value); }
            public GeneralPurposeControl_Direction GP5_DIR { get => (GeneralPurposeControl_Direction)Get(0xC2, 20, 3); set => Set(0xC2, 20, 3, (uint)value); }
            public GeneralPurposeControl_Selection5 GP5_SEL { get => (GeneralPurposeControl_Selection5)Get(0xC2, 22, 3); set => Set(0xC2, 22, 3, (uint)value); }

            /// <summary>
            /// Charge pump trim (AS6040): multiplier 2 + value
            /// </summary>
            public uint CHP_TRIM { get => Get(0xC1, 24, 7); set => Set(0xC1, 24, 7, value); }
            public ChargePumpVoltage CHP_HV_SEL { get => (ChargePumpVoltage)Get(0xC5, 24, 0xF); set => Set(0xC5, 24, 0xF, (uint)value); }
            public TransducerFireBufferImpedance TI_PATH_SEL { get => (TransducerFireBufferImpedance)Get(0xC5, 29, 3); set => Set(0xC5, 29, 3, (uint)value); }

            /// <summary>
            /// Measure rate cycle time in 976.5625 us steps
            /// </summary>
            public uint MR_CT { get => Get(0xC6, 0, 0x1FFF); set => Set(0xC6, 0, 0x1FFF, value); }
            public uint TM_RATE { get => Get(0xC7, 0, 0x3FF); set => Set(0xC7, 0, 0x3FF, value); }
            public TemperaturePauseTime TM_PAUSE { get => (TemperaturePauseTime)Get(0xC7, 10, 7); set => Set(0xC7, 10, 7, (uint)value); }
            public TemperatureMeasurementMode TM_MODE { get => (TemperatureMeasurementMode)Get(0xC7, 13, 7); set => Set(0xC7, 13, 7, (uint)value); }
            public uint USM_NOISE_MASK_WIN { get => Get(0xC8, 6, 0x3FF); set => Set(0xC8, 6, 0x3FF, value); }
            public uint FBG_CLK_DIV { get => Get(0xC9, 0, 0x7F); set => Set(0xC9, 0, 0x7F, value); }
            public uint FBG_PHASE_INS { get => Get(0xC9, 8, 0xFF); set => Set(0xC9, 8, 0xFF, value); }
            public uint FBG_BURST_PRE { get => Get(0xC9, 16, 0x3F); set => Set(0xC9, 16, 0x3F, value); }
            public uint FBG_BURST_POST { get => Get(0xC9, 22, 0x3F); set => Set(0xC9, 22, 0x3F, value); }
            public UltrasonicMeasurementFireReceiveControlFlags CR_USM_FRC { get => (UltrasonicMeasurementFireReceiveControlFlags)Get(0xC9, 0, FrcMask); set => Set(0xC9, 0, FrcMask, (uint)value); }
            public uint TOF_HIT_START { get => Get(0xCA, 1, 0x1F); set => Set(0xCA, 1, 0x1F, value); }
            public uint TOF_HIT_IGN { get => Get(0xCA, 6, 3); set => Set(0xCA, 6, 3, value); }
            public uint TOF_HIT_SUM_NO { get => Get(0xCA, 8, 0x1F); set => Set(0xCA, 8, 0x1F, value); }
            public uint TOF_HIT_END { get => Get(0xCA, 13, 0x7F); set => Set(0xCA, 13, 0x7F, value); }
            public uint AM_PD_END { get => Get(0xCB, 4, 0x1F); set => Set(0xCB, 4, 0x1F, value); }
            public UltrasonicAmplitudeMeasurementFlags CR_USM_AM { get => (UltrasonicAmplitudeMeasurementFlags)Get(0xCB, 0, AmMask); set => Set(0xCB, 0, AmMask, (uint)value); }
        }

        /// <summary>
        /// Special handling registers 0xD0-0xDB
        /// </summary>
        public class SpecialHandlingRegisterMemory : RegisterMemory
        {
            internal SpecialHandlingRegisterMemory(AS6031 device)
                : base(device, 0xD0, 12)
            {
            }

            /// <summary>
            /// Release delays in high speed clock periods
            /// </summary>
            public uint SHR_USM_RLS_DLY_U { get => Get(0xD1, 0, 0x7FFFF); set => Set(0xD1, 0, 0x7FFFF, value); }
            public uint SHR_USM_RLS_DLY_D { get => Get(0xD2, 0, 0x7FFFF); set => Set(0xD2, 0, 0x7FFFF, value); }

            /// <summary>
            /// First hit levels in mV
            /// </summary>
            public uint SHR_ZCD_FHL_U { get => Get(0xDA, 0, 0xFF); set => Set(0xDA, 0, 0xFF, value); }
            public uint SHR_ZCD_FHL_D { get => Get(0xDB, 0, 0xFF); set => Set(0xDB, 0, 0xFF, value); }
        }

        /// <summary>
        /// Status and result registers the program reloads
        /// </summary>
        public class StatusResultRegisterMemory : NotifyPropertyChangedBase
        {
            private readonly AS6031 device;
            private ErrorFlags errorFlags;
            private SystemStatus systemStatus;

            internal StatusResultRegisterMemory(AS6031 device)
            {
                this.device = device;
            }

            public ErrorFlags ErrorFlags
            {
                get => errorFlags;
                private set => SetField(ref errorFlags, value);
            }

            public SystemStatus SystemStatus
            {
                get => systemStatus;
                internal set => SetField(ref systemStatus, value);
            }

            public void ReloadErrorFlags()
            {
                ErrorFlags = (ErrorFlags)device.ReadWord(false, 0xE1);
            }
        }

        #endregion

        #region Memory words

        /// <summary>
        /// One memory word of the chip (RAM, or firmware data)
        /// </summary>
        public class DWord : NotifyPropertyChangedBase
        {
            private readonly double factor;
            private ushort address;
            private uint value;
            private bool signed;

            public DWord(AS6031 device, ushort address)
                : this(device, address, 0, "", "", "", 1.0, "")
            {
            }

            public DWord(AS6031 device, ushort address, uint value, string category, string name, string description, double factor, string unit)
            {
                Device = device;
                this.address = address;
                this.value = value;
                this.factor = factor;
                Name = name;
            }

            internal AS6031 Device { get; set; }

            internal bool InNvram { get; init; }

            /// <summary>
            /// Word address; the value is read again when it changes
            /// </summary>
            public ushort Address
            {
                get => address;
                set
                {
                    SetField(ref address, value);
                    Reload();
                }
            }

            public string Name { get; set; }

            public virtual uint Value
            {
                get => value;
                set
                {
                    this.value = value;
                    OnValueChanged();
                }
            }

            /// <summary>
            /// The value times the factor, as a signed number when Signed
            /// </summary>
            public double CalculatedValue => (Signed ? (int)Value : Value) * factor;

            public bool Signed
            {
                get => signed;
                set
                {
                    signed = value;
                    OnValueChanged();
                }
            }

            public void Reload()
            {
                if (Device != null)
                {
                    Value = Device.ReadWord(InNvram, Address);
                }
            }

            public void Commit()
            {
                Device?.WriteWord(InNvram, Address, Value);
            }

            public ConfigurationErrorFlags VerifyConfiguration()
            {
                return Value.VerifyConfiguration((byte)Address);
            }

            protected void OnValueChanged()
            {
                OnPropertyChanged(nameof(Value));
                OnPropertyChanged(nameof(CalculatedValue));
            }
        }

        /// <summary>
        /// A word of a register cache: Value edits the cache, Commit writes it to the chip, Reload reads it back
        /// </summary>
        public abstract class RegisterDWord : DWord
        {
            private readonly RegisterMemory memory;
            private readonly int index;
            private readonly uint mask;

            protected RegisterDWord(AS6031 device, RegisterMemory memory, ushort address, uint mask, string name)
                : base(device, address, 0, "", name, "", 1.0, "")
            {
                this.memory = memory;
                this.mask = mask;
                index = address - memory.BaseAddress;
                memory.PropertyChanged += (s, e) => OnValueChanged();
            }

            public override uint Value
            {
                get => memory.Words[index] & mask;
                set => memory.SetWord(index, memory.Words[index] & ~mask | value & mask);
            }
        }

        public class ConfigurationRegister_DWord : RegisterDWord
        {
            public ConfigurationRegister_DWord(AS6031 device, ConfigurationRegisterAddress address, uint mask)
                : base(device, device.ConfigurationRegister, (ushort)address, mask, address.ToString())
            {
            }
        }

        public class SpecialHandlingRegister_DWord : RegisterDWord
        {
            public SpecialHandlingRegister_DWord(AS6031 device, SpecialHandlingRegisterAddress address, uint mask, string name)
                : base(device, device.SpecialHandlingRegister, (ushort)address, mask, name)
            {
            }
        }

        /// <summary>
        /// Words and register caches reloaded together
        /// </summary>
        public class MemoryGroup
        {
            private readonly List<DWord> items = new List<DWord>();
            private readonly List<RegisterMemory> registers = new List<RegisterMemory>();

            public MemoryGroup(AS6031 device)
            {
                Device = device;
            }

            internal AS6031 Device { get; private set; }

            public void Add(DWord item)
            {
                item.Device = Device;
                items.Add(item);
            }

            public void Add(RegisterMemory memory)
            {
                registers.Add(memory);
            }

            public void Remove(DWord item)
            {
                items.Remove(item);
            }

            public void Remove(RegisterMemory memory)
            {
                registers.Remove(memory);
            }

            public void Clear()
            {
                items.Clear();
            }

            public IEnumerable<DWord> GetItems()
            {
                return items.ToArray();
            }

            public void ReplaceDevice(AS6031 device)
            {
                Device = device;
                items.ForEach(i => i.Device = device);
            }

            public void Reload()
            {
                foreach (DWord item in GetItems())
                {
                    item.Reload();
                }
                registers.ForEach(r => r.Reload());
            }
        }

        /// <summary>
        /// One bit of a chip word, read through the custom flags memory monitor
        /// </summary>
        public class CustomFlagFacade : NotifyPropertyChangedBase
        {
            private readonly DWord word;
            private byte bit;

            public CustomFlagFacade(MemoryGroup customFlagsMemoryMonitor)
            {
                word = new DWord(customFlagsMemoryMonitor?.Device, 0);
                customFlagsMemoryMonitor?.Add(word);
            }

            public string Name { get; set; }

            public ushort Address
            {
                get => word.Address;
                set
                {
                    word.Address = value;
                    OnPropertyChanged(nameof(Value));
                }
            }

            public byte Bit
            {
                get => bit;
                set
                {
                    bit = value;
                    OnPropertyChanged(nameof(Value));
                }
            }

            public bool Value => (word.Value >> Bit & 1) != 0;

            internal void Reload()
            {
                word.Reload();
                OnPropertyChanged(nameof(Value));
            }
        }

        public class CustomFlagsObservableCollection : ObservableCollection<CustomFlagFacade>
        {
            public void Reload()
            {
                foreach (CustomFlagFacade flag in this)
                {
                    flag.Reload();
                }
            }
        }

        #endregion
    }
}
