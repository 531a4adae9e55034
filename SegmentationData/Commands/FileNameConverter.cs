/*
 * WPF binding converter that shows only the file-name part of a path string; both directions cast
 * the value to string and return Path.GetFileName of it, so a non-string value throws.
 */
using System;
using System.Windows.Data;
using IO = System.IO;

namespace SegmentationData.Commands
{
    public class FileNameConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return IO.Path.GetFileName((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return IO.Path.GetFileName((string)value);
        }
    }
}
