/*
 * Designer view model for a heading item that adds Header text to the base size and alignment
 * settings; Create returns a POCO proxy.
 */
namespace Lanmerel.Keep.Windows
{
    using DevExpress.Mvvm.POCO;

    public class CustomFormHeaderViewModel : CustomFormControlViewModel
    {
        public static CustomFormHeaderViewModel Create() { return ViewModelSource.Create(() => new CustomFormHeaderViewModel()); }

        public CustomFormHeaderViewModel() { }

        [System.ComponentModel.Category("Content")]
        public virtual string Header { get; set; }
    }
}
