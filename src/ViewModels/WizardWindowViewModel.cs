/*
 * Drives a multi-page setup wizard: each wizard choice is a bindable property, and each setter
 * that sees a changed value turns that value into chip register fields through the
 * DeviceInterface's WizardCalc helpers. Commands run a page's register updates and then, if given
 * a page string, navigate through WizardNavigationService. ExecuteWizardInitConfigCommand is the
 * starting point: it reloads the default configuration and clears backing fields so the setters
 * that follow really write their defaults. The FHL search stores its result in SearchFhlResult,
 * and SearchFhlResultTof presents it as an up row and a down row. Every register write is skipped
 * while DeviceInterface is null.
 */
using System;
using System.Collections.Generic;
using System.Windows.Navigation;
using TelneVia.Common.Commands;
using TelneVia.Common.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.Localization;
using TelneVia.UltrasonicEvalSoftware.Models.Wizard;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;
using TelneVia.Usb;
using static TelneVia.Usb.AS6031;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels
{
	/// <summary>
	/// DeviceInterface, PicoProgInfo, PicoProgService, SetProperty and OnPropertyChanged are used
	/// here but not declared here, so they come from PicoProgViewModelBase.
	/// </summary>
	public class WizardWindowViewModel : PicoProgViewModelBase, IWizardWindowViewModel
	{
		#region Events

		/// <summary>
		/// Raised only by WizardReturnCommand, which always passes null as the second event
		/// argument.
		/// </summary>
		public event WizardReturnEventHandler WizardReturnRequest;

		#endregion


		#region Properties

		/// <summary>
		/// Set in the constructor from the chip type and read by ExecuteSearchFhlCommand to choose
		/// the search width; setting it writes no register.
		/// </summary>
		private WizardMedium medium;
		public WizardMedium Medium
		{
			get { return medium; }
			set { SetProperty(ref medium, value); }
		}

		private WizardFireBurstFrequency fireFrequency;
		public WizardFireBurstFrequency FireFrequency
		{
			get { return fireFrequency; }
			set
			{
				// Registers are written only when SetProperty reports a change and a device is
				// present, so assigning the current value again does nothing.
				if(SetProperty(ref fireFrequency, value))
				{
					if(DeviceInterface != null)
					{
						bool frequencyClamped = false;
						var fbgClkDiv = DeviceInterface.WizardCalcFireBurstGeneratorDivider(value);
						// The divider has a floor of 2; for example, a calculated divider of 1 is
						// written as 2 and counts as clamped, which forces the warning branch
						// below.
						if(fbgClkDiv < 2)
						{
							fbgClkDiv = 2;
							frequencyClamped = true;
						}
						DeviceInterface.ConfigurationRegister.FBG_CLK_DIV = fbgClkDiv;

						// There's not much to be gained by starting the reception of bursts at a too-high frequency
						if(frequencyClamped || DeviceInterface.FireBurstFrequency >= DeviceInterface.GuessedHSOFrequnecy / 2.0)
						{
							DeviceInterface.ConfigurationRegister.TOF_HIT_IGN = 0x01;
							// The two branches are the only places the warning flag changes, so it
							// always matches the TOF_HIT_IGN value written with it.
							ShowFireFrequencyWarning = true;
						}
						else
						{
							DeviceInterface.ConfigurationRegister.TOF_HIT_IGN = 0x00;
							ShowFireFrequencyWarning = false;
						}
					}
				}
			}
		}

		private bool showFireFrequencyWarning;
		public bool ShowFireFrequencyWarning
		{
			get { return showFireFrequencyWarning; }
			set { SetProperty(ref showFireFrequencyWarning, value); }
		}

		private bool isPhaseInsertionEnabled;
		public bool IsPhaseInsertionEnabled
		{
			get { return isPhaseInsertionEnabled; }
			set
			{
				// As with FireFrequency, the registers change only on a real change of value;
				// ExecuteWizardInitConfigCommand relies on this by setting the backing field
				// first.
				if(SetProperty(ref isPhaseInsertionEnabled, value))
				{
					if(DeviceInterface != null)
					{
						// Phase insertion makes sure we receive the burst we're interested in. So 
						// we need to set the hit masking end and we must make sure the HSO's phase  
						// isn't changed before the burst has fully arrived. HSO_IGN prevents the HSO
						// from being phase-stepped by measurements before it's fully arrived.
						if(value)
						{
							// TOF_HIT_END starts at 0 here; ExecuteUpdateTofHitEndCommand later
							// sets it to TOF_HIT_SUM_NO + 5 once the hit count is known.
							DeviceInterface.ConfigurationRegister.TOF_HIT_END = 0x00;
							DeviceInterface.ConfigurationRegister.CR_USM_FRC |= UltrasonicMeasurementFireReceiveControlFlags.USM_FRC_PHASE_INSERTION_EN;
							DeviceInterface.ConfigurationRegister.CR_USM_FRC &= ~UltrasonicMeasurementFireReceiveControlFlags.USM_FRC_HSO_PH_IGN;
							DeviceInterface.ConfigurationRegister.FBG_BURST_POST = 8;
							DeviceInterface.ConfigurationRegister.FBG_PHASE_INS = DeviceInterface.WizardCalcDefaultPhaseInsertionTime();
						}
						// Now also support not using phase insertion. 
						else
						{
							// The off branch opens the hit window to 0x7f, sets HSO_PH_IGN and
							// removes post bursts, but leaves FBG_PHASE_INS as it was.
							DeviceInterface.ConfigurationRegister.TOF_HIT_END = 0x7f;
							DeviceInterface.ConfigurationRegister.CR_USM_FRC &= ~UltrasonicMeasurementFireReceiveControlFlags.USM_FRC_PHASE_INSERTION_EN;
							DeviceInterface.ConfigurationRegister.CR_USM_FRC |= UltrasonicMeasurementFireReceiveControlFlags.USM_FRC_HSO_PH_IGN;
							DeviceInterface.ConfigurationRegister.FBG_BURST_POST = 0;
						}
					}
				}
			}
		}

		/// <summary>
		/// Shown in nanoseconds and backed only by the device register; for example, 2.5e-6 s reads
		/// as 2500. It reads 0 without a device, and its setter raises no change notification.
		/// </summary>
		public int PhaseInsertionTime
		{
			get
			{
				if(DeviceInterface != null)
				{
					return (int)Math.Round(DeviceInterface.FireBurstGeneratorPhaseInsertionTime * 1e9);
				}
				return 0;
			}
			set
			{
				if(DeviceInterface != null)
				{
					double timeInSeconds = value / 1e9;
					// The nanosecond input is turned back into seconds, and
					// WizardCalcPhaseInsertionTime converts those seconds into the register value.
					DeviceInterface.ConfigurationRegister.FBG_PHASE_INS = DeviceInterface.WizardCalcPhaseInsertionTime(timeInSeconds);
				}
			}
		}

		private WizardMeasurementRate measurementRate;
		public WizardMeasurementRate MeasurementRate
		{
			get { return measurementRate; }
			set
			{
				// Writes the cycle-time register MR_CT only when the rate really changes and a
				// device is present.
				if(SetProperty(ref measurementRate, value))
				{
					if(DeviceInterface != null)
					{
						var mrRegVal = DeviceInterface.WizardCalcMeasurementRateCycleTime(value);
						DeviceInterface.ConfigurationRegister.MR_CT = mrRegVal;  
					}
				}
			}
		}

		/// <summary>
		/// The three temperature flags are only stored; they reach the TM_MODE register when
		/// ExecuteUpdateTemperatureModeCommand runs.
		/// </summary>
		private bool temperatureModeInternal;
		public bool TemperatureModeInternal
		{
			get { return temperatureModeInternal; }
			set { SetProperty(ref temperatureModeInternal, value); }
		}

		private bool temperatureModeCold;
		public bool TemperatureModeCold
		{
			get { return temperatureModeCold; }
			set { SetProperty(ref temperatureModeCold, value); }
		}

		private bool temperatureModeHot;
		public bool TemperatureModeHot
		{
			get { return temperatureModeHot; }
			set { SetProperty(ref temperatureModeHot, value); }
		}

		private WizardTemperatureMeasurementRate temperatureMeasurementRate;
		public WizardTemperatureMeasurementRate TemperatureMeasurementRate
		{
			get { return temperatureMeasurementRate; }
			set
			{
				// The enum value is cast to uint before conversion. Because the setter acts only
				// on a change, setting the same rate again does not recompute TM_RATE.
				if(SetProperty(ref temperatureMeasurementRate, value))
				{
					if(DeviceInterface != null)
					{
						var rateInCycles = DeviceInterface.WizardCalcTemperatureMeasurementRate((uint)value);
						// The floor of one cycle applies to every TM_MODE except internal-off.
						// ExecuteUpdateTemperatureModeCommand writes TM_MODE before it sets this
						// rate, so this check sees the new mode.
						if(DeviceInterface.ConfigurationRegister.TM_MODE != TemperatureMeasurementMode.TM_MODE_INTERNAL_OFF && rateInCycles < 1)
						{
							rateInCycles = 1; // HW minimum.
						}
						DeviceInterface.ConfigurationRegister.TM_RATE = rateInCycles;
					}
				}
			}
		}

		/// <summary>
		/// Set to true through its field in the constructor, so no notification is raised there;
		/// nothing in this class reads it.
		/// </summary>
		private bool hasHeatMeter;
		public bool HasHeatMeter
		{
			get { return hasHeatMeter; }
			set { SetProperty(ref hasHeatMeter, value); }
		}

		/// <summary>
		/// Null until a search runs, and stays null if the search ran without a device.
		/// </summary>
		private FHLSearchResult searchFhlResult;
		public FHLSearchResult SearchFhlResult
		{
			get { return searchFhlResult; }
			set { SetProperty(ref searchFhlResult, value); }
		}

		/// <summary>
		/// One display row of search data, for the upstream or downstream direction.
		/// </summary>
		public class FhlSearchResultTof
		{
			public string DisplayName { get; set; }
			public double TofSum { get; set; }
			public double Amplitude { get; set; }
			public double PulseWidth { get; set; }
        }
		/// <summary>
		/// A new two-item list is built on every read from the current SearchFhlResult, with zeros
		/// when it is null. Because it is computed, ExecuteSearchFhlCommand has to raise its change
		/// notification by hand.
		/// </summary>
		public IList<FhlSearchResultTof> SearchFhlResultTof
			=> new List<FhlSearchResultTof>()
			{
				new FhlSearchResultTof
				{
					DisplayName = Strings.WizardFindFhlAutoResultsPageTofUp,
					TofSum = SearchFhlResult?.TOF_SUM_U ?? 0,
					Amplitude = SearchFhlResult?.AM_U ?? 0.0,
					PulseWidth = SearchFhlResult?.PW_U ?? 0.0
				},
				new FhlSearchResultTof
				{
					DisplayName = Strings.WizardFindFhlAutoResultsPageTofDown,
					TofSum = SearchFhlResult?.TOF_SUM_D ?? 0,
					Amplitude = SearchFhlResult?.AM_D ?? 0.0,
					PulseWidth = SearchFhlResult?.PW_D ?? 0.0
				}
			};

		#endregion


		#region Commands

		/// <summary>
		/// Like every command below, it is created on first read of its property and reused
		/// afterwards.
		/// </summary>
		private DelegateCommand<WizardResult?> wizardReturnCommand;
		public DelegateCommand<WizardResult?> WizardReturnCommand
		{
			get
			{
				if(wizardReturnCommand == null)
				{
					wizardReturnCommand = (new DelegateCommand<WizardResult?>((result) =>
					{
						// A null command parameter becomes the default WizardResult through
						// GetValueOrDefault.
						WizardReturnRequest?.Invoke(this, new WizardReturnEventArgs(result.GetValueOrDefault(), null));
					}));
				}
				return wizardReturnCommand;
			}
		}

		private DelegateCommand<NavigationService> setNavigationProviderCommand;
		public DelegateCommand<NavigationService> SetNavigationProviderCommand
		{
			get
			{
				if(setNavigationProviderCommand == null)
				{
					// Passes the frame's NavigationService on to WizardNavigationService, which
					// the navigate, back and forward commands then use.
					setNavigationProviderCommand = (new DelegateCommand<NavigationService>(WizardNavigationService.SetNavigationProvider));
				}
				return setNavigationProviderCommand;
			}
		}

		private DelegateCommand<string> navigateToPageCommand;
		public DelegateCommand<string> NavigateToPageCommand
		{
			get
			{
				if(navigateToPageCommand == null)
				{
					navigateToPageCommand = (new DelegateCommand<string>((string uri) =>
					{
						// The string is parsed as a relative Uri; a null string or an absolute URI
						// makes the Uri constructor throw.
						WizardNavigationService.Navigate(new Uri(uri, UriKind.Relative));
					}));
				}
				return navigateToPageCommand;
			}
		}

		private DelegateCommand navigateBackCommand;
		public DelegateCommand NavigateBackCommand
		{
			get
			{
				if(navigateBackCommand == null)
				{
					navigateBackCommand = (new DelegateCommand(WizardNavigationService.GoBack));
				}
				return navigateBackCommand;
			}
		}

		private DelegateCommand navigateForwardCommand;
		public DelegateCommand NavigateForwardCommand
		{
			get
			{
				if(navigateForwardCommand == null)
				{
					navigateForwardCommand = (new DelegateCommand(WizardNavigationService.GoForward));
				}
				return navigateForwardCommand;
			}
		}

		/// <summary>
		/// Assigned once in the constructor and shared by every navigating command.
		/// </summary>
		protected IWizardNavigationService WizardNavigationService
		{
			get; private set;
		}

		private DelegateCommand<string> selectFhlCommand;
		public DelegateCommand<string> SelectFhlCommand
		{
			get
			{
				if(selectFhlCommand == null)
				{
					// SelectFhlCommand, SearchFhlCommand, WizardInitConfigCommand and
					// UpdateZcdFhlDownCommand take the next page as their parameter, and a blank
					// value means the wizard does not navigate.
					selectFhlCommand = (new DelegateCommand<string>(ExecuteSelectFhlCommand));
				}
				return selectFhlCommand;
			}
		}

		private DelegateCommand<string> searchFhlCommand;
		public DelegateCommand<string> SearchFhlCommand
		{
			get
			{
				if(searchFhlCommand == null)
				{
					searchFhlCommand = (new DelegateCommand<string>(ExecuteSearchFhlCommand));
				}
				return searchFhlCommand;
			}
		}

		private DelegateCommand<string> wizardInitConfigCommand;
		public DelegateCommand<string> WizardInitConfigCommand
		{
			get
			{
				if(wizardInitConfigCommand == null)
				{
					wizardInitConfigCommand = new DelegateCommand<string>(ExecuteWizardInitConfigCommand);
				}
				return wizardInitConfigCommand;
			}
		}

		private DelegateCommand updateChargePumpTrimCommand;
		public DelegateCommand UpdateChargePumpTrimCommand
		{
			get
			{
				if(updateChargePumpTrimCommand == null)
				{
					updateChargePumpTrimCommand = new DelegateCommand(ExecuteUpdateChargePumpTrimCommand);
				}
				return updateChargePumpTrimCommand;
			}
		}

		private DelegateCommand updateAmPdEndCommand;
		public DelegateCommand UpdateAmPdEndCommand
		{
			get
			{
				if(updateAmPdEndCommand == null)
				{
					updateAmPdEndCommand = new DelegateCommand(ExecuteUpdateAmPdEndCommand);
				}
				return updateAmPdEndCommand;
			}
		}

		private DelegateCommand updateTofHitEndCommand;
		public DelegateCommand UpdateTofHitEndCommand
		{
			get
			{
				if(updateTofHitEndCommand == null)
				{
					updateTofHitEndCommand = new DelegateCommand(ExecuteUpdateTofHitEndCommand);
				}
				return updateTofHitEndCommand;
			}
		}

		private DelegateCommand updateReleaseDelayDownCommand;
		public DelegateCommand UpdateReleaseDelayDownCommand
		{
			get
			{
				if(updateReleaseDelayDownCommand == null)
				{
					updateReleaseDelayDownCommand = new DelegateCommand(ExecuteUpdateReleaseDelayDownCommand);
				}
				return updateReleaseDelayDownCommand;
			}
		}

		private DelegateCommand<string> updateZcdFhlDownCommand;
		public DelegateCommand<string> UpdateZcdFhlDownCommand
		{
			get
			{
				if(updateZcdFhlDownCommand == null)
				{
					updateZcdFhlDownCommand = new DelegateCommand<string>(ExecuteUpdateZcdFhlDownCommand);
				}
				return updateZcdFhlDownCommand;
			}
		}

		private DelegateCommand updateTemperatureModeCommand;
		public DelegateCommand UpdateTemperatureModeCommand
		{
			get
			{
				if(updateTemperatureModeCommand == null)
				{
					updateTemperatureModeCommand = new DelegateCommand(ExecuteUpdateTemperatureModeCommand);
				}
				return updateTemperatureModeCommand;
			}
		}
		#endregion


		#region Constructor

		public WizardWindowViewModel(IPicoProgService picoProgService,
			IAssemblyInfoService assemblyInfoService,
			IHelpService helpService,
			IWizardNavigationService naviService) : base(picoProgService, assemblyInfoService, helpService)
		{
			// The field is assigned directly rather than through the property, so no change
			// notification is raised here.
			hasHeatMeter = true;
			WizardNavigationService = naviService;
			// If PicoProgInfo is null or the chip is anything other than AS6040, the medium
			// defaults to Liquid.
			Medium = PicoProgInfo?.ChipType == ChipType.AS6040
				? WizardMedium.Gas
				: WizardMedium.Liquid;
		}

		#endregion

		#region Commands Implementation

		private void ExecuteWizardInitConfigCommand(string nextPage)
		{
			// Reloads the chip's default configuration first, so every register not written below
			// keeps its default value.
			PicoProgService.LoadDefaultConfig(PicoProgInfo.ChipType); // Geneal Defaults

			// Wizard Defaults (an earlier run's choices are forgotten first, so that each setter writes its default to the reloaded configuration)
			measurementRate = 0;
			MeasurementRate = WizardMeasurementRate.OneOverHundredMs;
			if(DeviceInterface != null)
			{
				// Clearing the backing field makes the FireFrequency setter see a change. For chip
				// types other than the two below, FireFrequency is not assigned and keeps this
				// zero value.
				fireFrequency = 0;

				// AS6031 defaults
				if(PicoProgInfo.ChipType == ChipType.AS6031)
				{
					FireFrequency = WizardFireBurstFrequency.OneMHz;
					DeviceInterface.ConfigurationRegister.TI_PATH_SEL = TransducerFireBufferImpedance.TI_PATH_SEL_HV;
				}

				// AS6040 defaults
				else if(PicoProgInfo.ChipType == ChipType.AS6040)
				{
					FireFrequency = WizardFireBurstFrequency.OneHalfMHz;
					DeviceInterface.ConfigurationRegister.CHP_HV_SEL = ChargePumpVoltage.CHP_HV_SEL_8Vpk;
					// Called after CHP_HV_SEL has been written, so the trim update runs once the 8
					// Vpk selection is in place.
					ExecuteUpdateChargePumpTrimCommand();
				}

				// Common defaults
				isPhaseInsertionEnabled = true;
				// The field is set to true just before, so assigning false counts as a change and
				// writes the off-branch phase-insertion registers.
				IsPhaseInsertionEnabled = false;
				TemperatureModeInternal = TemperatureModeCold = TemperatureModeHot = false;
				// With all three flags false this sets TM_MODE to internal-off and the temperature
				// rate to Off.
				ExecuteUpdateTemperatureModeCommand();
				// The OR adds the fire-enable bus-connection flag while leaving the other
				// CR_USM_AM bits as they are.
				DeviceInterface.ConfigurationRegister.CR_USM_AM |= UltrasonicAmplitudeMeasurementFlags.USM_AM_BUS_CON_FIRE_EN;
            }

			if (!string.IsNullOrWhiteSpace(nextPage))
			{
				WizardNavigationService.Navigate(new Uri(nextPage, UriKind.Relative));
			}
		}

		private void ExecuteUpdateChargePumpTrimCommand()
		{
			if(DeviceInterface != null)
			{
				DeviceInterface.ConfigurationRegister.CHP_TRIM = DeviceInterface.WizardCalcChargePumpTrim();
			}
		}

		private void ExecuteUpdateAmPdEndCommand()
		{
			if(DeviceInterface != null)
			{
				// Copies TOF_HIT_START into AM_PD_END, so amplitude measurement ends where the TOF
				// hit window begins.
				DeviceInterface.ConfigurationRegister.AM_PD_END = DeviceInterface.ConfigurationRegister.TOF_HIT_START;
			}
		}

		private void ExecuteUpdateTofHitEndCommand()
		{
			if(DeviceInterface != null)
			{
				// Acts only with phase insertion enabled, so the 0x7f written when it is disabled
				// stays. For example, TOF_HIT_SUM_NO 3 gives a TOF_HIT_END of 8; the byte cast
				// wraps a sum above 255.
				if(IsPhaseInsertionEnabled)
				{
					DeviceInterface.ConfigurationRegister.TOF_HIT_END = (byte)(DeviceInterface.ConfigurationRegister.TOF_HIT_SUM_NO + 5);
				}
			}
		}

		private void ExecuteUpdateReleaseDelayDownCommand()
		{
			if(DeviceInterface != null)
			{
				// Copies the upstream release delay to the downstream one, so both directions use
				// the same setting.
				DeviceInterface.SpecialHandlingRegister.SHR_USM_RLS_DLY_D = DeviceInterface.SpecialHandlingRegister.SHR_USM_RLS_DLY_U;
			}
		}

		private void ExecuteUpdateZcdFhlDownCommand(string nextPage)
		{
			if(DeviceInterface != null)
			{
				// Mirrors the upstream zero-cross FHL value into the downstream register before
				// the optional navigation.
				DeviceInterface.SpecialHandlingRegister.SHR_ZCD_FHL_D = DeviceInterface.SpecialHandlingRegister.SHR_ZCD_FHL_U;
			}

			if(!string.IsNullOrWhiteSpace(nextPage))
			{
				WizardNavigationService.Navigate(new Uri(nextPage, UriKind.Relative));
			}
		}

		private void ExecuteSelectFhlCommand(string nextPage)
		{
			if(DeviceInterface != null)
			{
				// AM_PD_END and TOF_HIT_END are updated first from the values chosen on earlier
				// pages, then the chip-specific noise window and release delays are set.
				ExecuteUpdateAmPdEndCommand();
				ExecuteUpdateTofHitEndCommand();

				// If the chip type is neither case, or PicoProgInfo is null, no chip-specific
				// register is written.
				switch(PicoProgInfo?.ChipType)
				{
					case ChipType.AS6031:
						DeviceInterface.ConfigurationRegister.USM_NOISE_MASK_WIN = DeviceInterface.WizardCalcDefaultNoiseMaskWindow_AS6031();
						DeviceInterface.SpecialHandlingRegister.SHR_USM_RLS_DLY_U = DeviceInterface.WizardCalcDefaultUSMReleaseDelayUpDown_AS6031();
						// In both chip cases the downstream release delay is copied from the
						// freshly calculated upstream delay.
						DeviceInterface.SpecialHandlingRegister.SHR_USM_RLS_DLY_D = DeviceInterface.SpecialHandlingRegister.SHR_USM_RLS_DLY_U;
						break;

					case ChipType.AS6040:
						DeviceInterface.ConfigurationRegister.USM_NOISE_MASK_WIN = 0x01;
						DeviceInterface.SpecialHandlingRegister.SHR_USM_RLS_DLY_U = DeviceInterface.WizardCalcDefaultUSMReleaseDelayUpDown_AS6040();
						DeviceInterface.SpecialHandlingRegister.SHR_USM_RLS_DLY_D = DeviceInterface.SpecialHandlingRegister.SHR_USM_RLS_DLY_U;
						break;
				}
			}

			if(!string.IsNullOrWhiteSpace(nextPage))
			{
				WizardNavigationService.Navigate(new Uri(nextPage, UriKind.Relative));
			}
		}

		private void ExecuteSearchFhlCommand(string nextPage)
		{
			// The search width is 16 for gas and 12 for any other medium.
			uint searchMaxWidth = (Medium == WizardMedium.Gas) ? 16u : 12u;
			// Without a device the result becomes null, and the result rows then show zeros.
			SearchFhlResult = DeviceInterface?.SearchFHL(searchMaxWidth);
			OnPropertyChanged(nameof(SearchFhlResultTof));

			if(!string.IsNullOrWhiteSpace(nextPage))
			{
				WizardNavigationService.Navigate(new Uri(nextPage, UriKind.Relative));
			}
		}

		/// <summary>
		/// Maps the three flags onto a TM_MODE. For example, internal plus cold gives
		/// TM_MODE_COLD_INTERNAL_HOT, and cold alone gives TM_MODE_COLD_HOT_NO_INTERNAL.
		/// </summary>
		private void ExecuteUpdateTemperatureModeCommand()
		{
			if(DeviceInterface != null)
			{
				if(!TemperatureModeInternal && !TemperatureModeCold && !TemperatureModeHot)
				{
					DeviceInterface.ConfigurationRegister.TM_MODE = TemperatureMeasurementMode.TM_MODE_INTERNAL_OFF;
					// With no sensor selected, the rate is set to Off after TM_MODE is set to
					// internal-off, so the one-cycle floor in the rate setter does not apply.
					TemperatureMeasurementRate = WizardTemperatureMeasurementRate.Off;
				}
				else
				{
					if(TemperatureModeCold && TemperatureModeHot)
					{
						if(TemperatureModeInternal)
						{
							DeviceInterface.ConfigurationRegister.TM_MODE = TemperatureMeasurementMode.TM_MODE_COLD_HOT_INTERNAL;
						}
						else
						{
							DeviceInterface.ConfigurationRegister.TM_MODE = TemperatureMeasurementMode.TM_MODE_COLD_HOT_OFF;
						}
					}
					else
					{
						if(TemperatureModeInternal)
						{
							// With internal measurement on, exactly one of cold or hot reaches
							// this test, because both together were handled above.
							if(TemperatureModeCold || TemperatureModeHot)
							{
								DeviceInterface.ConfigurationRegister.TM_MODE = TemperatureMeasurementMode.TM_MODE_COLD_INTERNAL_HOT;
							}
							else
							{
								DeviceInterface.ConfigurationRegister.TM_MODE = TemperatureMeasurementMode.TM_MODE_INTERNAL_ONLY;
							}
						}
						else
						{
							DeviceInterface.ConfigurationRegister.TM_MODE = TemperatureMeasurementMode.TM_MODE_COLD_HOT_NO_INTERNAL;
						}
					}

					// A rate the user has already chosen is kept; only Off is replaced, with every
					// two seconds.
					if(TemperatureMeasurementRate == WizardTemperatureMeasurementRate.Off)
					{
						TemperatureMeasurementRate = WizardTemperatureMeasurementRate.EveryTwoSeconds;
					}
				}
			}
		}

		#endregion
	}
}
