/*
 * Code-behind for a firmware window that turns button clicks into view-model command calls. Each
 * click handler asks the injected dialog service for a file path to open or save. Only when that
 * path is not null, empty or whitespace does the handler pass it as the parameter to one of the
 * view model's commands, which do the actual loading, saving or compiling. Any exception from the
 * dialog or the command is caught and handed to Log.Exception, so it does not leave the handler.
 * When the window closes, open edits in its two data grids are committed and then cancelled.
 */
using At2Tools.Shepherd.Logging;
using TelneVia.Common.Services.Interfaces;
using TelneVia.UltrasonicEvalSoftware.Localization;
using TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace TelneVia.UltrasonicEvalSoftware.Views.Windows
{
    /// <summary>
    /// Interaktionslogik für FirmwareWindow.xaml.
    /// </summary>
    public partial class FirmwareWindow : Window
    {
        #region Properties (ViewModel)

        /// <summary>
        /// Gets or sets the corresponding <see cref="IFirmwareWindowViewModel"/>.
        /// </summary>
        private IFirmwareWindowViewModel ViewModel
        {
            // DataContext is cast on every read, so replacing it with an object of another type
            // makes this throw InvalidCastException. A null DataContext gives null, and the
            // handlers would then fail with a NullReferenceException that their catch blocks log.
            get => (IFirmwareWindowViewModel)DataContext;
            set => DataContext = value;
        }

        #endregion

        #region Properties (DialogService)

        /// <summary>
        /// Gets or sets the <see cref="IDialogService"/>.
        /// </summary>
        protected IDialogService DialogService { get; }

        #endregion

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="FirmwareWindow"/> class.
        /// </summary>
        /// <param name="viewModel">An <see cref="IFirmwareWindowViewModel"/>.</param>
        /// <param name="dialogService">An <see cref="IDialogService"/>.</param>
        public FirmwareWindow(IFirmwareWindowViewModel viewModel, IDialogService dialogService)
        {
            // InitializeComponent runs first so the named grids and XAML bindings exist before the
            // view model becomes the DataContext and the bindings pick up its values.
            InitializeComponent();
            DialogService = dialogService;
            ViewModel = viewModel;
        }

        #endregion

        #region UserCode

        /// <summary>
        /// Click event for open user code asm file.
        /// </summary>
        private void OpenUserCode_Click(object sender, RoutedEventArgs e)
        {
            // Catching here keeps a failure in the dialog or in the command from escaping the WPF
            // click event. The error is only logged, and this handler gives the user no other
            // response.
            try
            {
                var file = DialogService.OpenFile(
                    Strings.DialogOpenFirmwareUserCodeTitle,
                    Strings.DialogOpenFirmwareUserCodeFilter);

                // Null, empty or whitespace-only paths are filtered out, so the command is never
                // executed without a real path.
                if (!string.IsNullOrWhiteSpace(file))
                {
                    // The path is the command's parameter. CanExecute is not consulted here, so
                    // any guard has to live inside the command itself.
                    ViewModel.LoadUserCodeFromFileCommand.Execute(file);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion

        #region UserData

        /// <summary>
        /// Click event for open firmware data file.
        /// </summary>
        private void OpenFirmwareDataFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var file = DialogService.OpenFile(
                    Strings.DialogOpenFirmwareUserDataTitle,
                    Strings.DialogOpenFirmwareUserDataFilter);

                if (!string.IsNullOrWhiteSpace(file))
                {
                    ViewModel.LoadUserDataFromFileCommand.Execute(file);
                }              
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion

        #region Compile Firmware

        /// <summary>
        /// Click event for open User code, firmware data and CPU values.
        /// </summary>
        private void CompileFirmware_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // A single chosen file path is all this handler passes to CompileFirmwareCommand.
                // Nothing else from this window goes with it.
                var file = DialogService.OpenFile(
                    Strings.DialogOpenCompileFirmwareTitle,
                    Strings.DialogOpenCompileFirmwareFilter);

                if (!string.IsNullOrWhiteSpace(file))
                {
                    ViewModel.CompileFirmwareCommand.Execute(file);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion

        #region UserData

        /// <summary>
        /// Click event for save user data file.
        /// </summary>
        private void SaveFirmwareDataFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The third argument, "ufc" here, differs per save handler. The hex variant reuses
                // this title with a different filter and passes "dat", and the custom flags save
                // passes "ufc" again.
                var file = DialogService.SaveFileAs(
                    Strings.DialogSaveFirmwareUserDataTitle,
                    Strings.DialogSaveFirmwareUserDataFilter,
                    "ufc");

                if (!string.IsNullOrWhiteSpace(file))
                {
                    ViewModel.SaveUserDataToFileCommand.Execute(file);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Click event for save user data file hex.
        /// </summary>
        private void SaveFirmwareDataHexFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var file = DialogService.SaveFileAs(
                    Strings.DialogSaveFirmwareUserDataTitle,
                    Strings.DialogSaveFirmwareUserDataHexFilter,
                    "dat");

                if (!string.IsNullOrWhiteSpace(file))
                {
                    // Same path check as the other handlers, but the path goes to
                    // SaveUserDataToHexFileCommand instead of SaveUserDataToFileCommand.
                    ViewModel.SaveUserDataToHexFileCommand.Execute(file);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion

        #region CustomFlags

        /// <summary>
        /// Click event for open cpu values.
        /// </summary>
        private void OpenCustomFlagsFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var file = DialogService.OpenFile(
                    Strings.DialogOpenCpuValuesFileTitle,
                    Strings.DialogOpenCpuValuesFileFilter);

                if (!string.IsNullOrWhiteSpace(file))
                {
                    ViewModel.LoadCustomFlagsFromFileCommand.Execute(file);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        /// <summary>
        /// Click event for save cpu values.
        /// </summary>
        private void SaveCustomFlagsFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var file = DialogService.SaveFileAs(
                    Strings.DialogSaveCpuValuesFileTitle,
                    Strings.DialogSaveCpuValuesFileFilter,
                    "ufc");

                if (!string.IsNullOrWhiteSpace(file))
                {
                    // This handler does not commit an edit still open in customFlagsDataGrid
                    // before saving. Grid edits are only committed in Window_Closing.
                    ViewModel.SaveCustomFlagsToFileCommand.Execute(file);
                }
            }
            catch (Exception ex)
            {
                Log.Exception(ex);
            }
        }

        #endregion

        #region Event Handler

        /// <summary>
        /// Closing event for Window.
        /// </summary>
        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Rows commit/cancel edit
            firmwareDataDataGrid.CommitEdit();
            // CommitEdit first pushes the current cell or row edit into the bound items.
            // CancelEdit then drops whatever edit is still open, for example one whose commit did
            // not succeed, so no grid stays in edit mode while the window closes. Reversing the
            // order would discard pending edits instead of keeping them.
            firmwareDataDataGrid.CancelEdit();

            // The same commit-then-cancel pair is applied to the custom flags grid. e.Cancel is
            // never set, so closing always proceeds.
            customFlagsDataGrid.CommitEdit();
            customFlagsDataGrid.CancelEdit();
        }

        #endregion
    }
}
