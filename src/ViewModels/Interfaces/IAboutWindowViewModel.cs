using TelneVia.Common.Commands;

namespace TelneVia.UltrasonicEvalSoftware.ViewModels.Interfaces
{
    /// <summary>
    /// Commands for the about window: one opens the license agreement, and one opens a web link
    /// passed as a string.
    /// </summary>
    public interface IAboutWindowViewModel
    {
        DelegateCommand OpenLicenseAgreementCommand { get; }
        DelegateCommand<string> OpenWebLinkCommand { get; }
    }
}
