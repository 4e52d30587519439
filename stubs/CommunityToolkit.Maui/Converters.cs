// Stand-in for CommunityToolkit.Maui.Converters.IsStringNotNullOrEmptyConverter.
using System.Globalization;

namespace CommunityToolkit.Maui.Converters;

/// <summary>True when the value is a string with at least one character.</summary>
public class IsStringNotNullOrEmptyConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => !string.IsNullOrEmpty(value as string);

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
}
