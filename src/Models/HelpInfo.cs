using At2Tools.Data;

namespace TelneVia.UltrasonicEvalSoftware.Models
{
    /// <summary>
    /// Help text shown in the help panel of a window
    /// </summary>
    public class HelpInfo : BindableBase
    {
        private string text;
        private bool showHelp;

        /// <summary>
        /// Help text (HelpPanel* string) []
        /// </summary>
        public string Text
        {
            get { return text; }
            set { SetProperty(ref text, value); }
        }

        /// <summary>
        /// Help panel visible []
        /// </summary>
        public bool ShowHelp
        {
            get { return showHelp; }
            set { SetProperty(ref showHelp, value); }
        }
    }
}
