// Stand-in for the AS6031 / AS6040 chip behind a PicoProg: RAM words, firmware NVRAM, status and error flags,
// and the results of a simple deterministic flow meter (ultrasonic path, PT1000 sensors).
using System;
using static TelneVia.Usb.AS6031.MeasureTaskRequestParams;
using static TelneVia.Usb.AS6031.RemoteCommand;
using static TelneVia.Usb.AS6031.TemperatureMeasurementMode;

namespace TelneVia.Usb
{
    /// <summary>
    /// The device side: the chip's memories and what it does on a command
    /// </summary>
    internal class SimulatedChip
    {
        internal const uint ReleaseCode = 0xABCD7654;
        internal const int ConfigurationCopy = 0x70;

        private readonly double soundSpeed;
        private readonly double pathLength;
        private readonly double amplitude;
        private readonly double noise;
        private readonly double hso;
        private readonly double vcc;
        private bool resetFlag;
        private bool locked;
        private uint count;

        public SimulatedChip(ChipType type)
        {
            bool liquid = type == ChipType.AS6031;
            Type = type;
            soundSpeed = liquid ? 1480 : 343;
            pathLength = liquid ? 0.06 : 0.1;
            amplitude = liquid ? 180 : 120;
            noise = liquid ? 12 : 25;
            hso = 4e6 * (liquid ? 1.00015 : 0.9998);
            vcc = liquid ? 3.02 : 3.28;
            Reset();
        }

        public ChipType Type { get; }

        /// <summary>
        /// RAM words 0x00-0xFF: firmware data copy, frontend data buffer (0x80), registers (0xC0-0xEF)
        /// </summary>
        public uint[] Ram { get; } = new uint[0x100];

        /// <summary>
        /// Firmware data words; 0x70-0x7E hold the configuration copy, 0x7F the bootloader release code
        /// </summary>
        public uint[] Nvram { get; } = new uint[0x80];

        public byte[] Code { get; private set; } = new byte[0];

        public bool TimerOn { get; private set; }

        public AS6031.SystemStatus Status =>
            (resetFlag ? AS6031.SystemStatus.RST_FLAG : 0)
            | ((Ram[0xE1] != 0) ? AS6031.SystemStatus.ERR_FLAG : 0)
            | (TimerOn ? AS6031.SystemStatus.MCT_STATE : 0);

        public uint Read(bool nvram, int address)
        {
            return nvram ? Nvram[address & 0x7F] : Ram[address & 0xFF];
        }

        public void Write(bool nvram, int address, uint value)
        {
            if (nvram)
            {
                if (!locked)
                {
                    Nvram[address & 0x7F] = value;
                }
            }
            else if (address == 0xDD)
            {
                // Executables: each bit clears interrupt, error and frontend status flags
                for (int i = 0; i < 3; i++)
                {
                    if ((value >> i & 1) != 0)
                    {
                        Ram[0xE0 + i] = 0;
                    }
                }
            }
            else
            {
                Ram[address & 0xFF] = value;
            }
        }

        public void WriteCode(byte[] code)
        {
            if (!locked)
            {
                Code = code;
            }
        }

        public void Lock()
        {
            locked = true;
        }

        public void Erase()
        {
            locked = false;
            Code = new byte[0];
            Array.Clear(Nvram);
        }

        public void Recall()
        {
            Array.Copy(Nvram, Ram, Nvram.Length);
        }

        public void Execute(AS6031.RemoteCommand command, byte param)
        {
            switch (command)
            {
                case RC_SYS_RST:
                    Reset();
                    break;
                case RC_SYS_INIT:
                    Array.Clear(Ram, 0x80, 0x20);
                    Array.Clear(Ram, 0xE0, 3);
                    TimerOn = false;
                    count = 0;
                    break;
                case RC_RF_CLR:
                    resetFlag = false;
                    break;
                case RC_MCT_ON:
                case RC_MCT_OFF:
                    TimerOn = command == RC_MCT_ON;
                    break;
                case RC_MT_REQ:
                    Measure(param);
                    break;
            }
        }

        /// <summary>
        /// One measure cycle: ultrasonic and amplitude measurement, temperature every TM_RATE cycles
        /// </summary>
        public void Cycle()
        {
            bool temperature = count % Math.Max(1, Ram[0xC7] & 0x3FF) == 0;
            Measure((byte)(TofTask | AmTask | (temperature ? TmTask : 0)));
        }

