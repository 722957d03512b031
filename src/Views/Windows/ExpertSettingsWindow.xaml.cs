using System.Windows;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;

namespace TelneVia.UltrasonicEvalSoftware.Views.Windows
{
    /// <summary>
    /// PicoProg Lite firmware update and STM32 driver install.
    /// </summary>
    public partial class ExpertSettingsWindow : Window
    {
        public ExpertSettingsWindow(IExpertSettingsWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
