using System.Globalization;

namespace TalviBex.Converters;

/// <summary>
/// Turns a hex string such as "#FF0000" into a Color, and a Color back into its hex string.
/// </summary>
public class HexToColorConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value is string hex && !string.IsNullOrWhiteSpace(hex) ? Color.FromArgb(hex) : null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (value as Color)?.ToArgbHex();
    }
}
