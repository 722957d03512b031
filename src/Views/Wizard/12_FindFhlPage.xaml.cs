/*
 * Code-behind for the wizard page that finds the FHL; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class FindFhlPage : Page
    {
        public FindFhlPage()
        {
            InitializeComponent();
        }
    }
}
