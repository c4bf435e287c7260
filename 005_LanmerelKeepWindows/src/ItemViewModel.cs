/*
 * One editable entry of a combo box item list, validated on demand. Once IsSubmitting is set, a
 * null, empty or whitespace Item reports a display-name error; before that, GetErrors returns
 * nothing.
 */
using DevExpress.Mvvm;
using System;
using System.Collections;
using System.ComponentModel;

namespace Lanmerel.Keep.Windows
{
    public class ItemViewModel : ViewModelBase, INotifyDataErrorInfo
    {
        public string Item { get; set; }

        private bool isSubmitting;
        public bool IsSubmitting
        {
            get => isSubmitting;
            set
            {
                isSubmitting = value;
                // Raising Item, not IsSubmitting, is what makes the bound text field call
                // GetErrors again.
                RaisePropertyChanged(() => Item);
            }
        }

        public IEnumerable GetErrors(string propertyName)
        {
            if (propertyName == null || propertyName == "Item")
            {
                if (IsSubmitting && string.IsNullOrWhiteSpace(Item))
                    return new[] { Properties.Resources.Please_enter_a_display_name };
            }

            return null;
        }

        /// <summary>
        /// Passing null asks for errors on every property.
        /// </summary>
        public bool HasErrors => GetErrors(null) != null;

        public event EventHandler<DataErrorsChangedEventArgs> ErrorsChanged;
        void RaiseErrorsChanged(string propertyName)
        {
            ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
        }
    }
}
