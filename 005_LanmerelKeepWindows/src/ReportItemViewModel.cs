/*
 * Pairs one report object with an array of associated objects, both exposed as change-notifying
 * properties for binding.
 */
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
    public class ReportItemViewModel : ViewModelBase
    {
        public object Object { get => GetProperty(() => Object); set => SetProperty(() => Object, value); }
        public object[] Associations { get => GetProperty(() => Associations); set => SetProperty(() => Associations, value); }
    }
}
