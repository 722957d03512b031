/*
 * Contract for the main window view model. It holds the active navigation context, a toggle for
 * time-of-flight details, preset and recent configuration file lists with their current
 * selections, and amplitude and time-of-flight result items. Its commands load and save projects
 * and configurations, clear the recent list, and change or reset the file that stored data goes
 * to.
 */
using System.Collections.Generic;
using TelneVia.Common.Commands;
using static TelneVia.Usb.AS6031;
using TelneVia.UltrasonicEvalSoftware.Models;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces
{
    public interface IMainWindowViewModel
    {
        NavigationContext ActiveContext { get; set; }
        bool ShowTofDetails { get; set; }

        string SelectedPresetConfigurationFile { get; set; }
        string SelectedRecentConfigurationFile { get; set; }

        IList<string> PresetConfigurationFiles { get; }
        IList<string> RecentConfigurationFiles { get; }

        IEnumerable<FDBItem> AmplitudeResultItems { get; }
        IEnumerable<FDBItem> TofResultItems { get; }

        DelegateCommand ClearRecentConfigsCommand { get; }
        /// <summary>
        /// The load and save commands take a string argument, a file path by their names.
        /// SaveConfigHexCommand is a separate save command for hex output.
        /// </summary>
        DelegateCommand<string> LoadProjectCommand { get; }
        DelegateCommand<string> SaveProjectCommand { get; }
        DelegateCommand<string> LoadConfigCommand { get; }
        DelegateCommand<string> SaveConfigCommand { get; }
        DelegateCommand<string> SaveConfigHexCommand { get; }
        DelegateCommand<string> ChangeStoreDataFileCommand { get; }
        DelegateCommand SetDefaultStoreDataFileCommand { get; }
    }
}
