/*
 * Code-behind for the phase insertion wizard page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class PhaseInsertionPage : Page
    {
        public PhaseInsertionPage()
        {
            InitializeComponent();
        }
    }
}
