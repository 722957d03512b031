using System.Windows;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;

namespace TelneVia.UltrasonicEvalSoftware.Views.Windows
{
    /// <summary>
    /// Configuration and special handling registers: the values to write beside those read from the chip RAM.
    /// </summary>
    public partial class RegistersWindow : Window
    {
        public RegistersWindow(IRegistersWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
