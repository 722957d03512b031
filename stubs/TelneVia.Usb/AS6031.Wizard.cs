// Stand-in for the maker's TelneVia.Usb driver library: the configuration wizard's register calculations from the
// clock settings and the first hit level search on the simulated echo.
using System;

namespace TelneVia.Usb
{
    public partial class AS6031
    {
        /// <summary>
        /// Transducer frequencies in kHz
        /// </summary>
        public enum WizardFireBurstFrequency
        {
            TwoHundredKHz = 200,
            OneHalfMHz = 500,
            OneMHz = 1000,
            TwoMHz = 2000,
            FourMHz = 4000
        }

        /// <summary>
        /// Measurement rates as cycle times in us
        /// </summary>
        public enum WizardMeasurementRate
        {
            OneOverFiveHundredMs = 500000,
            OneOverTwoHundredFiftyMs = 250000,
            OneOverHundredTwentyFiveMs = 125000,
            OneOverHundredMs = 100000,
            OneOverEightyThreeMs = 83333,
            OneOverSixtyTwoMs = 62500
        }

        /// <summary>
        /// Result of the first hit level search: levels in mV, TOF sums in s, amplitudes in mV, pulse width ratios
        /// </summary>
        public class FHLSearchResult
        {
            public uint FHL_U { get; internal set; }
            public uint FHL_D { get; internal set; }
            public double TOF_SUM_U { get; internal set; }
            public double TOF_SUM_D { get; internal set; }
            public double AM_U { get; internal set; }
            public double AM_D { get; internal set; }
            public double PW_U { get; internal set; }
            public double PW_D { get; internal set; }
        }

        /// <summary>
        /// Fire burst divider for the frequency: f = HSO / (FBG_CLK_DIV + 1)
        /// </summary>
        public uint WizardCalcFireBurstGeneratorDivider(WizardFireBurstFrequency frequency)
        {
            return (uint)Math.Max(0, Math.Round(GuessedHSOFrequnecy / ((int)frequency * 1e3)) - 1);
        }

        /// <summary>
        /// Phase insertion of half a fire period, in high speed clock periods
        /// </summary>
        public uint WizardCalcDefaultPhaseInsertionTime()
        {
            return (ConfigurationRegister.FBG_CLK_DIV + 1) / 2;
        }

        public uint WizardCalcPhaseInsertionTime(double seconds)
        {
            return (uint)Math.Clamp(Math.Round(seconds * GuessedHSOFrequnecy), 0, 0xFF);
        }

        public uint WizardCalcMeasurementRateCycleTime(WizardMeasurementRate rate)
        {
            return (uint)Math.Round((int)rate * 1.024e-3);
        }

        /// <summary>
        /// Measure cycles between two temperature measurements for a period in seconds
        /// </summary>
        public uint WizardCalcTemperatureMeasurementRate(uint seconds)
        {
            return (uint)Math.Round(seconds * 1024.0 / Math.Max(1, ConfigurationRegister.MR_CT));
        }

        /// <summary>
        /// Smallest charge pump multiplier (2-8) that reaches CHP_HV_SEL from VCC
        /// </summary>
        public uint WizardCalcChargePumpTrim()
        {
            double voltage = 5.6 + 0.9 * (int)ConfigurationRegister.CHP_HV_SEL;
            return (uint)Math.Clamp(Math.Ceiling(voltage / VCCVoltage), 2, 8) - 2;
        }

        /// <summary>
        /// Noise mask window covering the pre-burst and two more fire periods, in high speed clock periods
        /// </summary>
        public uint WizardCalcDefaultNoiseMaskWindow_AS6031()
        {
            return Math.Min(0x3FF, (ConfigurationRegister.FBG_BURST_PRE + 2) * (ConfigurationRegister.FBG_CLK_DIV + 1));
        }

        public uint WizardCalcDefaultUSMReleaseDelayUpDown_AS6031()
        {
            return (uint)Math.Round(25e-6 * GuessedHSOFrequnecy);
        }

        public uint WizardCalcDefaultUSMReleaseDelayUpDown_AS6040()
        {
            return (uint)Math.Round(100e-6 * GuessedHSOFrequnecy);
        }

        /// <summary>
        /// Writes the configuration with maxWidth first hit levels spread over the range and keeps the first
        /// that detects the echo in both directions (a pulse width, so no noise hit and no timeout)
        /// </summary>
        public FHLSearchResult SearchFHL(uint maxWidth)
        {
            uint[] fdb = new uint[8];
            for (uint step = 1; step <= maxWidth; step++)
            {
                SpecialHandlingRegister.SHR_ZCD_FHL_U = SpecialHandlingRegister.SHR_ZCD_FHL_D = step * 0xFF / (maxWidth + 1);
                WriteConfig();
                Command(RemoteCommand.RC_MT_REQ, MeasureTaskRequestParams.TofTask | MeasureTaskRequestParams.AmTask);
                fdb = ReadWords(0x80, 8);
                if ((fdb[1] != 0) && (fdb[5] != 0))
                {
                    break;
                }
            }
            FrontendDataBufferAM.Update(fdb);
            return new FHLSearchResult
            {
                FHL_U = SpecialHandlingRegister.SHR_ZCD_FHL_U,
                FHL_D = SpecialHandlingRegister.SHR_ZCD_FHL_D,
                TOF_SUM_U = fdb[0] * TofScale,
                TOF_SUM_D = fdb[4] * TofScale,
                AM_U = FrontendDataBufferAM.Data[0].Value,
                AM_D = FrontendDataBufferAM.Data[1].Value,
                PW_U = FrontendDataBufferAM.Data[2].Value,
                PW_D = FrontendDataBufferAM.Data[3].Value
            };
        }
    }
}
