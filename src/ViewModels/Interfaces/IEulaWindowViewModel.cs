using TelneVia.Common.Commands;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces
{
    /// <summary>
    /// Provides the title of the license window and the command that accepts the license.
    /// </summary>
    public interface IEulaWindowViewModel
    {
        string Title { get; }
        DelegateCommand AcceptLicenseCommand { get; }
    }
}
