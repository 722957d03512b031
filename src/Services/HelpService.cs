/*
 * Hands out one HelpInfo, created in the constructor and returned unchanged by every GetHelpInfo
 * call, so all callers share the same instance.
 */
using TelneVia.UltrasonicEvalSoftware.Localization;
using TelneVia.UltrasonicEvalSoftware.Models;
using TelneVia.UltrasonicEvalSoftware.Services.Interfaces;

namespace TelneVia.UltrasonicEvalSoftware.Services
{
    public class HelpService : IHelpService
    {
        protected HelpInfo HelpInfo { get; private set; }

        public HelpService()
        {
            HelpInfo = new HelpInfo();
        }

        public HelpInfo GetHelpInfo()
        {
            return HelpInfo;
        }
    }
}
