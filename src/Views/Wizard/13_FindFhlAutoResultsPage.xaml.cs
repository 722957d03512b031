/*
 * Code-behind for the automatic FHL results wizard page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class FindFhlAutoResultsPage : Page
    {
        public FindFhlAutoResultsPage()
        {
            InitializeComponent();
        }
    }
}
