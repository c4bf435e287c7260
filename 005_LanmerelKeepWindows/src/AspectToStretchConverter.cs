using Lanmerel.Keep.WebApi.Model;
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Provides conversion from a given aspect ratio setting to a comparable Stretch setting
    /// </summary>
    public class AspectToStretchConverter : IValueConverter
    {

        /// <summary>
        /// Converts a value. 
        /// </summary>
        /// <param name="value">The value produced by the binding source.</param>
        /// <returns>
        /// A converted value. 
        /// </returns>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any AspectRatioSettings value not matched below falls through with Stretch.None, so
            // a new enum member renders unstretched until a case is added for it.
            var stretch = Stretch.None;
            // The unboxing cast throws when the binding passes null or an unrelated type, so the
            // source must always supply an AspectRatioSettings.
            switch ((AspectRatioSettings)value)
            {
                case AspectRatioSettings.Uniform:
                    stretch = Stretch.Uniform;
                    break;
                case AspectRatioSettings.UniformFill:
                    stretch = Stretch.UniformToFill;
                    break;
                case AspectRatioSettings.Fill:
                    stretch = Stretch.Fill;
                    break;
                case AspectRatioSettings.None:
                    stretch = Stretch.None;
                    break;
            }
            return stretch;
        }

        /// <summary>
        /// Not supported. 
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <returns>
        /// Always null. 
        /// </returns>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Returning null leaves the one-way binding with nothing to write back to the source.
            return null;
        }
    }
}
