namespace TelneVia.UltrasonicEvalSoftware.Models
{
    /// <summary>
    /// Timer mode for the device measurements
    /// </summary>
    public enum MeasurementTimerMode
    {
        /// <summary>
        /// No timer enabled
        /// </summary>
        Manual,

        /// <summary>
        /// High performance timer enabled []
        /// </summary>
        InternalHighPerformance,

        /// <summary>
        /// Economic timer mode enabled (Instead of cont. measurements, trigger a new measurement before every execution of the user code)
        /// </summary>
        InternalEconomic,
    }

    /// <summary>
    /// Navigation target in main Window
    /// </summary>
    public enum NavigationContext
    {
        /// <summary>
        /// Dashboard (initial page) []
        /// </summary>
        Dashboard,

        /// <summary>
        /// Ultrasonic result page []
        /// </summary>
        UltrasonicResults,

        /// <summary>
        /// Ultrasonic control page []
        /// </summary>
        UltrasonicControl,

        /// <summary>
        /// Ultrasonic split burst page []
        /// </summary>
        UltrasonicSplitBurst,

        /// <summary>
        /// Temperature result page []
        /// </summary>
        TemperatureResults,

        /// <summary>
        /// Common settings - Task and Timer (tasks 164 and 165) []
        /// </summary>
        CommonTaskTiming,

        /// <summary>
        /// Common settings - GPIO and TAMUX (task 166) []
        /// </summary>
        CommonSupplies,

        /// <summary>
        /// Common settings - IDAC and AFE-OUTPUT (task 170) []
        /// </summary>
        CommonInterfaces,

        /// <summary>
        /// Common settings - GPIO and TAMUX (task 180) []
        /// </summary>
        CommonMonitoring
    }

    /// <summary>
    /// International number format (Hex or Dec)
    /// </summary>
    public enum NumericInputFormat
    {
        /// <summary>
        /// Hexadecimal []
        /// </summary>
        Hexadecimal,

        /// <summary>
        /// Decimal []
        /// </summary>
        Decimal
    }
}
