using System.Windows;
using TelneVia.UltrasonicEvalSoftware.ViewModels;

namespace TelneVia.UltrasonicEvalSoftware.Views.Windows
{
    /// <summary>
    /// Reads and writes single words of the chip RAM or NVRAM.
    /// </summary>
    public partial class RamMemoryWindow : Window
    {
        public RamMemoryWindow(RamMemoryWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
