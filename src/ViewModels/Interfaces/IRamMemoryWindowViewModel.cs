using TelneVia.Common.Commands;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces
{
    /// <summary>
    /// Exposes the two commands of the RAM memory window, one for reading RAM and one for writing
    /// it.
    /// </summary>
    public interface IRamMemoryWindowViewModel
    {
        DelegateCommand ReadRamCommand { get; }
        DelegateCommand WriteRamCommand { get; }
    }
}
