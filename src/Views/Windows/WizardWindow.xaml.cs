/*
 * Hosts the wizard in a navigation window: it sets the given view model as data context, closes
 * itself when the view model raises a return request, and passes its navigation service before
 * requesting the start page.
 */
using System.Windows.Navigation;

using TelneVia.UltrasonicEvalSoftware.Models.Wizard;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;

namespace TelneVia.UltrasonicEvalSoftware.Views.Windows
{
    /// <summary>
    /// Interaction logic for WizardWindow.xaml
    /// </summary>
    public partial class WizardWindow : NavigationWindow
    {
        /// <summary>
        /// The view model is kept only in DataContext, so the getter throws InvalidCastException if
        /// DataContext is later set to another type.
        /// </summary>
        private IWizardWindowViewModel ViewModel { get => (IWizardWindowViewModel)DataContext; set => DataContext = value; }

        public WizardWindow(IWizardWindowViewModel viewModel)
        {
            InitializeComponent();

            ViewModel = viewModel;
            ViewModel.WizardReturnRequest += (object? s, WizardReturnEventArgs e) => { Close(); };

            ViewModel.SetNavigationProviderCommand.Execute(NavigationService);
            ViewModel.NavigateToPageCommand.Execute("Views/Wizard/00_StartPage.xaml");
        }
    }
}
