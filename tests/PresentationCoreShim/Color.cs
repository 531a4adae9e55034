// Test-only stand-in of WPF's Color (its channels), see PresentationCoreShim.csproj.
[assembly: System.Reflection.AssemblyVersion("4.0.0.0")]

namespace System.Windows.Media
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };
    }
}
