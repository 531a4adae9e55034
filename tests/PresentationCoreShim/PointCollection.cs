// Test-only stand-in of WPF's PointCollection (the points of a polygon), see PresentationCoreShim.csproj.
using System.Collections.Generic;

namespace System.Windows.Media
{
    /// <summary>
    /// Inherits List&lt;Point&gt;, so points keep insertion order and duplicates stay.
    /// </summary>
    public class PointCollection : List<Point>
    {
    }
}