        private void Reset()
        {
            Array.Clear(Ram);
            Recall();
            if (Nvram[0x7F] == ReleaseCode)
            {
                Array.Copy(Nvram, ConfigurationCopy, Ram, 0xC0, 15);
            }
            Ram[0xEE] = (Type == ChipType.AS6031) ? 0x6031u : 0x6040u;
            resetFlag = true;
            TimerOn = false;
            count = 0;
        }

        private void Measure(byte tasks)
        {
            var mode = (AS6031.TemperatureMeasurementMode)(Ram[0xC7] >> 13 & 7);
            uint status = 0;
            count++;

            if ((tasks & VccTask) != 0)
            {
                Ram[0xE5] = (uint)Math.Round(vcc * 1000);
            }
            if ((tasks & HscTask) != 0)
            {
                Ram[0xE4] = (uint)Math.Round(hso * 8);
                status |= 1;
            }
            if ((tasks & TofTask) != 0)
            {
                MeasureTof();
                status |= 1 << 6;
            }
            if ((tasks & AmTask) != 0)
            {
                for (int d = 0; d < 2; d++)
                {
                    Ram[0x82 + 4 * d] = (uint)(amplitude * (1 + 0.03 * Math.Sin(count * 0.2 + d)) * 1000);
                }
                status |= 1 << 8;
            }
            if (((tasks & TmTask) != 0) && (mode != TM_MODE_INTERNAL_OFF))
            {
                MeasureTemperature(mode);
                status |= 1 << 1;
            }
            Ram[0xE2] |= status;
        }

        private void MeasureTof()
        {
            double velocity = 0.5 + 0.3 * Math.Sin(count * 0.05);
            double jitter = 20e-12 * Math.Sin(count * 1.3);
            double fire = hso / ((Ram[0xC9] & 0x7F) + 1);
            int step = (int)(Ram[0xCA] >> 6 & 3) + 1;
            int hits = (int)Math.Max(1, Ram[0xCA] >> 8 & 0x1F);

            for (int d = 0; d < 2; d++)
            {
                double level = Ram[0xDA + d] & 0xFF;
                double first = pathLength / (soundSpeed + ((d == 0) ? -velocity : velocity)) + jitter;
                double pulseWidth = 0;
                int wave = 0;

                if (level <= noise)
                {
                    // Noise hits right after the release delay
                    first = (Ram[0xD1 + d] & 0x7FFFF) / hso;
                }
                else
                {
                    // The echo rises over 4 waves; the first wave above the first hit level is the first hit
                    while ((wave < 4) && (amplitude * (wave + 1) / 4 <= level))
                    {
                        wave++;
                    }
                    if (wave == 4)
                    {
                        Ram[0xE1] |= 2;
                    }
                    else
                    {
                        pulseWidth = 1 - 2 * Math.Asin(level * 4 / (amplitude * (wave + 1))) / Math.PI;
                    }
                }

                Func<int, uint> tof = i => (wave == 4) ? 0 : (uint)((first + (wave + i * step) / fire) * hso * 65536);
                uint sum = 0;
                for (int i = 0; i < hits; i++)
                {
                    sum += tof(i);
                }
                for (int i = 0; i < 8; i++)
                {
                    Ram[0x88 + 8 * d + i] = tof(i);
                }
                Ram[0x80 + 4 * d] = sum;
                Ram[0x81 + 4 * d] = (uint)(pulseWidth * 128);
            }
        }

        private void MeasureTemperature(AS6031.TemperatureMeasurementMode mode)
        {
            bool external = mode != TM_MODE_INTERNAL_ONLY;
            bool internalSensor = mode is TM_MODE_INTERNAL_ONLY or TM_MODE_COLD_HOT_INTERNAL or TM_MODE_COLD_INTERNAL_HOT;
            double reference = 250000 + 40 * Math.Sin(count * 0.7);

            for (int m = 0; m < 2; m++)
            {
                double cold = 18 + 2 * Math.Sin(count * 0.01) + m * 0.02;
                double hot = 42 + 3 * Math.Sin(count * 0.007) + m * 0.02;
                Ram[0x98 + 4 * m] = (uint)reference;
                Ram[0x99 + 4 * m] = external ? (uint)(reference * Pt1000(cold) / 1000) : 0;
                Ram[0x9A + 4 * m] = external ? (uint)(reference * Pt1000(hot) / 1000) : 0;
                Ram[0x9B + 4 * m] = internalSensor ? (uint)((298.15 + Math.Sin(count * 0.003)) * 1000) : 0;
            }
        }

        private static double Pt1000(double celsius)
        {
            return 1000 * (1 + 3.9083e-3 * celsius - 5.775e-7 * celsius * celsius);
        }
    }
}
