using System.Collections.ObjectModel;
using TelneVia.UltrasonicEvalSoftware.Models;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces
{
    /// <summary>
    /// Exposes a settable, observable list of color palettes for the palette window to bind to.
    /// </summary>
    public interface IColorPaletteWindowViewModel
    {
        ObservableCollection<ColorPalette> ColorPalettes { get; set; }
    }
}
