/*
 * Value converter that also acts as a XAML markup extension, returning itself from ProvideValue,
 * and shows a DateTime as text in local time.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Markup;

namespace Lanmerel.Keep.Windows
{
    public class UTCToLocalDateTimeConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return null;
            }

            // The cast needs a DateTime. ToLocalTime treats a value of Unspecified kind as UTC and
            // leaves a Local one unchanged, and ToString uses the current culture's format.
            var serverTime = (DateTime)value;
            return serverTime.ToLocalTime().ToString();
        }

        /// <summary>
        /// Returns the text unchanged, without turning it back into a DateTime.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }
    }
}
