using System.Globalization;

namespace TalviBex.Converters;

/// <summary>
/// Wraps a single value in a one-element array, and takes the first element back out.
/// </summary>
public class SingleItemToArrayConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return value == null ? Array.Empty<object>() : new[] { value };
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
        return (value as System.Collections.IEnumerable)?.Cast<object>().FirstOrDefault();
    }
}
