/*
 * Builds the autocomplete list for a search box from five bound values in fixed order: insert
 * flag, current item, candidates, chosen items, multi-select flag. Insert mode returns the current
 * association's own search results; otherwise a new collection of candidates is returned, filtered
 * in multi-select mode.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

namespace Lanmerel.Keep.Windows
{
    /// <summary>
    /// Provides a converter for autocomplete source generation.
    /// </summary>
    public class SearchBoxItemsSourceConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Implementation

        /// <summary>
        /// Provides the appropriate permutation of the autocomplete source.
        /// </summary>
        /// <returns>
        /// A converted value. 
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            var insert = (bool) values[0];
            var selectedItem = values[1] as IInfoViewModel;
            // Without a candidate list, the current item alone becomes the candidate.
            var items = values[2] as IEnumerable<IInfoViewModel> ?? new ObservableCollection<IInfoViewModel>(new [] { selectedItem }) ;
            var selectedItems = values[3] as IEnumerable<IInfoViewModel>;
            var multiSelect = (bool)values[4];
            if (insert)
            {
                if (selectedItem is AssociationViewModel associationViewModel)
                {
                    if (!associationViewModel.SearchResults.Any())
                    {
                        // Seeds an empty result list with the item itself so that it still appears
                        // as a choice.
                        associationViewModel.SearchResults.Add(selectedItem as AssociationViewModel);
                    }
                    return associationViewModel.SearchResults;
                }
                // Insert mode yields no list for items that are not associations.
                return null;
            }
            // Except drops chosen keys and repeated keys, and the current item is re-added at the
            // end. Example: candidates A, B, C, chosen B, C, current C gives A, C.
            return multiSelect
                ? new ObservableCollection<IInfoViewModel>(
                    items
                        .Select(x => x.Key)
                        .Except(selectedItems.Select(x => x.Key))
                        .Select(x => items.First(y => y.Key == x))
                        .Concat(items.Where(x => x.Key == selectedItem?.Key)))
                : new ObservableCollection<IInfoViewModel>(items);
        }

        /// <summary>
        /// Not supported. 
        /// </summary>
        /// <returns>
        /// Not supported. 
        /// </returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
