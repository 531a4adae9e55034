// Test-only stand-in of WPF's Visibility, see PresentationCoreShim.csproj.
namespace System.Windows
{
    public enum Visibility
    {
        Visible,
        Hidden,
        Collapsed
    }
}
