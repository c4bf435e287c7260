/*
 * Describes one report type by a display name and a type string, both exposed as bindable
 * properties.
 */
using DevExpress.Mvvm;

namespace Lanmerel.Keep.Windows
{
    public class ReportTypeViewModel : ViewModelBase
    {
        public string Name { get => GetProperty(() => Name); set => SetProperty(() => Name, value); }
        public string Type { get => GetProperty(() => Type); set => SetProperty(() => Type, value); }
    }
}
