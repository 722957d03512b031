/*
 * Code-behind for the gas frequency wizard page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class GasFrequencyPage : Page
    {
        public GasFrequencyPage()
        {
            InitializeComponent();
        }
    }
}
