using System.IO;

namespace TelneVia.UltrasonicEvalSoftware.Properties
{
    /// <summary>
    /// Binary resources embedded in the program
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// The UFC assembler help file (UFC_Assembler.chm)
        /// </summary>
        internal static byte[] UFC_Assembler_Help
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("TelneVia.UltrasonicEvalSoftware.Properties.UFC_Assembler.chm"))
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }
    }
}
