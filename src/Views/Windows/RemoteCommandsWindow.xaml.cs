using System.Windows;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;

namespace TelneVia.UltrasonicEvalSoftware.Views.Windows
{
    /// <summary>
    /// Sends remote commands and measurement task requests to the chip.
    /// </summary>
    public partial class RemoteCommandsWindow : Window
    {
        public RemoteCommandsWindow(IRemoteCommandsWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
