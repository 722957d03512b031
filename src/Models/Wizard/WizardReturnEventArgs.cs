namespace TelneVia.UltrasonicEvalSoftware.Models.Wizard
{
    /// <summary>
    /// Event handler for wizard close event
    /// </summary>
    public delegate void WizardReturnEventHandler(object sender, WizardReturnEventArgs e);
}
