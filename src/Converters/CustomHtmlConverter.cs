/*
 * Wraps the bound HTML fragment in a complete UTF-8 page whose viewport and styles scale images
 * down to the view's width, for one-way bindings.
 */
using System.Globalization;

namespace DalraVia.Converters;

/// <summary>Makes an article's HTML fragment into a whole page that fits the WebView's width.</summary>
public class CustomHtmlConverter : IValueConverter
{
    /// <summary>
    /// A null value interpolates as an empty string, giving an empty body; the fragment goes in
    /// unescaped.
    /// </summary>
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
        "<!DOCTYPE html><html><head><meta charset=\"utf-8\">" +
        "<meta name=\"viewport\" content=\"width=device-width, initial-scale=1\">" +
        "<style>body{margin:0;font-family:sans-serif;font-size:14px;line-height:1.5}img{max-width:100%;height:auto}</style>" +
        $"</head><body>{value}</body></html>";

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
        throw new NotSupportedException();
}
