/*
 * Code-behind for the medium selection wizard page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class MediumSelectionPage : Page
    {
        public MediumSelectionPage()
        {
            InitializeComponent();
        }
    }
}
