/*
 * Contract for the setup wizard's view model. It holds the settings gathered across pages: medium,
 * fire frequency, phase insertion, measurement and temperature rates, temperature mode and the FHL
 * search result. Its commands navigate between pages and run individual setup steps. The wizard
 * returns through WizardReturnCommand, whose nullable WizardResult argument has the same type as
 * the Result carried by WizardReturnRequest's event arguments.
 */
using System.Windows.Navigation;
using TelneVia.Common.Commands;
using TelneVia.UltrasonicEvalSoftware.Models.Wizard;
using static TelneVia.Usb.AS6031;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces
{
    public interface IWizardWindowViewModel
    {
        event WizardReturnEventHandler WizardReturnRequest;

        bool HasHeatMeter { get; set; }
        bool IsPhaseInsertionEnabled { get; set; }
        int PhaseInsertionTime { get; set; }
        bool ShowFireFrequencyWarning { get; set; }
        /// <summary>
        /// The temperature mode is held in three separate flags, and this contract itself does not
        /// keep them mutually exclusive.
        /// </summary>
        bool TemperatureModeCold { get; set; }
        bool TemperatureModeHot { get; set; }
        bool TemperatureModeInternal { get; set; }
        WizardFireBurstFrequency FireFrequency { get; set; }
        WizardMeasurementRate MeasurementRate { get; set; }
        FHLSearchResult SearchFhlResult { get; set; }
        WizardMedium Medium { get; set; }
        WizardTemperatureMeasurementRate TemperatureMeasurementRate { get; set; }

        DelegateCommand<WizardResult?> WizardReturnCommand { get; }

        /// <summary>
        /// Takes a WPF NavigationService as the command argument, the same type that
        /// IWizardNavigationService.SetNavigationProvider accepts.
        /// </summary>
        DelegateCommand<NavigationService> SetNavigationProviderCommand { get; }
        DelegateCommand<string> NavigateToPageCommand { get; }
        DelegateCommand NavigateBackCommand { get; }
        DelegateCommand NavigateForwardCommand { get; }
        /// <summary>
        /// The init, select and search commands take a string argument. The remaining update
        /// commands take none.
        /// </summary>
        DelegateCommand<string> WizardInitConfigCommand { get; }
        DelegateCommand<string> SelectFhlCommand { get; }
        DelegateCommand UpdateAmPdEndCommand { get; }
        DelegateCommand UpdateTofHitEndCommand { get; }
        DelegateCommand<string> SearchFhlCommand { get; }
        DelegateCommand UpdateChargePumpTrimCommand { get; }
        DelegateCommand UpdateTemperatureModeCommand { get; }
    }
}
