/*
 * Code-behind for the wizard's finished page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class FinishedPage : Page
    {
        public FinishedPage()
        {
            InitializeComponent();
        }
    }
}
