/*
 * Row for the batch assignment dialog: Key identifies the associated object, CommonName is shown
 * and sorted on, and IsSelected marks it as assigned, each going through SetProperty for change
 * notification.
 */
using DevExpress.Mvvm.DataAnnotations;
using System.Windows.Controls;

namespace Lanmerel.Keep.Windows
{
    public class BatchAssignmentItemViewModel : ViewModel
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
