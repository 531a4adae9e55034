// Test-only stand-in of WPF's Color, see PresentationCoreShim.csproj.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Media
{
    public struct Color
    {
    }
}
