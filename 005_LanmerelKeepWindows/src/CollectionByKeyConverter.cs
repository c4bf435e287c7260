using Lanmerel.Keep.WebApi.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Data;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Provides a converter that looks up a collection of event types by key.
    /// </summary>

    public class CollectionByKeyConverter : IMultiValueConverter
    {
        /// <summary>
        /// Returns the collection stored under the given key.
        /// </summary>
        /// <returns>
        /// A converted value. 
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            // Expects the dictionary first and the key second in the MultiBinding; a wrong type in
            // the first slot throws here.
            var dictionary = (Dictionary<String, ObservableCollection<BaseViewModel<EventTypeInfo>>>)values[0];
            var key = values[1] as String;
            var collection = new ObservableCollection<BaseViewModel<EventTypeInfo>>();
            if (key != null)
            {
                // On a missing key TryGetValue overwrites the pre-built empty collection with
                // null, so only a null key yields an empty list; an unknown key yields null.
                dictionary.TryGetValue(key, out collection);
            }
            return collection;
        }

        /// <summary>
        /// Not supported. 
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <returns>
        /// Not supported. 
        /// </returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter,
            CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
