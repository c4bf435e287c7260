/*
 * Holds one key and the list of values tied to it, for binding in a WPF view built on DevExpress
 * MVVM. Items is the single source of truth: setting it, directly or through SelectedItems, also
 * rewrites the object-typed SelectedItems copy. CommonName, CommonNames and Icon are computed from
 * Items on each read. The constructor builds the pickable AvailableItems once from the supplied
 * values, labelling each with its common name.
 */
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using Lanmerel.Keep.WebApi.Model;
using DevExpress.Mvvm;
using System.Collections;
using System.Windows.Media;

namespace Lanmerel.Keep.Windows
{
    public class KeyMultiValueAssociationViewModel : BindableBase, IInfoViewModel
    {
        #region Properties
        public List<BaseInfo> AvailableValues { get; }

        public ObservableCollection<TwoWayBindableTuple<BaseInfo, string>> AvailableItems { get; set; }

        /// <summary>
        /// Object-typed copy of Items for list controls; only the Items setter rewrites it.
        /// </summary>
        private List<object> _selectedItems = new List<object>();

        public List<object> SelectedItems
        {
            get
            {
                return _selectedItems;
            }
            set
            {
                // Each entry is cast to BaseInfo, so an entry of any other type throws
                // InvalidCastException. A null list becomes an empty Items through that setter.
                Items = value != null ? value.Select(v => (BaseInfo)v).ToList() : null;
            }
        }

        public string Key
        {
            get
            {
                return GetProperty(() => Key);
            }
            set
            {
                SetProperty(() => Key, value);
            }
        }

        public string CommonName
        {
            get
            {
                string delimiter = ",";
                // Items with common names A and B give "A,B"; the empty setter discards whatever
                // is assigned.
                return string.Join(delimiter, Items?.Select(i => i.CommonName));
            }
            set
            { }
        }

        public string[] CommonNames
        {
            get
            {
                return Items?.Select(i => i.CommonName).ToArray();
            }
            set
            {
                // The assigned value is ignored; assigning only tells bindings to reread the names
                // from Items.
                RaisePropertyChanged(() => CommonNames);
            }
        }

        public List<BaseInfo> Items
        {
            get
            {
                return GetProperty(() => Items);
            }
            set
            {
                // A null list is replaced by an empty one, so after construction Items is not
                // null.
                var safeValue = value != null ? value : new List<BaseInfo>();
                SetProperty(() => Items, safeValue);
                this._selectedItems = safeValue.Cast<object>().ToList();
                // Fires even when SetProperty found the same list and raised nothing.
                RaisePropertyChanged(() => Items);
            }
        }
        public ObservableCollection<KeyMultiValueAssociationViewModel> SearchResults
        {
            get
            {
                return GetProperty(() => SearchResults);
            }
            set
            {
                SetProperty(() => SearchResults, value);
            }
        }

        public virtual bool UpdateResults
        {
            get
            {
                return GetProperty(() => UpdateResults);
            }
            set
            {
                SetProperty(() => UpdateResults, value);
                // Resetting to false at once turns an assignment of true into a pulse: bindings
                // see true, then false, and the stored value always ends false.
                SetProperty(() => UpdateResults, false);
            }
        }

        public bool CanEdit
        {
            get
            {
                return true;
            }
        }

        public bool IsEnabled
        {
            get
            {
                return GetProperty(() => IsEnabled);
            }
            set
            {
                SetProperty(() => IsEnabled, value);
            }
        }

        public ImageSource Icon
        {
            get
            {
                if (Items == null || Items.Count == 0)
                    return null;
                else
                {
                    // The icon follows only the first item's type.
                    return GlobalContext.GetImageForType(Items[0]);
                }
            }
        }
        
        #endregion

        #region Constructors

        public KeyMultiValueAssociationViewModel(List<BaseInfo> availableValues, string key = null, IList<BaseInfo> items = null, bool isEnabled = true)
        {
            Key = key;
            Items = items?.ToList();
            IsEnabled = isEnabled;
            SearchResults = new ObservableCollection<KeyMultiValueAssociationViewModel>();
            AvailableValues = availableValues;
            // availableValues must not be null; each entry becomes a pair labelled with its common
            // name.
            AvailableItems = new ObservableCollection<TwoWayBindableTuple<BaseInfo, string>>(availableValues.Select(x => new TwoWayBindableTuple<BaseInfo, string>() { Label = x.CommonName, Item = x }));
        }

        #endregion

        #region Methods

        public void Update()
        {
            IsEnabled = false;
            // Reaches bindings even when IsEnabled was already false and SetProperty raised
            // nothing.
            RaisePropertyChanged(() => IsEnabled);
        }

        #endregion
    }
}
