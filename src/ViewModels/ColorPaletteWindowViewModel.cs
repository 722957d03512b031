/*
 * Builds the palettes shown by the palette window from the entries of Styles/TelneViaColors.xaml.
 * Every Color resource whose key is longer than three characters is grouped under the key minus
 * its last three characters, and those last three characters become the variant label. Each
 * palette's variants are sorted descending before the palette is added to ColorPalettes.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using At2Tools.Common.Utilities;
using TelneVia.UltrasonicEvalSoftware.Models;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels
{
    public class ColorPaletteWindowViewModel: IColorPaletteWindowViewModel
    {
        public ObservableCollection<ColorPalette> ColorPalettes { get; set; } = new ObservableCollection<ColorPalette>();

        public ColorPaletteWindowViewModel()
        {
            ResourceDictionary resDictTelnevia = new ResourceDictionary();
            resDictTelnevia.Source = Utils.getAbsoluteResourceUri("Styles/TelneViaColors.xaml", false, null);

            List<ColorPalette> allPalettes = new List<ColorPalette>();

            foreach (string key in resDictTelnevia.Keys)
            {
                // Keys of three characters or fewer are skipped: a shorter key would make
                // Substring throw, and a three-character key would give an empty palette name.
                if (key.Length > 3)
                {
                    if (resDictTelnevia[key] is Color c)
                    {
                        // For a key like "Blue500" this gives the palette name "Blue" and the
                        // variant "500"; values that are not Color are ignored above.
                        string colorName = key.Substring(0, key.Length - 3);
                        ColorVariant colorVariant = new ColorVariant(key.Substring(key.Length - 3), c);

                        // This is a linear search by name: the first key of a name creates the
                        // palette, and later keys with that name append to it.
                        ColorPalette colorPalette = allPalettes.Where(p => p.Name == colorName).FirstOrDefault();
                        if (colorPalette == null)
                        {
                            allPalettes.Add(new ColorPalette()
                            {
                                Name = colorName,
                                Variants = new List<ColorVariant>()
                                {
                                    colorVariant
                                }
                            });
                        }
                        else
                        {
                            colorPalette.Variants.Add(colorVariant);
                        }
                    }
                }
            }
            foreach (ColorPalette palette in allPalettes)
            {
                // Variants are sorted only once all keys have been read; palettes keep the order
                // in which their names were first met.
                palette.Variants = palette.Variants.OrderByDescending(v => v.Variant).ToList();
                this.ColorPalettes.Add(palette);
            }
        }
    }
}
