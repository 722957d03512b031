using System;

namespace TelneVia.UltrasonicEvalSoftware.Models.Wizard
{
    /// <summary>
    /// Event handler for wizard close event
    /// </summary>
    public delegate void WizardReturnEventHandler(object sender, WizardReturnEventArgs e);

    /// <summary>
    /// Event arguments of the wizard close event
    /// </summary>
    public class WizardReturnEventArgs : EventArgs
    {
        public WizardResult Result { get; }

        public object Data { get; }

        public WizardReturnEventArgs(WizardResult result, object data)
        {
            Result = result;
            Data = data;
        }
    }
}
