using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Turns image bytes into an image source; usable inline in XAML as a MarkupExtension.
    /// </summary>
    public class BytesToImageSourceConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            value is byte[] data && data.Length > 0 ? data.ToBitmapImage() : null;

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();

        public override object ProvideValue(IServiceProvider serviceProvider) => this;
    }
}
