/*
 * Contract for a service that returns a HelpInfo object with help content.
 */
using TelneVia.UltrasonicEvalSoftware.Models;

namespace TelneVia.UltrasonicEvalSoftware.Services.Interfaces
{
    public interface IHelpService
    {
        HelpInfo GetHelpInfo();
    }
}
