using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices; 
// General Information about an assembly is controlled through the following 
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.

[assembly:AssemblyTitle("LicenseChecks")]
[assembly:AssemblyDescription("")]
[assembly:AssemblyConfiguration("")]
[assembly:AssemblyCompany("management@company.example")]
[assembly:AssemblyProduct("MVCD")]
[assembly:AssemblyCopyright("Copyright © 2012 FENDENOR GmbH")]
[assembly:AssemblyTrademark("")]
[assembly:AssemblyCulture("")]
[assembly:AssemblyVersion("4.6.2.0")]
[assembly:AssemblyFileVersion("4.6.2.0")]
[assembly: System.Runtime.InteropServices.ComVisible(false)]
[assembly: System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.RequestMinimum, SkipVerification=false)]
