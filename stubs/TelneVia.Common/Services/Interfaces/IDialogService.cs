// Stand-in for TelneVia.Common's dialog service interface (message boxes and file dialogs).
using System.Windows;

namespace TelneVia.Common.Services.Interfaces
{
    public interface IDialogService
    {
        /// <summary>
        /// Asks the user; true when the answer equals the expected result.
        /// </summary>
        bool Confirm(string message, string caption, MessageBoxButton buttons, MessageBoxImage icon, MessageBoxResult expectedResult, MessageBoxResult defaultResult);

        /// <summary>
        /// Lets the user pick a file; null when cancelled.
        /// </summary>
        string OpenFile(string title, string filter);

        string OpenFile(string title, string filter, int filterIndex);

        string OpenFile(string title, string filter, FileDialog.FileDialogType dialogType, string initialDirectory);

        /// <summary>
        /// Lets the user choose a file to save to; null when cancelled.
        /// </summary>
        string SaveFileAs(string title, string filter, string defaultExt);

        string SaveFileAs(string title, string filter, string defaultExt, string initialDirectory, string initialFileName, bool overwritePrompt);
    }

    public static class FileDialog
    {
        public enum FileDialogType
        {
            OpenFileDialog
        }
    }
}
