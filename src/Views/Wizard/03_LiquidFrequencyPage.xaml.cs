/*
 * Code-behind for the liquid frequency wizard page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class LiquidFrequencyPage : Page
    {
        public LiquidFrequencyPage()
        {
            InitializeComponent();
        }
    }
}
