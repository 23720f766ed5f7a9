using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyDescription("Print Queue Job Count Sensor")]
[assembly: AssemblyCompany("Lordalix AG")]
[assembly: AssemblyProduct("Custom EXE/Script Sensors")]
[assembly: AssemblyCopyright("© 2008 Lordalix")]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("1BDD8837-59F3-407A-9FF4-F94B56125EBB")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//

[assembly: AssemblyVersion("23.3.2.9")]
[assembly: AssemblyFileVersion("23.3.2.9")]
