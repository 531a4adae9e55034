// Test-only stand-in of WPF's BrushConverter, see PresentationCoreShim.csproj: it reads #RGB, #ARGB, #RRGGBB, #AARRGGBB
// or a colour's name into the colour, and throws for anything else.
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace System.Windows.Media
{
    public class BrushConverter : TypeConverter
    {
        /// <summary>
        /// The value is cast to string, so a value of another type throws InvalidCastException, and
        /// null throws NullReferenceException at Trim.
        /// </summary>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            var text = ((string)value).Trim();
            if (text.StartsWith("#"))
            {
                var digits = text.Substring(1);
                if (digits.Length == 3 || digits.Length == 4)
                    digits = string.Concat(digits.Select(d => $"{d}{d}"));
                if (digits.Length == 6)
                    digits = "FF" + digits;
                if (digits.Length != 8)
                    throw new FormatException($"Token is not valid: {text}");

                // A digit that is not hex makes Parse throw FormatException. The shifts then take
                // alpha, red, green and blue from the high byte down, so FFFF00AA gives A=FF,
                // R=FF, G=00, B=AA.
                var argb = uint.Parse(digits, NumberStyles.HexNumber);
                return Color.FromArgb((byte)(argb >> 24), (byte)(argb >> 16), (byte)(argb >> 8), (byte)argb);
            }

            var named = System.Drawing.Color.FromName(text);
            // Only known colour names that are not system colours pass: Red maps to its fixed
            // ARGB, while a system colour such as Control throws.
            if (!named.IsKnownColor || named.IsSystemColor)
                throw new FormatException($"Token is not valid: {text}");
            return Color.FromArgb(named.A, named.R, named.G, named.B);
        }
    }
}
