using System.Reflection;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("Copy Utility")]
[assembly: AssemblyCompany("Mivolix")]
[assembly: AssemblyProduct("Copy Utility")]
[assembly: AssemblyCopyright("Copyright (C) Mivolix")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
