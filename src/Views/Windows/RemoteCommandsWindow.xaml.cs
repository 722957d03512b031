using System.Windows;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;
using static TelneVia.Usb.AS6031;

namespace TelneVia.UltrasonicEvalSoftware.Views.Windows
{
    /// <summary>
    /// Sends remote commands and measurement task requests to the chip.
    /// </summary>
    public partial class RemoteCommandsWindow : Window
    {
        private IRemoteCommandsWindowViewModel ViewModel => (IRemoteCommandsWindowViewModel)DataContext;

        public RemoteCommandsWindow(IRemoteCommandsWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        /// <summary>
        /// Builds the measurement task request from the task check boxes.
        /// </summary>
        private void Task_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.MeasurementTaskRequestParams = new MeasureTaskRequestParams
            {
                VCC = chkVcc.IsChecked == true,
                TOF = chkTof.IsChecked == true,
                AM = chkAm.IsChecked == true,
                TM = chkTm.IsChecked == true,
                HSC = chkHsc.IsChecked == true
            };
        }
    }
}
