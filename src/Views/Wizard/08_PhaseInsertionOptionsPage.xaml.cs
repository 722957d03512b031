/*
 * Code-behind for the phase insertion options wizard page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class PhaseInsertionOptionsPage : Page
    {
        public PhaseInsertionOptionsPage()
        {
            InitializeComponent();
        }
    }
}
