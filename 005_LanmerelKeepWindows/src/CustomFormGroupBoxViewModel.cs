/*
 * Designer view model for a group box with Header caption text; LayoutControl refuses to drop a
 * group box inside itself.
 */
namespace Lanmerel.Keep.Windows
{
    using DevExpress.Mvvm.POCO;

    public class CustomFormGroupBoxViewModel : CustomFormControlViewModel
    {
        public static CustomFormGroupBoxViewModel Create() { return ViewModelSource.Create(() => new CustomFormGroupBoxViewModel()); }

        public CustomFormGroupBoxViewModel() { }

        [System.ComponentModel.Category("Content")]
        public virtual string Header { get; set; }
    }
}
