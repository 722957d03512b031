// Stand-in for TelneVia.Common's dialog service: WPF message boxes and the Win32 file dialogs.
using System.Windows;
using TelneVia.Common.Services.Interfaces;
using Win32 = Microsoft.Win32;

namespace TelneVia.Common.Services
{
    public class DialogService : IDialogService
    {
        public bool Confirm(string message, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult expectedResult, MessageBoxResult defaultResult)
        {
            return MessageBox.Show(message, caption, buttons, icon, defaultResult) == expectedResult;
        }

        public string OpenFile(string title, string filter) => OpenFile(title, filter, 1);

        public string OpenFile(string title, string filter, int filterIndex)
        {
            return Show(new Win32.OpenFileDialog { FilterIndex = filterIndex }, title, filter);
        }

        public string OpenFile(string title, string filter, FileDialog.FileDialogType dialogType, string initialDirectory)
        {
            return Show(new Win32.OpenFileDialog { InitialDirectory = initialDirectory }, title, filter);
        }

        public string SaveFileAs(string title, string filter, string defaultExt) => SaveFileAs(title, filter, defaultExt, "", "", true);

        public string SaveFileAs(string title, string filter, string defaultExt, string initialDirectory, string initialFileName, bool overwritePrompt)
        {
            var dialog = new Win32.SaveFileDialog
            {
                DefaultExt = defaultExt,
                InitialDirectory = initialDirectory,
                FileName = initialFileName,
                OverwritePrompt = overwritePrompt
            };
            return Show(dialog, title, filter);
        }

        private static string Show(Win32.FileDialog dialog, string title, string filter)
        {
            dialog.Title = title;
            dialog.Filter = filter;
            return dialog.ShowDialog() == true ? dialog.FileName : null;
        }
    }
}
