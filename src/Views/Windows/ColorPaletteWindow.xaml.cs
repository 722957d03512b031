using System.Windows;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;

namespace TelneVia.UltrasonicEvalSoftware.Views.Windows
{
    /// <summary>
    /// Shows the color palettes with their variants.
    /// </summary>
    public partial class ColorPaletteWindow : Window
    {
        public ColorPaletteWindow(IColorPaletteWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }
    }
}
