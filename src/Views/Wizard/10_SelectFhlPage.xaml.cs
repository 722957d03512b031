/*
 * Wizard page where edits to three values each run a dependent update command on
 * WizardWindowViewModel.
 */
using System.Windows.Controls;
using System.Windows.Data;
using TelneVia.UltrasonicEvalSoftware.ViewModels;

namespace TelneVia.UltrasonicEvalSoftware.Views.Wizard
{
    public partial class SelectFhlPage : Page
    {
        public SelectFhlPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// This runs after the new hit start value is in the view model. DataContext must be the
        /// concrete WizardWindowViewModel, or the cast throws.
        /// </summary>
        private void HitStart_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            ((WizardWindowViewModel)DataContext).UpdateAmPdEndCommand.Execute(null);
        }

        /// <summary>
        /// A changed hit sum is followed by an update of the TOF hit end.
        /// </summary>
        private void HitSum_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            ((WizardWindowViewModel)DataContext).UpdateTofHitEndCommand.Execute(null);
        }

        /// <summary>
        /// A changed release delay is followed by an update of the downward release delay.
        /// </summary>
        private void ReleaseDelay_SourceUpdated(object sender, DataTransferEventArgs e)
        {
            ((WizardWindowViewModel)DataContext).UpdateReleaseDelayDownCommand.Execute(null);
        }
    }
}
