// Test-only stand-in of WPF's BitmapImage, see PresentationCoreShim.csproj: only its name, which the web service's
// image methods name in their signatures, so that Mono can run the web service's device calls beside them.
namespace System.Windows.Media.Imaging
{
    public class BitmapImage
    {
    }
}
