using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Resources;
using System.Security;

// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
[assembly: AssemblyTitle("ZenreVio.exe")]
[assembly: AssemblyDescription("Major Accounts only program")]
[assembly: AssemblyCompany("www.company.example")]
[assembly: AssemblyProduct("")]
[assembly: AssemblyCopyright("Copyright © Example Author 2008-2016")]
[assembly: AssemblyTrademark("")]
[assembly: AssemblyCulture("")]
// The program's version: the splash text, LocalDBVersion and the auto update's CurrentVersion
// (Application.ProductVersion) are read from it.
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: SecurityTransparent]

[assembly: NeutralResourcesLanguage("en-US", UltimateResourceFallbackLocation.MainAssembly)]

// Setting ComVisible to false makes the types in this assembly not visible 
// to COM components.  If you need to access a type in this assembly from 
// COM, set the ComVisible attribute to true on that type.
[assembly: ComVisible(false)]

// The following GUID is for the ID of the typelib if this project is exposed to COM
[assembly: Guid("35FB8599-5660-4B0B-A831-CFF2147365E5")]
