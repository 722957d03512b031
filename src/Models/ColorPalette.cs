using System.Collections.Generic;
using System.Windows.Media;

namespace TelneVia.UltrasonicEvalSoftware.Models
{
    /// <summary>
    /// Named color palette with its variants (Styles/TelneViaColors.xaml)
    /// </summary>
    public class ColorPalette
    {
        public string Name { get; set; }

        public List<ColorVariant> Variants { get; set; }
    }

    /// <summary>
    /// One variant of a color palette, e.g. "900"
    /// </summary>
    public class ColorVariant
    {
        public string Variant { get; }

        public Color Color { get; }

        public ColorVariant(string variant, Color color)
        {
            Variant = variant;
            Color = color;
        }
    }
}
