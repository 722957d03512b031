/*
 * Wizard page for the gas charge pump; a voltage edit triggers the view model's trim update.
 */
using System.Windows.Controls;
using System.Windows.Data;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class GasChargePumpPage : Page
    {
        public GasChargePumpPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This runs after the edited voltage has reached the view model, so the trim update sees
        /// the new value.
        /// </summary>
        private void ChargePumpVoltage_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            ((IWizardWindowViewModel)DataContext).UpdateChargePumpTrimCommand.Execute(null);
        }
    }
}
