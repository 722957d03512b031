/*
 * Code-behind for the measurement rate wizard page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class MeasurementRatePage : Page
    {
        public MeasurementRatePage()
        {
            InitializeComponent();
        }
    }
}
