/*
 * Returns the bound text, uppercased when the second multibinding value is true.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace Lanmerel.Keep.Windows
{
    public class TextBlockUpperCaseMultiBindingConverter : IMultiValueConverter
    {
        /// <summary>
        /// Null text becomes an empty string. The flag is parsed from its string form, so "True"
        /// also works. ToUpper uses the thread's current culture, not the culture argument. Any
        /// number of values other than two gives null.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (values == null || values.Length != 2)
            {
                return null;
            }

            string textBlockText = "";
            if (values[0] != null)
            {
                textBlockText = values[0].ToString();
            }

            bool upperCase = false;
            if (values[1] != null)
            {
                _ = bool.TryParse(values[1].ToString(), out upperCase);
            }

            if (upperCase == false)
            {
                return textBlockText;
            }

            return textBlockText.ToUpper();
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value != null && targetTypes.Length > 0)
            {
            }
            return null;
        }
    }
}
