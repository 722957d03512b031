/*
 * Contract for the CPU values window. It holds the current file name and has commands to remove
 * all entries, export all or none, and load from or save to a file given as a string argument.
 */
using TelneVia.Common.Commands;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces
{
    public interface ICpuValuesWindowViewModel
    {
        string CurrentFile { get; set; }
        
        DelegateCommand RemoveAllCommand { get; }
        DelegateCommand ExportAllCommand { get; }
        DelegateCommand ExportNoneCommand { get; }
        DelegateCommand<string> LoadFromFileCommand { get; }
        DelegateCommand<string> SaveToFileCommand { get; }
    }
}
