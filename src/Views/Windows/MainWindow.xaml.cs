/*
 * Code-behind for the main window. It passes general purpose direction changes to a view model
 * command and opens each tool window. Each click handler builds a new window and view model from
 * the shared services held by App. Open then makes the new window owned by this one and disposes a
 * PicoProgViewModelBase view model when the window closes.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using TelneVia.UltrasonicEvalSoftware.ViewModels;

namespace TelneVia.UltrasonicEvalSoftware.Views.Windows
{
    /// <summary>
    /// Main window: dashboard, results, CPU values and the windows menu.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// This cast throws if DataContext holds another type, and a null DataContext gives null
        /// here.
        /// </summary>
        private MainWindowViewModel ViewModel => (MainWindowViewModel)DataContext;

        /// <summary>
        /// This cast only works because App is the running Application class, and it exposes the
        /// services created in OnStartup.
        /// </summary>
        private static App App => (App)Application.Current;

        public MainWindow(MainWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
        }

        #region Event Handler

        private void GpDirection_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The sender's Tag carries the selection index. Convert.ToInt32 turns a string Tag
            // such as "2" into 2 and a null Tag into 0.
            ViewModel.UpdateGeneralPurposeSelectionCommand.Execute(Convert.ToInt32(((FrameworkElement)sender).Tag));
        }

        #endregion

        #region Windows

        /// <summary>
        /// Shows a window owned by this one; its view model stops listening to the PicoProg when it closes.
        /// </summary>
        private void Open(Window window)
        {
            // An owned window stays above the main window and is closed with it.
            window.Owner = this;
            // For a view model of any other type, the as cast gives null and nothing is disposed.
            window.Closed += (s, e) => (window.DataContext as PicoProgViewModelBase)?.Dispose();
            // Show is used rather than ShowDialog, so the main window and several tool windows
            // stay usable together. Each click opens a new instance.
            window.Show();
        }

        private void Firmware_Click(object sender, RoutedEventArgs e)
        {
            // FirmwareWindow takes DialogService directly as well as through its view model.
            Open(new FirmwareWindow(new FirmwareWindowViewModel(App.PicoProgService, App.AssemblyInfoService, App.HelpService,
                App.SessionService, App.NotificationService, App.DialogService), App.DialogService));
        }

        private void Graphs_Click(object sender, RoutedEventArgs e)
        {
            Open(new GraphsWindow(new GraphsWindowViewModel(App.PicoProgService, App.AssemblyInfoService, App.HelpService, App.DataCacheService)));
        }

        private void Wizard_Click(object sender, RoutedEventArgs e)
        {
            Open(new WizardWindow(new WizardWindowViewModel(App.PicoProgService, App.AssemblyInfoService, App.HelpService, App.WizardNavigationService)));
        }

        private void Registers_Click(object sender, RoutedEventArgs e)
        {
            Open(new RegistersWindow(new RegistersWindowViewModel(App.PicoProgService, App.AssemblyInfoService, App.HelpService,
                App.NotificationService, App.DialogService)));
        }

        private void Ram_Click(object sender, RoutedEventArgs e)
        {
            Open(new RamMemoryWindow(new RamMemoryWindowViewModel(App.PicoProgService, App.AssemblyInfoService, App.HelpService,
                App.NotificationService, App.DialogService)));
        }

        private void RemoteCommands_Click(object sender, RoutedEventArgs e)
        {
            Open(new RemoteCommandsWindow(new RemoteCommandsWindowViewModel(App.PicoProgService, App.AssemblyInfoService, App.HelpService)));
        }

        private void ExpertSettings_Click(object sender, RoutedEventArgs e)
        {
            Open(new ExpertSettingsWindow(new ExpertSettingsWindowViewModel(App.PicoProgService, App.AssemblyInfoService, App.HelpService,
                App.NotificationService, App.DialogService)));
        }

        private void ColorPalette_Click(object sender, RoutedEventArgs e)
        {
            Open(new ColorPaletteWindow(new ColorPaletteWindowViewModel()));
        }

        #endregion
    }
}
