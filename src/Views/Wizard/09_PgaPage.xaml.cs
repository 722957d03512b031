/*
 * Code-behind for the PGA wizard page; it only loads its XAML.
 */
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class PgaPage : Page
    {
        public PgaPage()
        {
            InitializeComponent();
        }
    }
}
