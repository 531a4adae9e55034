using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: AssemblyTitle("A2DLabeler")]
[assembly: AssemblyCompany("Brimerel Scientific")]
[assembly: AssemblyCopyright("Copyright © Brimerel Scientific")]
[assembly: ComVisible(false)]
[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
[assembly: InternalsVisibleTo("A2DLabeler.Tests")]
