using System.Globalization;

namespace DalraVia.Converters;

/// <summary>True for a value and false for null; the parameter "Inverted" flips the result.</summary>
public class NullToBoolConverter : IValueConverter
{
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        (value != null) != ("Inverted".Equals(parameter));

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
