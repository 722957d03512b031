/*
 * Code-behind for the temperature wizard page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class TemperaturePage : Page
    {
        public TemperaturePage()
        {
            InitializeComponent();
        }
    }
}
