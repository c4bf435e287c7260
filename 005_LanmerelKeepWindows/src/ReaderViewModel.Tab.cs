/*
 * Declares the tabs of the reader view model as an enum nested in the partial class, with explicit
 * numeric values for each tab.
 */
using DevExpress.Mvvm;
using Lanmerel.Keep.WebApi.Model;
using System.ComponentModel;

namespace Lanmerel.Keep.Windows
{
    public partial class ReaderViewModel : DocumentViewModel<DorveviaReaderInfo>, INotifyDataErrorInfo
    {
        public enum Tab
        {
            Default = 0,
            DoorContact = 2,
            REX = 3,
            Strike = 4,
            Elevator = 5,
        }
    }
}
