/*
 * Maps the type of the current wizard page to a step number for a progress display. Step numbers
 * run from 1 for the medium selection page up to 13 for the finished page. Gas and liquid pages
 * share step numbers where they stand side by side: both frequency pages are 2, and the charge
 * pump and fire buffer pages are both 3. Conversion runs one way only.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using TelneVia.UltrasonicEvalSoftware.Views.Wizard;

namespace TelneVia.UltrasonicEvalSoftware.Converters
{
    public class WizardPageToProgressValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The bound value must be a System.Type, not a page instance. An instance falls
            // through to 0.
            if (value is Type pageType)
            {
                if (pageType == typeof(MediumSelectionPage))
                {
                    return 1;
                }
                else if (pageType == typeof(GasFrequencyPage) ||
                         pageType == typeof(LiquidFrequencyPage))
                {
                    return 2;
                }
                else if (pageType == typeof(GasChargePumpPage) ||
                         pageType == typeof(LiquidFireBufferPage))
                {
                    return 3;
                }
                else if (pageType == typeof(GasImpedancePage))
                {
                    return 4;
                }
                else if (pageType == typeof(PhaseInsertionPage))
                {
                    return 5;
                }
                else if (pageType == typeof(PhaseInsertionOptionsPage))
                {
                    return 6;
                }
                else if (pageType == typeof(PgaPage))
                {
                    return 7;
                }
                else if (pageType == typeof(SelectFhlPage))
                {
                    return 8;
                }
                else if (pageType == typeof(MeasurementRatePage))
                {
                    return 9;
                }
                else if (pageType == typeof(FindFhlPage))
                {
                    return 10;
                }
                else if (pageType == typeof(FindFhlAutoResultsPage))
                {
                    return 11;
                }
                else if (pageType == typeof(TemperaturePage))
                {
                    return 12;
                }
                else if (pageType == typeof(FinishedPage))
                {
                    return 13;
                }
            }

            // Null, a non-Type value, or any page type not listed here yields 0.
            return 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
