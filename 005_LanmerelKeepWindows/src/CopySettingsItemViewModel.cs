/*
 * Row for the copy-settings dialog: a setting or target item with its display name and tick state;
 * Key stays null for setting rows, and each setter goes through SetProperty for change
 * notification.
 */
using DevExpress.Mvvm.DataAnnotations;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public class CopySettingsItemViewModel : ViewModel
    {
        public string Key
        {
            get { return GetProperty(() => Key); }
            set { SetProperty(() => Key, value); }
        }

        public string CommonName
        {
            get { return GetProperty(() => CommonName); }
            set { SetProperty(() => CommonName, value); }
        }

        public bool IsSelected
        {
            get { return GetProperty(() => IsSelected); }
            set { SetProperty(() => IsSelected, value); }
        }
    }
}
