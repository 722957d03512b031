/*
 * Code-behind for the gas impedance wizard page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class GasImpedancePage : Page
    {
        public GasImpedancePage()
        {
            InitializeComponent();
        }
    }
}
