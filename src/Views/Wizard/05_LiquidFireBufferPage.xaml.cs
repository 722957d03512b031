/*
 * Code-behind for the liquid fire buffer wizard page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class LiquidFireBufferPage : Page
    {
        public LiquidFireBufferPage()
        {
            InitializeComponent();
        }
    }
}
