using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Ultrasonic Evaluation Software")]
[assembly: AssemblyDescription("")]
[assembly: AssemblyConfiguration("")]
[assembly: AssemblyCompany("Example Instruments")]
[assembly: AssemblyProduct("Ultrasonic Evaluation Software")]
[assembly: AssemblyCopyright("Example Instruments 2010-2026")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
[assembly: ComVisible(false)]
[assembly: InternalsVisibleTo("UltrasonicEvalSoftware.Tests")]
// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("6e832139-54ff-486b-aeb8-5215c08b9053")]
// Version information for an assembly consists of the following four values:
//
//      Major version
//      Minor Version 
//      Build Number
//      Revision
//
[assembly: AssemblyVersion("1.2.3.0")]
[assembly: AssemblyFileVersion("1.2.3.0")]
