using System.Reflection;
using System.Runtime.InteropServices;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("Bull Ant Components")]
[assembly: AssemblyDescription("Grasshopper components for BIM to CAD and back")]
[assembly: AssemblyConfiguration("Professional")]
[assembly: AssemblyCompany("Sample Vendor Pty Ltd")]
[assembly: AssemblyProduct("Bull Ant Components")]
[assembly: AssemblyTrademark("Sample Vendor")]

[assembly: AssemblyCopyright("Copyright Sample Vendor Pty Ltd © 2015-2024")]

// Version information for an assembly consists of the following four values:
//
//      Major Version
//      Minor Version 
//      Build Number
//      Revision
//

[assembly: AssemblyVersion("26.9.18.8")]
[assembly: AssemblyFileVersion("26.9.18.8")]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]
[assembly: Guid("bde38bd3-c027-45e2-b45f-4a39e9e39927")]

[assembly: System.Resources.NeutralResourcesLanguage("en-GB")]
