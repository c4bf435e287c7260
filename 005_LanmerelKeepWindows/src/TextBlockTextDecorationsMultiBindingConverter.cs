/*
 * Turns three multibinding values (strikethrough, underline and overline) into a
 * TextDecorationCollection for a text element.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Lanmerel.Keep.Windows
{
    public class TextBlockTextDecorationsMultiBindingConverter : IMultiValueConverter
    {
        /// <summary>
        /// Each value is turned into a string and parsed, so both bools and strings such as "True"
        /// work. Null or values that do not parse count as false, and with no flag set an empty
        /// collection is returned.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length != 3)
            {
                return null;
            }

            bool strikeThrough = false;
            if (values[0] != null)
            {
                _ = bool.TryParse(values[0].ToString(), out strikeThrough);
            }

            bool underline = false;
            if (values[1] != null)
            {
                _ = bool.TryParse(values[1].ToString(), out underline);
            }

            bool overLine = false;
            if (values[2] != null)
            {
                _ = bool.TryParse(values[2].ToString(), out overLine);
            }

            var textDecorations = new TextDecorationCollection();
            // The decorations are added in the order underline, strikethrough, overline, whatever
            // order the bound values come in.
            if (underline)
            {
                textDecorations.Add(TextDecorations.Underline);
            }

            if (strikeThrough)
            {
                textDecorations.Add(TextDecorations.Strikethrough);
            }

            if (overLine)
            {
                textDecorations.Add(TextDecorations.OverLine);
            }

            return textDecorations;
        }

        /// <summary>
        /// Always returns null; only the forward conversion is used.
        /// </summary>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && targetTypes.Length > 0)
            {
            }
            return null;
        }
    }
}
