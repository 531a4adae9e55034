// Test-only stand-in of WPF's ContentControl, see WpfShim.csproj.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Controls
{
    public class ContentControl
    {
    }
}
