/*
 * Code-behind for the wizard's start page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class StartPage : Page
    {
        public StartPage()
        {
            InitializeComponent();
        }
    }
}
