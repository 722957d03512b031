namespace TelneVia.UltrasonicEvalSoftware.Models.Wizard
{
    /// <summary>
    /// Wizard medium selection
    /// </summary>
    public enum WizardMedium
    {
        /// <summary>
        /// Wet flow meter []
        /// </summary>
        Liquid, 

        /// <summary>
        /// Gas or heat flow meter []
        /// </summary>
        Gas 
    }

    /// <summary>
    /// Wizard result values
    /// </summary>
    public enum WizardResult
    {
        /// <summary>
        /// Wizard was cancelled []
        /// </summary>
        Cancelled,

        /// <summary>
        /// Wizard was finished []
        /// </summary>
        Finished
    }

    /// <summary>
    /// Wizard temperature measurement rates
    /// </summary>
    public enum WizardTemperatureMeasurementRate : uint
    {
        /// <summary>
        /// Temperature measurement disabled []
        /// </summary>
        Off = 0, 

        /// <summary>
        /// Temperature measurement every second task call []
        /// </summary>
        EverySecond = 1 << 0, 

        /// <summary>
        /// Temperature measurement every two seconds task call []
        /// </summary>
        EveryTwoSeconds = 1 << 1,

        /// <summary>
        /// Temperature measurement every four seconds task call []
        /// </summary>
        EveryFourSeconds = 1 << 2 
    }
}
